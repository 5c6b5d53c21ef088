/*
 * Encodes a list of setting keys as an Int32 count followed by each key through StringMarshaller.
 * Decodes by reading the count and then that many strings in order, so each key keeps its
 * position.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class SettingKeysMarshaller
	{
		public static int SizeOf(List<string> value)
		{
			int size = 0;

			size += 4;
			foreach (string item in value)
			{
				size += StringMarshaller.SizeOf(item);
			}
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, List<string> settingKeys, ConnectionHandler ch, 
									IInterfaceBrokers brokers)
		{
			// Both the count and the items come from this copy, so the written count always
			// matches the number of keys written after it.
			List<string> list = new List<string>(settingKeys);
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
				throw new InvalidDataException("Invalid element count " + count + " for list 'SettingKeys'");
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
