/*
 * Pairs a forward method with a network address and marshals both, method first, through
 * ForwardSessionSettingMarshaller. Neither field is optional, so no presence flags are written.
 * Equals, == and GetHashCode all work on these same two fields.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using ConnectionHandler = Ixvera.Proglibs.Ipc2.ConnectionHandler;

namespace Ixvera.IFace.Fileexporteri
{
    public class ForwardSessionSetting
    {
        public ForwardMethod Method { get; set; }
        public string NetworkAddress { get; set; } = "";
		
        public ForwardSessionSetting() { }
        
        
        /// <summary>
        /// Copies both fields; orig must not be null.
        /// </summary>
        public ForwardSessionSetting(ForwardSessionSetting orig)
        {
			this.Method = orig.Method;
			this.NetworkAddress = orig.NetworkAddress;
        }
        
        public override int GetHashCode()
        {
            int hc = 0;
			hc ^= this.Method.GetHashCode();
			
			// A null address is skipped, so the hash is then the method's hash alone.
			if(this.NetworkAddress != null) hc ^= this.NetworkAddress.GetHashCode();
            
            return hc;
        }
        
        public override bool Equals(Object obj)
        {
			return (obj is ForwardSessionSetting) && (this == (ForwardSessionSetting)obj);
        }
        
        public static bool operator==(ForwardSessionSetting lhs, ForwardSessionSetting rhs)
        {
			if(Object.ReferenceEquals(lhs, rhs)) return true;
			if(((object)lhs == null) || ((object)rhs == null)) return false;
			
			bool res = true;
			// Method is compared with its own ==, and the address by string value; two null
			// addresses count as equal.
			res &= lhs.Method == rhs.Method;
			res &= lhs.NetworkAddress == rhs.NetworkAddress;
            
            return res;
        }
        
        public static bool operator!=(ForwardSessionSetting lhs, ForwardSessionSetting rhs)
        {
            return !(lhs == rhs);
        }
        
        public override string ToString()
        {
            var txt = new System.Text.StringBuilder();
            txt.Append("ForwardSessionSetting");
			txt.Append("; method=");
			// Method has no 'none' branch and is printed through its own ToString.
			txt.Append(this.Method.ToString());
			
			if(this.NetworkAddress != null)
			{
				txt.Append("; network_address=");
				txt.Append(this.NetworkAddress.ToString());
			}
			else
			{
				txt.Append("; network_address='none'");
			}
            
            return txt.ToString();
        }
    }
    
    public static class ForwardSessionSettingMarshaller
    {
        public static int SizeOf(ForwardSessionSetting value)
        {
            var size = 0;
            size += ForwardMethodMarshaller.SizeOf(value.Method);
            size += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(value.NetworkAddress);
            return size;
        }
		
        /// <summary>
        /// Method goes out before NetworkAddress. Decode reads them in that order, and SizeOf adds
        /// the same two sizes.
        /// </summary>
        public static void Encode(BinaryWriter toSend, ForwardSessionSetting item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            ForwardMethodMarshaller.Encode(toSend, item.Method, ch);
            Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend, item.NetworkAddress, ch);
        }
		
        public static ForwardSessionSetting Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            ForwardSessionSetting newItem = new ForwardSessionSetting();
            newItem.Method = ForwardMethodMarshaller.Decode(data, ch);
            newItem.NetworkAddress = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data, ch);
            return newItem;
        }
    }
}
