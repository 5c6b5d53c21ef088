/*
 * Serializes a list of string lists: an Int32 outer count, then each inner list in
 * SettingValuesMarshaller's own count-and-strings layout. For example, [["a"],[]] becomes outer
 * count 2, then inner count 1 with one string, then inner count 0.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class SettingValuesListMarshaller
	{
		public static int SizeOf(List<List<string>> value)
		{
			int size = 0;

			size += 4;
			foreach (List<string> item in value)
			{
				// Each inner list contributes its own 4-byte count plus its strings, so an empty
				// inner list adds exactly 4.
				size += SettingValuesMarshaller.SizeOf(item);
			}
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, List<List<string>> settingValuesList, ConnectionHandler ch, 
									IInterfaceBrokers brokers)
		{
			List<List<string>> list = new List<List<string>>(settingValuesList);
			Int32 count = list.Count;
			toSend.Write(count);

			foreach (List<string> item in list)
			{
				SettingValuesMarshaller.Encode(toSend, item, ch, brokers);
			}
		}

		public static List<List<string>> Decode(BinaryReader data, ConnectionHandler ch, 
									IInterfaceBrokers brokers)
		{
			Int32 count = data.ReadInt32();
			if (count < 0)
			{
				throw new InvalidDataException("Invalid element count " + count + " for list 'SettingValuesList'");
			}
			var list = new List<List<string>>();

			for (int i = 0; i < count; i++)
			{
				list.Add(SettingValuesMarshaller.Decode(data, ch, brokers));
			}
			return list;
		}
	}
}
