/*
 * Lists files to send to one remote folder, each as an FtpFile. FtpContentMarshaller writes
 * RemoteFolder first and then the file list through FtpfilesListMarshaller. The list is required
 * and has no presence flag, so Encode checks it for null first. The copy constructor clones every
 * file, and equality walks the files in order through FtpFile's own ==.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using ConnectionHandler = Ixvera.Proglibs.Ipc2.ConnectionHandler;

namespace Ixvera.IFace.Fileexporteri
{
    public class FtpContent
    {
        public string RemoteFolder { get; set; } = "";
        public List<FtpFile> Ftpfiles { get; set; } = new List<FtpFile>();
		
        public FtpContent() { }
        
        
        /// <summary>
        /// Each element is cloned through FtpFile's copy constructor, so changing a file on the
        /// copy leaves orig's file untouched. That constructor reads its argument's properties, so
        /// every element must be non-null. If orig.Ftpfiles is null, the copy keeps the empty list
        /// from the initializer.
        /// </summary>
        public FtpContent(FtpContent orig)
        {
			this.RemoteFolder = orig.RemoteFolder;
            if(orig.Ftpfiles != null)
            {
                this.Ftpfiles = new List<FtpFile>(orig.Ftpfiles.Count);
                foreach(var tmp in orig.Ftpfiles)
                {
                	var item = new FtpFile(tmp);
                    this.Ftpfiles.Add(item);
                }
            }
        }
        
        public override int GetHashCode()
        {
            int hc = 0;
			if(this.RemoteFolder != null) hc ^= this.RemoteFolder.GetHashCode();
			
			// The files are hashed by value, as == compares them, so equal instances hash alike.
			if(this.Ftpfiles != null) foreach(var tmp in this.Ftpfiles) if(tmp != null) hc ^= tmp.GetHashCode();
            
            return hc;
        }
        
        public override bool Equals(Object obj)
        {
			return (obj is FtpContent) && (this == (FtpContent)obj);
        }
        
        public static bool operator==(FtpContent lhs, FtpContent rhs)
        {
			if(Object.ReferenceEquals(lhs, rhs)) return true;
			if(((object)lhs == null) || ((object)rhs == null)) return false;
			
			bool res = true;
			res &= lhs.RemoteFolder == rhs.RemoteFolder;
			// A null list never equals an empty one.
			res &= ((lhs.Ftpfiles == null) && (rhs.Ftpfiles == null)) || ((lhs.Ftpfiles != null) && (rhs.Ftpfiles != null));
			if(res && (lhs.Ftpfiles != null))
			{
			    res &= (lhs.Ftpfiles.Count == rhs.Ftpfiles.Count);
                // Elements are compared by value through FtpFile's ==, where two null entries are
                // equal. Order matters, and the loop stops at the first mismatch.
                for(int i = 0; res && (i < lhs.Ftpfiles.Count); res &= lhs.Ftpfiles[i] == rhs.Ftpfiles[i], ++i);
			}
            
            return res;
        }
        
        public static bool operator!=(FtpContent lhs, FtpContent rhs)
        {
            return !(lhs == rhs);
        }
        
        public override string ToString()
        {
            var txt = new System.Text.StringBuilder();
            txt.Append("FtpContent");
			
			if(this.RemoteFolder != null)
			{
				txt.Append("; remote_folder=");
				txt.Append(this.RemoteFolder.ToString());
			}
			else
			{
				txt.Append("; remote_folder='none'");
			}
			
			if(this.Ftpfiles != null)
			{
				txt.Append("; ftpfiles=");
				txt.Append(this.Ftpfiles.ToString());
			}
			else
			{
				txt.Append("; ftpfiles='none'");
			}
            
            return txt.ToString();
        }
    }
    
    public static class FtpContentMarshaller
    {
        public static int SizeOf(FtpContent value)
        {
            var size = 0;
            size += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(value.RemoteFolder);
            size += FtpfilesListMarshaller.SizeOf(value.Ftpfiles);
            return size;
        }
		
        public static void Encode(BinaryWriter toSend, FtpContent item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend, item.RemoteFolder, ch);
            {
                // Ftpfiles is non-optional on the wire, so Dus.Assert gets its null test before
                // the list is encoded.
                var notNullValue = item.Ftpfiles;
                Ixvera.Proglibs.Dus.Dus.Assert(notNullValue != null, "Marshalling error: Non-optional element 'item.Ftpfiles' in struct 'FtpContent' is null!", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\fileexporteri.ifcodegen\\generated\\cs2\\fileexporteri\\csharp2\\src\\FtpContentMarshaller.cs", 34, "Encode");
                FtpfilesListMarshaller.Encode(toSend, notNullValue, ch, brokers);
            }
        }
		
        public static FtpContent Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            FtpContent newItem = new FtpContent();
            newItem.RemoteFolder = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data, ch);
            // The decoded list replaces the empty one from the initializer.
            newItem.Ftpfiles = FtpfilesListMarshaller.Decode(data, ch, brokers);
            return newItem;
        }
    }
}
