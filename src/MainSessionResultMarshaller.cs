/*
 * Encodes a MainSessionResult as a four-byte Int32 and restores it by casting, so its encoded size
 * is the constant 4 regardless of the value.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class MainSessionResultMarshaller
	{
		public static int SizeOf(MainSessionResult value)
		{
			int size = 0;

			size += 4;
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, MainSessionResult value, ConnectionHandler ch)
		{
			toSend.Write((Int32)value);
		}

		public static MainSessionResult Decode(BinaryReader data, ConnectionHandler ch)
		{
			return (MainSessionResult)data.ReadInt32();
		}
	}
}
