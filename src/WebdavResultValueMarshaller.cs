/*
 * Sends a WebdavResultValue as its Int32 number and rebuilds it by casting on read, so the encoded
 * form is always four bytes.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class WebdavResultValueMarshaller
	{
		public static int SizeOf(WebdavResultValue value)
		{
			int size = 0;

			size += 4;
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, WebdavResultValue value, ConnectionHandler ch)
		{
			toSend.Write((Int32)value);
		}

		public static WebdavResultValue Decode(BinaryReader data, ConnectionHandler ch)
		{
			return (WebdavResultValue)data.ReadInt32();
		}
	}
}
