/*
 * Serializes a list of WebdavFile entries as an Int32 count followed by each entry from
 * WebdavFileMarshaller, and reads back a new list of the same length and order.
 * WebdavContentMarshaller uses it for the files of a WebdavContent, so its layout must stay in
 * step with SizeOf.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class WebdavFilesListMarshaller
	{
		public static int SizeOf(List<WebdavFile> value)
		{
			int size = 0;

			size += 4;
			foreach (WebdavFile item in value)
			{
				size += WebdavFileMarshaller.SizeOf(item);
			}
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, List<WebdavFile> webdavFilesList, ConnectionHandler ch, 
									IInterfaceBrokers brokers)
		{
			// Both the count and the entries are read from this copy, so they agree.
			List<WebdavFile> list = new List<WebdavFile>(webdavFilesList);
			Int32 count = list.Count;
			toSend.Write(count);

			foreach (WebdavFile item in list)
			{
				WebdavFileMarshaller.Encode(toSend, item, ch, brokers);
			}
		}

		public static List<WebdavFile> Decode(BinaryReader data, ConnectionHandler ch, 
									IInterfaceBrokers brokers)
		{
			Int32 count = data.ReadInt32();
			if (count < 0)
			{
				throw new InvalidDataException("Invalid element count " + count + " for list 'WebdavFilesList'");
			}
			var list = new List<WebdavFile>();

			for (int i = 0; i < count; i++)
			{
				list.Add(WebdavFileMarshaller.Decode(data, ch, brokers));
			}
			return list;
		}
	}
}
