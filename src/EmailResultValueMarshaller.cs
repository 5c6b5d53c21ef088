/*
 * Carries an EmailResultValue over the stream as a fixed four-byte Int32, so SizeOf is constant.
 * Decode casts whatever Int32 arrives, so a number such as 9 yields a value that matches no named
 * member.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
	public static class EmailResultValueMarshaller
	{
		public static int SizeOf(EmailResultValue value)
		{
			int size = 0;

			size += 4;
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, EmailResultValue value, ConnectionHandler ch)
		{
			toSend.Write((Int32)value);
		}

		public static EmailResultValue Decode(BinaryReader data, ConnectionHandler ch)
		{
			return (EmailResultValue)data.ReadInt32();
		}
	}
}
