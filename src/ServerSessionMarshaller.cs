/*
 * Converts an IServerSession reference to and from one int32 id on the wire. On the client side
 * the id is the proxy's stub id. On the server side it is the id of a stub registered for the real
 * object, and Decode reverses whichever mapping applies.
 */
using System; //BCL
using System.Linq; //BCL

namespace Ixvera.IFace.Fileexporteri
{

	public static class ServerSessionMarshaller
	{
		public static int SizeOf(IServerSession value)
		{
			// The size is fixed at four bytes because Encode writes one int32, whatever the value.
			return 4;
		}

		public static void Encode(System.IO.BinaryWriter toSend, IServerSession serverSession, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			if (!ch.IsServer)
			{
				var proxy = serverSession as Ixvera.Proglibs.Ipc2.IProxy;
				toSend.Write(proxy.StubId);
			}
			else
			{
				var stub = ch.GetOrCreateStub(serverSession, typeof(IServerSession), (key, id, handler) => brokers.Fileexporteri.MakeServerSessionStub(key, id, handler, brokers, serverSession));
				toSend.Write(stub.Id);
			}
		}

		public static IServerSession Decode(System.IO.BinaryReader data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			IServerSession instance = null;

			var stubId = data.ReadInt32();
			if (!ch.IsServer)
			{
				instance = ch.GetOrCreateProxy(stubId, (id, handler) => brokers.Fileexporteri.MakeServerSessionProxy(id, handler, brokers)) as IServerSession;
			}
			else
			{
				var stub = ch.GetStub(stubId);
				instance = brokers.Fileexporteri.GetServerSessionInstance(stub);
			}

			return instance;
		}

	}
}
