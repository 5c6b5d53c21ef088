/*
 * Holds one e-mail's recipients, subject, body and optional attachment list, and moves it over a
 * binary stream with EmailContentMarshaller. Equals delegates to operator==, and GetHashCode
 * combines the same fields, so equal instances hash alike. Encode writes Destination, Subject,
 * Body and then Attachements, and Decode must read them back in that order. Only Attachements is
 * optional; it travels behind a one-byte presence flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using ConnectionHandler = Ixvera.Proglibs.Ipc2.ConnectionHandler;

namespace Ixvera.IFace.Fileexporteri
{
    public class EmailContent
    {
        public List<string> Destination { get; set; } = new List<string>();
        public string Subject { get; set; } = "";
        public string Body { get; set; } = "";
        /// <summary>
        /// Has no initializer, so null means no attachments; HasAttachements and the marshaller's
        /// presence flag both test for exactly that.
        /// </summary>
        public List<string> Attachements { get; set; }
		
        public bool HasAttachements { get { return Attachements != null; } }
		
        public EmailContent() { }
        
        
        /// <summary>
        /// Each list is copied into a new list, so adding or removing entries on the copy leaves
        /// orig alone, while the string elements stay shared references. orig must not be null. If
        /// orig.Destination is null, the copy keeps the empty list from the initializer; a null
        /// Attachements stays null, since that property has no initializer.
        /// </summary>
        public EmailContent(EmailContent orig)
        {
            if(orig.Destination != null)
            {
                this.Destination = new List<string>(orig.Destination.Count);
                foreach(var tmp in orig.Destination)
                {
                    this.Destination.Add(tmp);
                }
            }
            
			this.Subject = orig.Subject;
			this.Body = orig.Body;
            if(orig.Attachements != null)
            {
                this.Attachements = new List<string>(orig.Attachements.Count);
                foreach(var tmp in orig.Attachements)
                {
                    this.Attachements.Add(tmp);
                }
            }
        }
        
        /// <summary>
        /// XOR ignores order, so Destination ["a","b"] and ["b","a"] hash alike even though ==
        /// tells them apart. Two equal entries cancel because x ^ x is 0, so ["a","a"] adds
        /// nothing, just as an empty list adds nothing. Null elements and null fields are skipped.
        /// </summary>
        public override int GetHashCode()
        {
            int hc = 0;
			// The lists are hashed by their elements, as == compares them, so equal objects hash alike.
			if(this.Destination != null) foreach(var tmp in this.Destination) if(tmp != null) hc ^= tmp.GetHashCode();
			
			if(this.Subject != null) hc ^= this.Subject.GetHashCode();
			
			if(this.Body != null) hc ^= this.Body.GetHashCode();
			
			if(this.Attachements != null) foreach(var tmp in this.Attachements) if(tmp != null) hc ^= tmp.GetHashCode();
            
            return hc;
        }
        
        public override bool Equals(Object obj)
        {
			// The is test is false for null, so Equals(null) returns false before the cast.
			return (obj is EmailContent) && (this == (EmailContent)obj);
        }
        
        public static bool operator==(EmailContent lhs, EmailContent rhs)
        {
			if(Object.ReferenceEquals(lhs, rhs)) return true;
			// Casting to object keeps these null tests on references; comparing EmailContent
			// values with == here would call this operator again.
			if(((object)lhs == null) || ((object)rhs == null)) return false;
			
			bool res = true;
			// Lists match only when both are null or both are non-null, so a null list never
			// equals an empty one.
			res &= ((lhs.Destination == null) && (rhs.Destination == null)) || ((lhs.Destination != null) && (rhs.Destination != null));
			if(res && (lhs.Destination != null))
			{
			    res &= (lhs.Destination.Count == rhs.Destination.Count);
                // res is part of the loop condition, so the walk stops at the first index whose
                // strings differ.
                for(int i = 0; res && (i < lhs.Destination.Count); res &= lhs.Destination[i] == rhs.Destination[i], ++i);
			}
			
			res &= lhs.Subject == rhs.Subject;
			res &= lhs.Body == rhs.Body;
			res &= ((lhs.Attachements == null) && (rhs.Attachements == null)) || ((lhs.Attachements != null) && (rhs.Attachements != null));
			if(res && (lhs.Attachements != null))
			{
			    res &= (lhs.Attachements.Count == rhs.Attachements.Count);
                for(int i = 0; res && (i < lhs.Attachements.Count); res &= lhs.Attachements[i] == rhs.Attachements[i], ++i);
			}
            
            return res;
        }
        
        public static bool operator!=(EmailContent lhs, EmailContent rhs)
        {
            return !(lhs == rhs);
        }
        
        public override string ToString()
        {
            var txt = new System.Text.StringBuilder();
            txt.Append("EmailContent");
			
			if(this.Destination != null)
			{
				txt.Append("; destination=");
				txt.Append(this.Destination.ToString());
			}
			else
			{
				txt.Append("; destination='none'");
			}
			
			if(this.Subject != null)
			{
				txt.Append("; subject=");
				txt.Append(this.Subject.ToString());
			}
			else
			{
				txt.Append("; subject='none'");
			}
			
			if(this.Body != null)
			{
				txt.Append("; body=");
				txt.Append(this.Body.ToString());
			}
			else
			{
				txt.Append("; body='none'");
			}
			
			if(this.Attachements != null)
			{
				txt.Append("; attachements=");
				txt.Append(this.Attachements.ToString());
			}
			else
			{
				txt.Append("; attachements='none'");
			}
            
            return txt.ToString();
        }
    }
    
    public static class EmailContentMarshaller
    {
        public static int SizeOf(EmailContent value)
        {
            var size = 0;
            size += DestinationsListMarshaller.SizeOf(value.Destination);
            size += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(value.Subject);
            size += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(value.Body);
            // Counts one byte for the presence flag that Encode writes with
            // BinaryWriter.Write(bool), and adds the list size only when the list exists.
            size += 1 + ((value.Attachements == null) ? 0 : AttachementsListMarshaller.SizeOf(value.Attachements));
            return size;
        }
		
        /// <summary>
        /// Destination has no presence flag on the wire, so it goes through Dus.Assert's null test
        /// before being encoded.
        /// </summary>
        public static void Encode(BinaryWriter toSend, EmailContent item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            {
                var notNullValue = item.Destination;
                Ixvera.Proglibs.Dus.Dus.Assert(notNullValue != null, "Marshalling error: Non-optional element 'item.Destination' in struct 'EmailContent' is null!", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\fileexporteri.ifcodegen\\generated\\cs2\\fileexporteri\\csharp2\\src\\EmailContentMarshaller.cs", 35, "Encode");
                DestinationsListMarshaller.Encode(toSend, notNullValue, ch, brokers);
            }
            Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend, item.Subject, ch);
            Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(toSend, item.Body, ch);
			
            {
                var optionalValue = item.Attachements;
                toSend.Write((optionalValue != null));
                if(optionalValue != null)
    			{
                    AttachementsListMarshaller.Encode(toSend, optionalValue, ch, brokers);
                }
            }
        }
		
        /// <summary>
        /// Reading a field out of Encode's order would misalign every field after it.
        /// </summary>
        public static EmailContent Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            EmailContent newItem = new EmailContent();
            newItem.Destination = DestinationsListMarshaller.Decode(data, ch, brokers);
            newItem.Subject = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data, ch);
            newItem.Body = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data, ch);
            
            // On a false flag, Attachements stays null, so HasAttachements is false on the decoded
            // object.
            if(data.ReadBoolean() == true)
            {
                newItem.Attachements = AttachementsListMarshaller.Decode(data, ch, brokers);
            }
            return newItem;
        }
    }
}
