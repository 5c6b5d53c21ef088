/*
 * Pairs a main session result with optional error details and carries them over IPC.
 * SessionResultValue compares and hashes by both fields. SessionResultValueMarshaller writes the
 * main result, then a presence flag, then the details only when they exist, and Decode reads them
 * back in that same order.
 */
using System;
using System.Text;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

/** Application level IPC.
 */
namespace Ixvera.IFace.Fileexporteri {
    public class SessionResultValue {
        /// <summary>
        ///  <para>Main session result</para>
        /// </summary>
        public MainSessionResult MainSessionResult { get; set; }

        /// <summary>
        ///  <para>Additional information when result is not success.</para>
        /// </summary>
        public bool HasErrorDetails 
        {
            // Derived from ErrorDetails, so it can never disagree with it; no separate flag is
            // stored.
            get { return ErrorDetails.HasValue; }
        }

        public ErrorDetails? ErrorDetails { get;set; }

        public SessionResultValue() {}
        /** Copy constructor */
        public SessionResultValue(SessionResultValue orig) {
            // ErrorDetails is a nullable struct, so this assignment copies the value along with
            // whether it is present.
            MainSessionResult = orig.MainSessionResult;
            ErrorDetails = orig.ErrorDetails;
        }

        public override int GetHashCode()
        {
            int hash = 0;
                hash ^= MainSessionResult.GetHashCode();
            // Absent details add nothing to the hash; present details are hashed through the
            // nullable, which uses the contained value's hash.
            if (ErrorDetails.HasValue)
                hash ^= ErrorDetails.GetHashCode();
            return hash;
        }

        
        public override bool Equals(System.Object obj)
        {
            return obj is SessionResultValue && this == (SessionResultValue)obj;
        }

        public static bool operator == (SessionResultValue lhs, SessionResultValue rhs)
        {
            // Check for object identity
            if (ReferenceEquals(lhs, rhs))
                return true;

            // Check for null comparison
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
                return false;

            bool isEqual = true;
            isEqual &= (lhs.MainSessionResult == rhs.MainSessionResult);
            // This is a lifted nullable comparison. Two absent details are equal, absent against
            // present is unequal, and two present values are compared with ErrorDetails' own ==.
            isEqual &= (lhs.ErrorDetails == rhs.ErrorDetails);
            return isEqual;
        }
        
        public static bool operator != (SessionResultValue lhs, SessionResultValue rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString() 
        { 
            StringBuilder builder = new StringBuilder();
            builder.Append("SessionResultValue");
            builder.Append("; main_session_result=");
            builder.Append(MainSessionResult.ToString());
            if (ErrorDetails.HasValue) {
                builder.Append("; error_details=");
                builder.Append(ErrorDetails.ToString());
            } else {
                builder.Append("; error_details='none'");
            }
            return builder.ToString(); 
        }
    }
    
    //
    // Struct serializer
    //
    public static class SessionResultValueMarshaller {
        public static int SizeOf(SessionResultValue value)
        {
            int size = 0;
            size += MainSessionResultMarshaller.SizeOf(value.MainSessionResult);
            // The 1 counts the presence flag, which BinaryWriter writes as one byte; a result
            // without details costs the main result's size plus 1.
            size += 1 + (value.ErrorDetails.HasValue ? ErrorDetailsMarshaller.SizeOf(value.ErrorDetails.Value) : 0);
            return size;
        }
        
        public static void Encode(BinaryWriter toSend, SessionResultValue item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            MainSessionResultMarshaller.Encode(toSend, item.MainSessionResult, ch);
            ErrorDetails? optional = item.ErrorDetails;
            // The flag must come before the details, because Decode reads it first to decide
            // whether any details follow.
            toSend.Write(optional.HasValue);
            if (optional.HasValue)
            {
                ErrorDetailsMarshaller.Encode(toSend, optional.Value, ch);
            }
        }
        
        public static SessionResultValue Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            SessionResultValue result = new SessionResultValue();
            result.MainSessionResult = MainSessionResultMarshaller.Decode(data, ch);
            // A false flag leaves ErrorDetails null, so HasErrorDetails reads false on the decoded
            // value.
            if (data.ReadBoolean())
            {
                result.ErrorDetails = new ErrorDetails?(ErrorDetailsMarshaller.Decode(data, ch));
            }
            return result;
        }
    }
}
