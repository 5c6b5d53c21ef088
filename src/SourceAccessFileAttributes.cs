/*
 * Holds a source file's original path, the file name it should get at the target, and a numeric
 * id. SourceAccessFileAttributesMarshaller writes these as two strings followed by an int. No
 * field is optional, so no presence flags are written. Equality compares all three fields by
 * value, and the hash XORs their hashes.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using ConnectionHandler = Ixvera.Proglibs.Ipc2.ConnectionHandler;

namespace Ixvera.IFace.Fileexporteri
{
    public class SourceAccessFileAttributes
    {
        public string OriginalPath { get; set; } = "";
        public string TargetFilename { get; set; } = "";
        public int Id { get; set; }
		
        public SourceAccessFileAttributes() { }
        
        
        /// <summary>
        /// Copies all three fields; orig must not be null.
        /// </summary>
        public SourceAccessFileAttributes(SourceAccessFileAttributes orig)
        {
			this.OriginalPath = orig.OriginalPath;
			this.TargetFilename = orig.TargetFilename;
			this.Id = orig.Id;
        }
        
        /// <summary>
        /// Int32.GetHashCode returns the value, so with both strings null and Id 7 the hash is 7.
        /// Identical OriginalPath and TargetFilename cancel each other and leave just the Id.
        /// </summary>
        public override int GetHashCode()
        {
            int hc = 0;
			if(this.OriginalPath != null) hc ^= this.OriginalPath.GetHashCode();
			
			if(this.TargetFilename != null) hc ^= this.TargetFilename.GetHashCode();
			
			hc ^= this.Id.GetHashCode();
            
            return hc;
        }
        
        public override bool Equals(Object obj)
        {
			return (obj is SourceAccessFileAttributes) && (this == (SourceAccessFileAttributes)obj);
        }
        
        public static bool operator==(SourceAccessFileAttributes lhs, SourceAccessFileAttributes rhs)
        {
			if(Object.ReferenceEquals(lhs, rhs)) return true;
			if(((object)lhs == null) || ((object)rhs == null)) return false;
			
			bool res = true;
			// String == compares by value, so two null paths count as equal.
			res &= lhs.OriginalPath == rhs.OriginalPath;
			res &= lhs.TargetFilename == rhs.TargetFilename;
			res &= lhs.Id == rhs.Id;
            
            return res;
        }
        
        public static bool operator!=(SourceAccessFileAttributes lhs, SourceAccessFileAttributes rhs)
        {
            return !(lhs == rhs);
        }
        
        public override string ToString()
        {
            var txt = new System.Text.StringBuilder();
            txt.Append("SourceAccessFileAttributes");
			
			if(this.OriginalPath != null)
			{
				txt.Append("; original_path=");
				txt.Append(this.OriginalPath.ToString());
			}
			else
			{
				txt.Append("; original_path='none'");
			}
			
			if(this.TargetFilename != null)
			{
				txt.Append("; target_filename=");
				txt.Append(this.TargetFilename.ToString());
			}
			else
			{
				txt.Append("; target_filename='none'");
			}
			// Id is printed last and unconditionally; only the strings fall back to 'none'.
			txt.Append("; id=");
			txt.Append(this.Id.ToString());
            
            return txt.ToString();
        }
    }
    
    public static class SourceAccessFileAttributesMarshaller
    {
        public static int SizeOf(SourceAccessFileAttributes value)
        {
            var size = 0;
            size += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(value.OriginalPath);
            size += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(value.TargetFilename);
            size += Ixvera.Proglibs.Ipc2.IntMarshaller.SizeOf(value.Id);
            return size;
        }
		
        /// <summary>
        /// The wire order is OriginalPath, TargetFilename, Id, unlike ForwardFileAttributes, where
        /// the id follows the path directly. Decode and SizeOf here follow this order.
        /// </summary>
        public static void Encode(BinaryWriter toSend, SourceAccessFileAttributes item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend, item.OriginalPath, ch);
            Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend, item.TargetFilename, ch);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend, item.Id, ch);
        }
		
        public static SourceAccessFileAttributes Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            SourceAccessFileAttributes newItem = new SourceAccessFileAttributes();
            newItem.OriginalPath = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data, ch);
            newItem.TargetFilename = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data, ch);
            newItem.Id = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data, ch);
            return newItem;
        }
    }
}
