/*
 * Represents a SourceAccessMethod on the wire as a four-byte Int32. Encode writes the number,
 * Decode casts it back, and SizeOf is therefore always 4.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class SourceAccessMethodMarshaller
	{
		public static int SizeOf(SourceAccessMethod value)
		{
			int size = 0;

			size += 4;
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, SourceAccessMethod value, ConnectionHandler ch)
		{
			toSend.Write((Int32)value);
		}

		public static SourceAccessMethod Decode(BinaryReader data, ConnectionHandler ch)
		{
			return (SourceAccessMethod)data.ReadInt32();
		}
	}
}
