/*
 * Moves an FtpResultValue through the stream as a plain Int32. Encode writes the number, Decode
 * casts it back, and SizeOf reports the constant 4.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class FtpResultValueMarshaller
	{
		public static int SizeOf(FtpResultValue value)
		{
			int size = 0;

			size += 4;
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, FtpResultValue value, ConnectionHandler ch)
		{
			toSend.Write((Int32)value);
		}

		public static FtpResultValue Decode(BinaryReader data, ConnectionHandler ch)
		{
			return (FtpResultValue)data.ReadInt32();
		}
	}
}
