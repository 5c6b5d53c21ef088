/*
 * Marshals a MountType as a four-byte Int32, the form MountAttributesMarshaller uses for its mount
 * type field; decoding casts the Int32 back.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class MountTypeMarshaller
	{
		public static int SizeOf(MountType value)
		{
			int size = 0;

			size += 4;
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, MountType value, ConnectionHandler ch)
		{
			toSend.Write((Int32)value);
		}

		public static MountType Decode(BinaryReader data, ConnectionHandler ch)
		{
			return (MountType)data.ReadInt32();
		}
	}
}
