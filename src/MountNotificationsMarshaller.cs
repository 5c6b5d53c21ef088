/*
 * Sends IMountNotifications references as one int id, with the sides swapped compared with
 * IMountManagement: here the server holds proxies and the client holds the real objects. On the
 * server, Encode writes the proxy's StubId; on the client it registers the object as a stub and
 * writes that id. Decode on the server wraps the id in a proxy, and on the client looks up its own
 * stub and returns the broker's instance for it.
 */
using System.IO;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
    public static class MountNotificationsMarshaller
    {
        public static int SizeOf(IMountNotifications value)
        {
            return 4;
        }

        public static void Encode(BinaryWriter toSend, IMountNotifications mountNotifications,
                                  ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (ch.IsServer)
            {
                // The value must implement IProxy here; for any other object the as-cast yields
                // null and reading StubId throws NullReferenceException.
                IProxy proxy = mountNotifications as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                var stub = ch.GetOrCreateStub(mountNotifications, typeof (IMountNotifications),
                                              (object key, int id, ConnectionHandler handler) =>
                                              brokers.Fileexporteri.MakeMountNotificationsStub(key, id, handler, brokers, mountNotifications));
                toSend.Write(stub.Id);
            }
        }

        public static IMountNotifications Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IMountNotifications instance = default(IMountNotifications);
            int remoteStubId = data.ReadInt32();

            if (ch.IsServer)
            {
                instance = ch.GetOrCreateProxy(remoteStubId,
                                               (int stubId, ConnectionHandler handler) =>
                                               brokers.Fileexporteri.MakeMountNotificationsProxy(stubId, handler, brokers)) as IMountNotifications;
            }  
            else
            {            
                IStub stub = ch.GetStub(remoteStubId);
                instance = brokers.Fileexporteri.GetMountNotificationsInstance(stub);
            }
            
            return instance;
        }
    }
}
