/*
 * Serializes a list of strings as a 32-bit element count followed by each string in order, and
 * reads it back in the same order. SizeOf predicts the encoded byte count by adding 4 for the
 * count to the per-string sizes reported by StringMarshaller.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class AttachementsListMarshaller
	{
		public static int SizeOf(List<string> value)
		{
			int size = 0;

			// Four bytes for the Int32 count that Encode writes first, so an empty list sizes to
			// 4.
			size += 4;
			foreach (string item in value)
			{
				size += StringMarshaller.SizeOf(item);
			}
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, List<string> attachementsList, ConnectionHandler ch, 
									IInterfaceBrokers brokers)
		{
			// The count and the items written are both taken from this copy, so they match each
			// other.
			List<string> list = new List<string>(attachementsList);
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
				throw new InvalidDataException("Invalid element count " + count + " for list 'AttachementsList'");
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
