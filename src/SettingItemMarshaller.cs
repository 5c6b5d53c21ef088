/*
 * Carries one setting key and its value over IPC. SettingItem compares and hashes by both strings.
 * SettingItemMarshaller writes Key and then Value through StringMarshaller and reads them back in
 * the same order.
 */
using System;
using System.Text;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

/** Application level IPC.
 */
namespace Ixvera.IFace.Fileexporteri {
    /// <summary>
    /// Key and Value start as empty strings, so a default item holds no nulls.
    /// </summary>
    public class SettingItem {
        /// <summary>
        ///  <para>Setting key attribute.</para>
        /// </summary>
        public String Key { get; set; } = "";

        /// <summary>
        ///  <para>Setting value attribute.</para>
        /// </summary>
        public String Value { get; set; } = "";

        public SettingItem() {}
        /** Copy constructor */
        public SettingItem(SettingItem orig) {
            // Strings are immutable, so copying the references gives an independent item.
            Key = orig.Key;
            Value = orig.Value;
        }

        public override int GetHashCode()
        {
            // XOR makes the hash symmetric. An item with Key "a" and Value "b" hashes like one
            // with Key "b" and Value "a", and an item whose Key equals its Value hashes to 0. ==
            // still tells all of these apart.
            int hash = 0;
            if (Key != null)
                hash ^= Key.GetHashCode();
            if (Value != null)
                hash ^= Value.GetHashCode();
            return hash;
        }

        
        public override bool Equals(System.Object obj)
        {
            return obj is SettingItem && this == (SettingItem)obj;
        }

        public static bool operator == (SettingItem lhs, SettingItem rhs)
        {
            // Check for object identity
            if (ReferenceEquals(lhs, rhs))
                return true;

            // Check for null comparison
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
                return false;

            bool isEqual = true;
            // String == compares contents, and two null strings count as equal.
            isEqual &= (lhs.Key == rhs.Key);
            isEqual &= (lhs.Value == rhs.Value);
            return isEqual;
        }
        
        public static bool operator != (SettingItem lhs, SettingItem rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString() 
        { 
            StringBuilder builder = new StringBuilder();
            builder.Append("SettingItem");
            if (Key != null) {
                builder.Append("; key=");
                builder.Append(Key.ToString());
            } else {
                builder.Append("; key='none'");
            }
            if (Value != null) {
                builder.Append("; value=");
                builder.Append(Value.ToString());
            } else {
                builder.Append("; value='none'");
            }
            return builder.ToString(); 
        }
    }
    
    //
    // Struct serializer
    //
    public static class SettingItemMarshaller {
        public static int SizeOf(SettingItem value)
        {
            int size = 0;
            // The size is the sum of the two encoded strings, matching the two writes in Encode.
            size += StringMarshaller.SizeOf(value.Key);
            size += StringMarshaller.SizeOf(value.Value);
            return size;
        }
        
        public static void Encode(BinaryWriter toSend, SettingItem item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            StringMarshaller.Encode(toSend, item.Key, ch);
            StringMarshaller.Encode(toSend, item.Value, ch);
        }
        
        public static SettingItem Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            SettingItem result = new SettingItem();
            // Key must be read before Value, because that is the order Encode writes them.
            result.Key = StringMarshaller.Decode(data, ch);
            result.Value = StringMarshaller.Decode(data, ch);
            return result;
        }
    }
}
