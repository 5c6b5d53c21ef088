/*
 * Describes a file to be forwarded: a path, a numeric id and four optional text attributes.
 * ForwardFileAttributesMarshaller moves it over a binary stream. A null optional attribute means
 * absent: its Has property tests for null, Encode writes a one-byte false flag in its place, and
 * Decode then leaves the property null. Fullpath and Id are written first, followed by each
 * optional field as a flag plus a string, and Decode reads them in the same order. Equality and
 * hashing cover all six fields by value.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using ConnectionHandler = Ixvera.Proglibs.Ipc2.ConnectionHandler;

namespace Ixvera.IFace.Fileexporteri
{
    public class ForwardFileAttributes
    {
        public string Fullpath { get; set; } = "";
        public int Id { get; set; }
        /// <summary>
        /// JobName, Channel, UserName and TicketPath have no initializer, so a new or decoded
        /// instance holds null in each until it is set, and its Has property reports false.
        /// </summary>
        public string JobName { get; set; }
        public string Channel { get; set; }
        public string UserName { get; set; }
        public string TicketPath { get; set; }
		
        public bool HasJobName { get { return JobName != null; } }
        public bool HasChannel { get { return Channel != null; } }
        public bool HasUserName { get { return UserName != null; } }
        public bool HasTicketPath { get { return TicketPath != null; } }
		
        public ForwardFileAttributes() { }
        
        
        /// <summary>
        /// A field-by-field copy in which the strings are shared with orig; orig must not be null.
        /// </summary>
        public ForwardFileAttributes(ForwardFileAttributes orig)
        {
			this.Fullpath = orig.Fullpath;
			this.Id = orig.Id;
			this.JobName = orig.JobName;
			this.Channel = orig.Channel;
			this.UserName = orig.UserName;
			this.TicketPath = orig.TicketPath;
        }
        
        /// <summary>
        /// Int32.GetHashCode returns the value itself, so with every string null and Id 5 the hash
        /// is 5. Because the strings are XORed together, two fields holding the same text cancel:
        /// JobName and Channel both "x" add nothing.
        /// </summary>
        public override int GetHashCode()
        {
            int hc = 0;
			if(this.Fullpath != null) hc ^= this.Fullpath.GetHashCode();
			
			hc ^= this.Id.GetHashCode();
			
			if(this.JobName != null) hc ^= this.JobName.GetHashCode();
			
			if(this.Channel != null) hc ^= this.Channel.GetHashCode();
			
			if(this.UserName != null) hc ^= this.UserName.GetHashCode();
			
			if(this.TicketPath != null) hc ^= this.TicketPath.GetHashCode();
            
            return hc;
        }
        
        public override bool Equals(Object obj)
        {
			return (obj is ForwardFileAttributes) && (this == (ForwardFileAttributes)obj);
        }
        
        public static bool operator==(ForwardFileAttributes lhs, ForwardFileAttributes rhs)
        {
			if(Object.ReferenceEquals(lhs, rhs)) return true;
			// Casting to object keeps these checks on references instead of calling this operator
			// again.
			if(((object)lhs == null) || ((object)rhs == null)) return false;
			
			bool res = true;
			res &= lhs.Fullpath == rhs.Fullpath;
			res &= lhs.Id == rhs.Id;
			// String == compares by value and treats two nulls as equal, so an absent attribute
			// matches only another absent one.
			res &= lhs.JobName == rhs.JobName;
			res &= lhs.Channel == rhs.Channel;
			res &= lhs.UserName == rhs.UserName;
			res &= lhs.TicketPath == rhs.TicketPath;
            
            return res;
        }
        
        public static bool operator!=(ForwardFileAttributes lhs, ForwardFileAttributes rhs)
        {
            return !(lhs == rhs);
        }
        
        public override string ToString()
        {
            var txt = new System.Text.StringBuilder();
            txt.Append("ForwardFileAttributes");
			
			if(this.Fullpath != null)
			{
				txt.Append("; fullpath=");
				txt.Append(this.Fullpath.ToString());
			}
			else
			{
				txt.Append("; fullpath='none'");
			}
			// Id is printed unconditionally; only the string fields fall back to 'none'.
			txt.Append("; id=");
			txt.Append(this.Id.ToString());
			
			if(this.JobName != null)
			{
				txt.Append("; job_name=");
				txt.Append(this.JobName.ToString());
			}
			else
			{
				txt.Append("; job_name='none'");
			}
			
			if(this.Channel != null)
			{
				txt.Append("; channel=");
				txt.Append(this.Channel.ToString());
			}
			else
			{
				txt.Append("; channel='none'");
			}
			
			if(this.UserName != null)
			{
				txt.Append("; userName=");
				txt.Append(this.UserName.ToString());
			}
			else
			{
				txt.Append("; userName='none'");
			}
			
			if(this.TicketPath != null)
			{
				txt.Append("; ticketPath=");
				txt.Append(this.TicketPath.ToString());
			}
			else
			{
				txt.Append("; ticketPath='none'");
			}
            
            return txt.ToString();
        }
    }
    
    public static class ForwardFileAttributesMarshaller
    {
        public static int SizeOf(ForwardFileAttributes value)
        {
            var size = 0;
            size += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(value.Fullpath);
            size += Ixvera.Proglibs.Ipc2.IntMarshaller.SizeOf(value.Id);
            // Each optional string costs one flag byte, plus the string's size only when it is
            // present; with all four null, these lines add 4 bytes.
            size += 1 + ((value.JobName == null) ? 0 : Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(value.JobName));
            size += 1 + ((value.Channel == null) ? 0 : Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(value.Channel));
            size += 1 + ((value.UserName == null) ? 0 : Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(value.UserName));
            size += 1 + ((value.TicketPath == null) ? 0 : Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(value.TicketPath));
            return size;
        }
		
        /// <summary>
        /// item must not be null. The field order here is the wire format that SizeOf and Decode
        /// follow, so moving a field here means moving it in both.
        /// </summary>
        public static void Encode(BinaryWriter toSend, ForwardFileAttributes item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend, item.Fullpath, ch);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend, item.Id, ch);
			
            {
                var optionalValue = item.JobName;
                // BinaryWriter.Write(bool) emits one byte, which Decode reads back with
                // ReadBoolean.
                toSend.Write((optionalValue != null));
                if(optionalValue != null)
    			{
                    Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend, optionalValue, ch);
                }
            }
            
            {
                var optionalValue = item.Channel;
                toSend.Write((optionalValue != null));
                if(optionalValue != null)
    			{
                    Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend, optionalValue, ch);
                }
            }
            
            {
                var optionalValue = item.UserName;
                toSend.Write((optionalValue != null));
                if(optionalValue != null)
    			{
                    Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend, optionalValue, ch);
                }
            }
            
            {
                var optionalValue = item.TicketPath;
                toSend.Write((optionalValue != null));
                if(optionalValue != null)
    			{
                    Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend, optionalValue, ch);
                }
            }
        }
		
        public static ForwardFileAttributes Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            ForwardFileAttributes newItem = new ForwardFileAttributes();
            newItem.Fullpath = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data, ch);
            newItem.Id = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data, ch);
            
            // A false flag means no string follows, so nothing more is read for this field and
            // JobName stays null.
            if(data.ReadBoolean() == true)
            {
                newItem.JobName = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data, ch);
            }
            
            if(data.ReadBoolean() == true)
            {
                newItem.Channel = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data, ch);
            }
            
            if(data.ReadBoolean() == true)
            {
                newItem.UserName = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data, ch);
            }
            
            if(data.ReadBoolean() == true)
            {
                newItem.TicketPath = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data, ch);
            }
            return newItem;
        }
    }
}
