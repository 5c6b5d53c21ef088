/*
 * Converts MountAttributes to and from the wire. Share name, mount type and path are written
 * unconditionally. Each of the five optional strings is then preceded by a bool flag and written
 * only when non-null. SizeOf, Encode and Decode walk the fields in the same order, and the reader
 * depends on that order because nothing in the stream names the fields. When the reader sees a
 * false flag, it leaves that property null, which matches the Has properties on the decoded
 * object.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class MountAttributesMarshaller
	{
		public static int SizeOf(MountAttributes value)
		{
			int size = 0;

			size += StringMarshaller.SizeOf(value.ShareName);
			size += MountTypeMarshaller.SizeOf(value.MountType);
			size += StringMarshaller.SizeOf(value.Path);
			// BinaryWriter writes the bool presence flag as one byte. The string's size is added
			// only when the string is present, so a missing DomainName adds just 1.
			size += 1 + (value.DomainName == null ? 0 : StringMarshaller.SizeOf(value.DomainName));
			size += 1 + (value.UserName == null ? 0 : StringMarshaller.SizeOf(value.UserName));
			size += 1 + (value.Password == null ? 0 : StringMarshaller.SizeOf(value.Password));
			size += 1 + (value.Driveletter == null ? 0 : StringMarshaller.SizeOf(value.Driveletter));
			size += 1 + (value.ShareDescription == null ? 0 : StringMarshaller.SizeOf(value.ShareDescription));
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, MountAttributes item, ConnectionHandler ch, 
									IInterfaceBrokers brokers)
		{
			StringMarshaller.Encode(toSend, item.ShareName, ch);
			MountTypeMarshaller.Encode(toSend, item.MountType, ch);
			StringMarshaller.Encode(toSend, item.Path, ch);
			{
				// The flag goes out before the value so that Decode can tell whether a string
				// follows.
				string optional = item.DomainName;
				if (optional != null)
				{
					toSend.Write(true);
					StringMarshaller.Encode(toSend, optional, ch);
				}
				else
				{
					toSend.Write(false);
				}
			}
			{
				string optional = item.UserName;
				if (optional != null)
				{
					toSend.Write(true);
					StringMarshaller.Encode(toSend, optional, ch);
				}
				else
				{
					toSend.Write(false);
				}
			}
			{
				string optional = item.Password;
				if (optional != null)
				{
					toSend.Write(true);
					StringMarshaller.Encode(toSend, optional, ch);
				}
				else
				{
					toSend.Write(false);
				}
			}
			{
				string optional = item.Driveletter;
				if (optional != null)
				{
					toSend.Write(true);
					StringMarshaller.Encode(toSend, optional, ch);
				}
				else
				{
					toSend.Write(false);
				}
			}
			{
				string optional = item.ShareDescription;
				if (optional != null)
				{
					toSend.Write(true);
					StringMarshaller.Encode(toSend, optional, ch);
				}
				else
				{
					toSend.Write(false);
				}
			}
		}

		public static MountAttributes Decode(BinaryReader data, ConnectionHandler ch, 
									IInterfaceBrokers brokers)
		{
			// A fresh instance keeps absent optional fields null. ShareName and Path always
			// receive decoded values.
			var msg = new MountAttributes();
			msg.ShareName = StringMarshaller.Decode(data, ch);
			msg.MountType = MountTypeMarshaller.Decode(data, ch);
			msg.Path = StringMarshaller.Decode(data, ch);
			{
				bool exists = data.ReadBoolean();
				if (exists)
				{
					msg.DomainName = StringMarshaller.Decode(data, ch);
				}
			}
			{
				bool exists = data.ReadBoolean();
				if (exists)
				{
					msg.UserName = StringMarshaller.Decode(data, ch);
				}
			}
			{
				bool exists = data.ReadBoolean();
				if (exists)
				{
					msg.Password = StringMarshaller.Decode(data, ch);
				}
			}
			{
				bool exists = data.ReadBoolean();
				if (exists)
				{
					msg.Driveletter = StringMarshaller.Decode(data, ch);
				}
			}
			{
				bool exists = data.ReadBoolean();
				if (exists)
				{
					msg.ShareDescription = StringMarshaller.Decode(data, ch);
				}
			}
			return msg;
		}
	}
}
