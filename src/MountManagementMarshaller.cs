/*
 * Turns an IMountManagement reference into one int stub id on the wire and back. On a client
 * connection the outgoing value must be a proxy, and its StubId is written. On a server connection
 * the object is registered through GetOrCreateStub and that stub's id is sent. Decode reverses
 * this per side: a client wraps the id in a proxy, and a server resolves its own stub and asks the
 * broker for the object behind it.
 */
using System.IO;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
    public static class MountManagementMarshaller
    {
        public static int SizeOf(IMountManagement value)
        {
            // Encode writes only one int with BinaryWriter.Write, which takes 4 bytes, so the size
            // never depends on the value.
            return 4;
        }

        public static void Encode(BinaryWriter toSend, IMountManagement mountManagement,
                                  ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (!ch.IsServer)
            {
                IProxy proxy = mountManagement as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                var stub = ch.GetOrCreateStub(mountManagement, typeof (IMountManagement),
                                              (object key, int id, ConnectionHandler handler) =>
                                              brokers.Fileexporteri.MakeMountManagementStub(key, id, handler, brokers, mountManagement));
                toSend.Write(stub.Id);
            }
        }

        public static IMountManagement Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IMountManagement instance = default(IMountManagement);
            int remoteStubId = data.ReadInt32();

            if (!ch.IsServer)
            {
                instance = ch.GetOrCreateProxy(remoteStubId,
                                               (int stubId, ConnectionHandler handler) =>
                                               brokers.Fileexporteri.MakeMountManagementProxy(stubId, handler, brokers)) as IMountManagement;
            }  
            else
            {            
                IStub stub = ch.GetStub(remoteStubId);
                instance = brokers.Fileexporteri.GetMountManagementInstance(stub);
            }
            
            return instance;
        }
    }
}
