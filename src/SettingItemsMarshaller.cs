/*
 * Writes a list of SettingItem records as an Int32 count followed by each item, encoded through
 * SettingItemMarshaller with the brokers passed along. Reads the same layout back. SizeOf must
 * match Encode: 4 bytes for the count plus each item's size.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class SettingItemsMarshaller
	{
		public static int SizeOf(List<SettingItem> value)
		{
			int size = 0;

			size += 4;
			foreach (SettingItem item in value)
			{
				size += SettingItemMarshaller.SizeOf(item);
			}
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, List<SettingItem> settingItems, ConnectionHandler ch, 
									IInterfaceBrokers brokers)
		{
			List<SettingItem> list = new List<SettingItem>(settingItems);
			Int32 count = list.Count;
			toSend.Write(count);

			foreach (SettingItem item in list)
			{
				SettingItemMarshaller.Encode(toSend, item, ch, brokers);
			}
		}

		public static List<SettingItem> Decode(BinaryReader data, ConnectionHandler ch, 
									IInterfaceBrokers brokers)
		{
			Int32 count = data.ReadInt32();
			// A negative count is refused before any item is read, and zero gives an empty list.
			if (count < 0)
			{
				throw new InvalidDataException("Invalid element count " + count + " for list 'SettingItems'");
			}
			var list = new List<SettingItem>();

			for (int i = 0; i < count; i++)
			{
				list.Add(SettingItemMarshaller.Decode(data, ch, brokers));
			}
			return list;
		}
	}
}
