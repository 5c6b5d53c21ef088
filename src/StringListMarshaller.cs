/*
 * Encodes a generic list of strings as an Int32 element count followed by each string in order via
 * StringMarshaller. Decode reverses this, and SizeOf adds 4 to the sizes of the strings.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class StringListMarshaller
	{
		public static int SizeOf(List<string> value)
		{
			int size = 0;

			// For an empty list only the count is written, so the size is 4.
			size += 4;
			foreach (string item in value)
			{
				size += StringMarshaller.SizeOf(item);
			}
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, List<string> stringList, ConnectionHandler ch, 
									IInterfaceBrokers brokers)
		{
			// The copy supplies both the count and the items written.
			List<string> list = new List<string>(stringList);
			Int32 count = list.Count;
			toSend.Write(count);

			foreach (string item in list)
			{
				StringMarshaller.Encode(toSend, item, ch);
			}
		}

		public static List<string> Decode(BinaryReader data, ConnectionHandler ch, 
									IInterfaceBrokers brokers)
		{
			Int32 count = data.ReadInt32();
			if (count < 0)
			{
				throw new InvalidDataException("Invalid element count " + count + " for list 'StringList'");
			}
			var list = new List<string>();

			for (int i = 0; i < count; i++)
			{
				list.Add(StringMarshaller.Decode(data, ch));
			}
			return list;
		}
	}
}
