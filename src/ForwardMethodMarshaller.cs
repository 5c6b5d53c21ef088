/*
 * Encodes a ForwardMethod as a four-byte Int32 and decodes by casting the Int32 back, so a
 * received 1 returns as Ipp.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class ForwardMethodMarshaller
	{
		public static int SizeOf(ForwardMethod value)
		{
			int size = 0;

			size += 4;
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, ForwardMethod value, ConnectionHandler ch)
		{
			toSend.Write((Int32)value);
		}

		public static ForwardMethod Decode(BinaryReader data, ConnectionHandler ch)
		{
			return (ForwardMethod)data.ReadInt32();
		}
	}
}
