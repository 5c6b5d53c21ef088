/*
 * Serializes a list of FtpFile records as an Int32 count followed by each record encoded by
 * FtpFileMarshaller, and decodes the same layout back into a new list. Unlike the string lists,
 * these methods pass the brokers argument down to each element's marshaller.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class FtpfilesListMarshaller
	{
		public static int SizeOf(List<FtpFile> value)
		{
			int size = 0;

			size += 4;
			foreach (FtpFile item in value)
			{
				size += FtpFileMarshaller.SizeOf(item);
			}
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, List<FtpFile> ftpfilesList, ConnectionHandler ch, 
									IInterfaceBrokers brokers)
		{
			List<FtpFile> list = new List<FtpFile>(ftpfilesList);
			Int32 count = list.Count;
			toSend.Write(count);

			foreach (FtpFile item in list)
			{
				FtpFileMarshaller.Encode(toSend, item, ch, brokers);
			}
		}

		public static List<FtpFile> Decode(BinaryReader data, ConnectionHandler ch, 
									IInterfaceBrokers brokers)
		{
			Int32 count = data.ReadInt32();
			// Negative counts are rejected, and a count of zero yields an empty list without
			// reading further.
			if (count < 0)
			{
				throw new InvalidDataException("Invalid element count " + count + " for list 'FtpfilesList'");
			}
			var list = new List<FtpFile>();

			for (int i = 0; i < count; i++)
			{
				list.Add(FtpFileMarshaller.Decode(data, ch, brokers));
			}
			return list;
		}
	}
}
