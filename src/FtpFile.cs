/*
 * Pairs a local file name with the name it gets remotely. FtpFileMarshaller writes the two as
 * back-to-back strings, local first. Equality compares both names by value, and the hash XORs
 * their string hashes.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using ConnectionHandler = Ixvera.Proglibs.Ipc2.ConnectionHandler;

namespace Ixvera.IFace.Fileexporteri
{
    public class FtpFile
    {
        public string LocalFilename { get; set; } = "";
        public string RemoteFilename { get; set; } = "";
		
        public FtpFile() { }
        
        
        /// <summary>
        /// Copies both names; orig must not be null.
        /// </summary>
        public FtpFile(FtpFile orig)
        {
			this.LocalFilename = orig.LocalFilename;
			this.RemoteFilename = orig.RemoteFilename;
        }
        
        /// <summary>
        /// Since x ^ x is 0, a file whose local and remote names are both "a.txt" hashes to 0, as
        /// does one whose names are both null.
        /// </summary>
        public override int GetHashCode()
        {
            int hc = 0;
			if(this.LocalFilename != null) hc ^= this.LocalFilename.GetHashCode();
			
			if(this.RemoteFilename != null) hc ^= this.RemoteFilename.GetHashCode();
            
            return hc;
        }
        
        public override bool Equals(Object obj)
        {
			return (obj is FtpFile) && (this == (FtpFile)obj);
        }
        
        public static bool operator==(FtpFile lhs, FtpFile rhs)
        {
			if(Object.ReferenceEquals(lhs, rhs)) return true;
			if(((object)lhs == null) || ((object)rhs == null)) return false;
			
			bool res = true;
			// String == compares by value and treats two nulls as equal.
			res &= lhs.LocalFilename == rhs.LocalFilename;
			res &= lhs.RemoteFilename == rhs.RemoteFilename;
            
            return res;
        }
        
        public static bool operator!=(FtpFile lhs, FtpFile rhs)
        {
            return !(lhs == rhs);
        }
        
        public override string ToString()
        {
            var txt = new System.Text.StringBuilder();
            txt.Append("FtpFile");
			
			if(this.LocalFilename != null)
			{
				txt.Append("; local_filename=");
				txt.Append(this.LocalFilename.ToString());
			}
			else
			{
				// A null name prints as 'none'.
				txt.Append("; local_filename='none'");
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
    
    public static class FtpFileMarshaller
    {
        public static int SizeOf(FtpFile value)
        {
            var size = 0;
            size += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(value.LocalFilename);
            size += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(value.RemoteFilename);
            return size;
        }
		
        /// <summary>
        /// Writes the local name, then the remote one. Decode reads them in that order, and SizeOf
        /// adds the same two string sizes.
        /// </summary>
        public static void Encode(BinaryWriter toSend, FtpFile item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend, item.LocalFilename, ch);
            Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend, item.RemoteFilename, ch);
        }
		
        public static FtpFile Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            FtpFile newItem = new FtpFile();
            newItem.LocalFilename = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data, ch);
            newItem.RemoteFilename = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data, ch);
            return newItem;
        }
    }
}
