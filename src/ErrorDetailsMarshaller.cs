/*
 * Writes an ErrorDetails value as its Int32 number and reads it back by casting, giving a fixed
 * size of four bytes whatever the value.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class ErrorDetailsMarshaller
	{
		public static int SizeOf(ErrorDetails value)
		{
			int size = 0;

			size += 4;
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, ErrorDetails value, ConnectionHandler ch)
		{
			toSend.Write((Int32)value);
		}

		public static ErrorDetails Decode(BinaryReader data, ConnectionHandler ch)
		{
			return (ErrorDetails)data.ReadInt32();
		}
	}
}
