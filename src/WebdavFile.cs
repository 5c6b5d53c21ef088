/*
 * Pairs a local file name with the name it gets remotely. WebdavFileMarshaller writes the two as
 * back-to-back strings, local first. Equality compares both names by value, and the hash XORs
 * their string hashes.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using ConnectionHandler = Ixvera.Proglibs.Ipc2.ConnectionHandler;

namespace Ixvera.IFace.Fileexporteri
{
    public class WebdavFile
    {
        public string FullyQualifiedLocalFilename { get; set; } = "";
        public string RemoteFilename { get; set; } = "";
		
        public WebdavFile() { }
        
        
        /// <summary>
        /// Copies both names; orig must not be null.
        /// </summary>
        public WebdavFile(WebdavFile orig)
        {
			this.FullyQualifiedLocalFilename = orig.FullyQualifiedLocalFilename;
			this.RemoteFilename = orig.RemoteFilename;
        }
        
        /// <summary>
        /// Since x ^ x is 0, equal local and remote names such as "a.txt" hash to 0, and so do two
        /// null names.
        /// </summary>
        public override int GetHashCode()
        {
            int hc = 0;
			if(this.FullyQualifiedLocalFilename != null) hc ^= this.FullyQualifiedLocalFilename.GetHashCode();
			
			if(this.RemoteFilename != null) hc ^= this.RemoteFilename.GetHashCode();
            
            return hc;
        }
        
        public override bool Equals(Object obj)
        {
			return (obj is WebdavFile) && (this == (WebdavFile)obj);
        }
        
        public static bool operator==(WebdavFile lhs, WebdavFile rhs)
        {
			if(Object.ReferenceEquals(lhs, rhs)) return true;
			if(((object)lhs == null) || ((object)rhs == null)) return false;
			
			bool res = true;
			// String == compares by value and treats two nulls as equal.
			res &= lhs.FullyQualifiedLocalFilename == rhs.FullyQualifiedLocalFilename;
			res &= lhs.RemoteFilename == rhs.RemoteFilename;
            
            return res;
        }
        
        public static bool operator!=(WebdavFile lhs, WebdavFile rhs)
        {
            return !(lhs == rhs);
        }
        
        public override string ToString()
        {
            var txt = new System.Text.StringBuilder();
            txt.Append("WebdavFile");
			
			if(this.FullyQualifiedLocalFilename != null)
			{
				txt.Append("; fully_qualified_local_filename=");
				txt.Append(this.FullyQualifiedLocalFilename.ToString());
			}
			else
			{
				// A null name prints as 'none'.
				txt.Append("; fully_qualified_local_filename='none'");
			}
			
			if(this.RemoteFilename != null)
			{
				txt.Append("; remote_filename=");
				txt.Append(this.RemoteFilename.ToString());
			}
			else
			{
				txt.Append("; remote_filename='none'");
			}
            
            return txt.ToString();
        }
    }
    
    public static class WebdavFileMarshaller
    {
        public static int SizeOf(WebdavFile value)
        {
            var size = 0;
            size += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(value.FullyQualifiedLocalFilename);
            size += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(value.RemoteFilename);
            return size;
        }
		
        /// <summary>
        /// Writes the local name, then the remote one. Decode reads them in that order, and SizeOf
        /// adds the same two string sizes.
        /// </summary>
        public static void Encode(BinaryWriter toSend, WebdavFile item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend, item.FullyQualifiedLocalFilename, ch);
            Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend, item.RemoteFilename, ch);
        }
		
        public static WebdavFile Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            WebdavFile newItem = new WebdavFile();
            newItem.FullyQualifiedLocalFilename = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data, ch);
            newItem.RemoteFilename = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data, ch);
            return newItem;
        }
    }
}
