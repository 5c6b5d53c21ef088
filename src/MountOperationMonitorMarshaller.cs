/*
 * Encodes IMountOperationMonitor references as one int id, with the server side holding proxies
 * and the client side holding the real objects. On the server, Encode writes the proxy's StubId,
 * and Decode wraps a received id in a proxy through GetOrCreateProxy. On the client, Encode
 * registers the object as a stub, reusing an existing one through GetOrCreateStub. Decode there
 * looks up the stub and returns the broker's instance for it.
 */
using System.IO;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
    public static class MountOperationMonitorMarshaller
    {
        public static int SizeOf(IMountOperationMonitor value)
        {
            // Only the 4-byte int written by BinaryWriter.Write(int) is sent, whatever the value.
            return 4;
        }

        public static void Encode(BinaryWriter toSend, IMountOperationMonitor mountOperationMonitor,
                                  ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (ch.IsServer)
            {
                IProxy proxy = mountOperationMonitor as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                var stub = ch.GetOrCreateStub(mountOperationMonitor, typeof (IMountOperationMonitor),
                                              (object key, int id, ConnectionHandler handler) =>
                                              brokers.Fileexporteri.MakeMountOperationMonitorStub(key, id, handler, brokers, mountOperationMonitor));
                toSend.Write(stub.Id);
            }
        }

        public static IMountOperationMonitor Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IMountOperationMonitor instance = default(IMountOperationMonitor);
            int remoteStubId = data.ReadInt32();

            if (ch.IsServer)
            {
                instance = ch.GetOrCreateProxy(remoteStubId,
                                               (int stubId, ConnectionHandler handler) =>
                                               brokers.Fileexporteri.MakeMountOperationMonitorProxy(stubId, handler, brokers)) as IMountOperationMonitor;
            }  
            else
            {            
                IStub stub = ch.GetStub(remoteStubId);
                instance = brokers.Fileexporteri.GetMountOperationMonitorInstance(stub);
            }
            
            return instance;
        }
    }
}
