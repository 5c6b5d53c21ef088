/*
 * Pairs a source access method with a target path and marshals both, method first, through
 * SourceAccessSessionSettingMarshaller. Neither field is optional, so no presence flags are
 * written. Equals, == and GetHashCode all work on these same two fields.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using ConnectionHandler = Ixvera.Proglibs.Ipc2.ConnectionHandler;

namespace Ixvera.IFace.Fileexporteri
{
    public class SourceAccessSessionSetting
    {
        public SourceAccessMethod Method { get; set; }
        public string TargetPath { get; set; } = "";
		
        public SourceAccessSessionSetting() { }
        
        
        /// <summary>
        /// Copies both fields; orig must not be null.
        /// </summary>
        public SourceAccessSessionSetting(SourceAccessSessionSetting orig)
        {
			this.Method = orig.Method;
			this.TargetPath = orig.TargetPath;
        }
        
        public override int GetHashCode()
        {
            int hc = 0;
			hc ^= this.Method.GetHashCode();
			
			// A null path is skipped, so the hash is then the method's hash alone.
			if(this.TargetPath != null) hc ^= this.TargetPath.GetHashCode();
            
            return hc;
        }
        
        public override bool Equals(Object obj)
        {
			return (obj is SourceAccessSessionSetting) && (this == (SourceAccessSessionSetting)obj);
        }
        
        public static bool operator==(SourceAccessSessionSetting lhs, SourceAccessSessionSetting rhs)
        {
			if(Object.ReferenceEquals(lhs, rhs)) return true;
			if(((object)lhs == null) || ((object)rhs == null)) return false;
			
			bool res = true;
			// Method is compared with its own ==, and the path by string value; two null paths
			// count as equal.
			res &= lhs.Method == rhs.Method;
			res &= lhs.TargetPath == rhs.TargetPath;
            
            return res;
        }
        
        public static bool operator!=(SourceAccessSessionSetting lhs, SourceAccessSessionSetting rhs)
        {
            return !(lhs == rhs);
        }
        
        public override string ToString()
        {
            var txt = new System.Text.StringBuilder();
            txt.Append("SourceAccessSessionSetting");
			txt.Append("; method=");
			// Method has no 'none' branch and is printed through its own ToString.
			txt.Append(this.Method.ToString());
			
			if(this.TargetPath != null)
			{
				txt.Append("; target_path=");
				txt.Append(this.TargetPath.ToString());
			}
			else
			{
				txt.Append("; target_path='none'");
			}
            
            return txt.ToString();
        }
    }
    
    public static class SourceAccessSessionSettingMarshaller
    {
        public static int SizeOf(SourceAccessSessionSetting value)
        {
            var size = 0;
            size += SourceAccessMethodMarshaller.SizeOf(value.Method);
            size += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(value.TargetPath);
            return size;
        }
		
        /// <summary>
        /// Method goes out before TargetPath. Decode reads them in that order, and SizeOf adds the
        /// same two sizes.
        /// </summary>
        public static void Encode(BinaryWriter toSend, SourceAccessSessionSetting item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            SourceAccessMethodMarshaller.Encode(toSend, item.Method, ch);
            Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend, item.TargetPath, ch);
        }
		
        public static SourceAccessSessionSetting Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            SourceAccessSessionSetting newItem = new SourceAccessSessionSetting();
            newItem.Method = SourceAccessMethodMarshaller.Decode(data, ch);
            newItem.TargetPath = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data, ch);
            return newItem;
        }
    }
}
