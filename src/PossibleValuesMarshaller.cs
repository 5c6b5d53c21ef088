/*
 * Holds a list of sub keys together with their possible value combinations, and carries them over
 * IPC. PossibleValues has value semantics: the copy constructor rebuilds both lists, == compares
 * them element by element, and GetHashCode folds every string into one XOR value.
 * PossibleValuesMarshaller writes SubKeys and then Values through the setting-keys and
 * setting-values-list marshallers, and reads them back in the same order. Before encoding, it
 * asserts that neither list is null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

/** Application level IPC.
 */
namespace Ixvera.IFace.Fileexporteri {
    /// <summary>
    /// Both lists start empty rather than null, so a freshly built instance passes the marshaller's
    /// null asserts.
    /// </summary>
    public class PossibleValues {
        /// <summary>
        ///  <para>Possible sub keys.</para>
        /// </summary>
        public List<String> SubKeys { get; set; } = new List<String>();

        /// <summary>
        ///  <para>Value arrays of the possible values. Each element in this array 
        ///  refers to the respective subkey and each value of that array represents
        ///  one possible value combination. The i:th element of the array below
        ///  is the respective value for the i:th subkey.</para>
        /// </summary>
        public List<List<String>> Values { get; set; } = new List<List<String>>();

        public PossibleValues() {}
        /** Copy constructor */
        public PossibleValues(PossibleValues orig) {
            // Building new lists keeps later changes to the copy's lists from reaching orig. The
            // strings are shared, and since strings are immutable they need no copy. A null list
            // in orig leaves this copy's default empty list in place.
            if (orig.SubKeys != null) {
                SubKeys = new List<String>(orig.SubKeys.Count);
                foreach (var arraylist_elem in orig.SubKeys) {
                    SubKeys.Add(arraylist_elem);
                }
            }
            if (orig.Values != null) {
                Values = new List<List<String>>(orig.Values.Count);
                foreach (var arraylist_elem in orig.Values) {
                    // Each inner list is rebuilt as well, so the copy's value combinations are
                    // independent of orig's.
                    List<String> temp_1 = new List<String>(arraylist_elem.Count);
                    foreach (var arraylist_elem_1 in arraylist_elem) {
                        temp_1.Add(arraylist_elem_1);
                    }
                    Values.Add(temp_1);
                }
            }
        }

        /// <summary>
        /// This hashes the lists' elements, as == compares them element by element, so equal
        /// instances hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR ignores position and nesting and cancels repeats. SubKeys ["a","b"] and
            // ["b","a"] hash alike, and ["k","k"] contributes 0. This only loosens the hash,
            // because equality stays positional.
            int hash = 0;
            if (SubKeys != null)
                foreach (var arraylist_elem in SubKeys)
                    if (arraylist_elem != null)
                        hash ^= arraylist_elem.GetHashCode();
            if (Values != null)
                foreach (var arraylist_elem in Values)
                    if (arraylist_elem != null)
                        foreach (var arraylist_elem_1 in arraylist_elem)
                            if (arraylist_elem_1 != null)
                                hash ^= arraylist_elem_1.GetHashCode();
            return hash;
        }

        
        public override bool Equals(System.Object obj)
        {
            // Any object that is not a PossibleValues, null included, is unequal; otherwise the
            // check defers to ==.
            return obj is PossibleValues && this == (PossibleValues)obj;
        }

        public static bool operator == (PossibleValues lhs, PossibleValues rhs)
        {
            // Check for object identity
            if (ReferenceEquals(lhs, rhs))
                return true;

            // Check for null comparison
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
                return false;

            bool isEqual = true;
            // Either both lists are null or both are non-null before their counts are compared;
            // one null and one set makes the instances unequal.
            isEqual &= ((lhs.SubKeys == null && rhs.SubKeys == null) || (lhs.SubKeys != null && rhs.SubKeys != null));
            if (isEqual && lhs.SubKeys != null)
            {
                isEqual &= (lhs.SubKeys.Count == rhs.SubKeys.Count);
                // The loop condition stops at the first mismatch. String == compares contents, so
                // a separate list ["a"] still matches ["a"].
                for (int lhs_i = 0; isEqual && lhs_i < lhs.SubKeys.Count; ++lhs_i)
                {
                    isEqual &= (lhs.SubKeys[lhs_i] == rhs.SubKeys[lhs_i]);
                }
            }
            isEqual &= ((lhs.Values == null && rhs.Values == null) || (lhs.Values != null && rhs.Values != null));
            if (isEqual && lhs.Values != null)
            {
                isEqual &= (lhs.Values.Count == rhs.Values.Count);
                for (int lhs_i = 0; isEqual && lhs_i < lhs.Values.Count; ++lhs_i)
                {
                    // Inner lists follow the same rule one level deeper: first presence, then
                    // count, then each element.
                    isEqual &= ((lhs.Values[lhs_i] == null && rhs.Values[lhs_i] == null) || (lhs.Values[lhs_i] != null && rhs.Values[lhs_i] != null));
                    if (isEqual && lhs.Values[lhs_i] != null)
                    {
                        isEqual &= (lhs.Values[lhs_i].Count == rhs.Values[lhs_i].Count);
                        for (int lhs_j = 0; isEqual && lhs_j < lhs.Values[lhs_i].Count; ++lhs_j)
                        {
                            isEqual &= (lhs.Values[lhs_i][lhs_j] == rhs.Values[lhs_i][lhs_j]);
                        }
                    }
                }
            }
            return isEqual;
        }
        
        public static bool operator != (PossibleValues lhs, PossibleValues rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString() 
        { 
            StringBuilder builder = new StringBuilder();
            builder.Append("PossibleValues");
            if (SubKeys != null) {
                builder.Append("; sub_keys=");
                builder.Append(SubKeys.ToString());
            } else {
                builder.Append("; sub_keys='none'");
            }
            if (Values != null) {
                builder.Append("; values=");
                builder.Append(Values.ToString());
            } else {
                builder.Append("; values='none'");
            }
            return builder.ToString(); 
        }
    }
    
    //
    // Struct serializer
    //
    public static class PossibleValuesMarshaller {
        public static int SizeOf(PossibleValues value)
        {
            int size = 0;
            // The size is the sum of the two encoded lists, matching the two writes in Encode.
            size += SettingKeysMarshaller.SizeOf(value.SubKeys);
            size += SettingValuesListMarshaller.SizeOf(value.Values);
            return size;
        }
        
        public static void Encode(BinaryWriter toSend, PossibleValues item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            List<String> sub_keys = item.SubKeys;
            // These fields get no presence flag the way optional fields do, so a null list is
            // rejected here instead of being encoded.
            Dus.Assert(sub_keys != null, "Marshalling error: Non-optional element 'item.SubKeys' in struct 'PossibleValues' is null!");
            SettingKeysMarshaller.Encode(toSend, sub_keys, ch, brokers);

            List<List<String>> values = item.Values;
            Dus.Assert(values != null, "Marshalling error: Non-optional element 'item.Values' in struct 'PossibleValues' is null!");
            SettingValuesListMarshaller.Encode(toSend, values, ch, brokers);
        }
        
        public static PossibleValues Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // The decoded lists replace the empty defaults; they must be read as SubKeys and then
            // Values, the order Encode writes them.
            PossibleValues result = new PossibleValues();
            result.SubKeys = SettingKeysMarshaller.Decode(data, ch, brokers);
            result.Values = SettingValuesListMarshaller.Decode(data, ch, brokers);
            return result;
        }
    }
}
