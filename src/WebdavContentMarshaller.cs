/*
 * Encodes WebdavContent as its name followed by its file list in WebdavFilesListMarshaller's
 * count-prefixed layout, and decodes in that same order into a new instance.
 */
using System.IO;
using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Fileexporteri
{
	public static class WebdavContentMarshaller
	{
		public static int SizeOf(WebdavContent value)
		{
			int size = 0;

			size += StringMarshaller.SizeOf(value.Name);
			size += WebdavFilesListMarshaller.SizeOf(value.WebdavFiles);
			{
				return size;
			}
		}

		public static void Encode(BinaryWriter toSend, WebdavContent item, ConnectionHandler ch, 
									IInterfaceBrokers brokers)
		{
			StringMarshaller.Encode(toSend, item.Name, ch);

			List<WebdavFile> list = item.WebdavFiles;
			// WebdavFiles is required and, unlike an optional field, has no presence flag, so a
			// null list is checked with Dus.Assert before encoding.
			Dus.Assert(list != null, "Marshalling error: Non-optional element 'item.WebdavFiles' in struct 'WebdavContent' is null!");
			WebdavFilesListMarshaller.Encode(toSend, list, ch, brokers);
		}

		public static WebdavContent Decode(BinaryReader data, ConnectionHandler ch, 
									IInterfaceBrokers brokers)
		{
			var msg = new WebdavContent
			{
				Name = StringMarshaller.Decode(data, ch),
				WebdavFiles = WebdavFilesListMarshaller.Decode(data, ch, brokers)
			};
			return msg;
		}
	}
}
