/*
 * Writes a MountOperationResult as a four-byte Int32 and reads it back by casting. The encoded
 * size never depends on the value, so SizeOf returns 4.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class MountOperationResultMarshaller
	{
		public static int SizeOf(MountOperationResult value)
		{
			int size = 0;

			size += 4;
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, MountOperationResult value, ConnectionHandler ch)
		{
			toSend.Write((Int32)value);
		}

		public static MountOperationResult Decode(BinaryReader data, ConnectionHandler ch)
		{
			return (MountOperationResult)data.ReadInt32();
		}
	}
}
