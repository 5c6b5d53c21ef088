/*
 * Converts an ISessionResult to and from a 4-byte object id. The server writes the id of the proxy
 * it was given. The client registers its local result handler as a stub and writes that id. Decode
 * reads the id back, turning it into a proxy on the server or into the stub's wrapped instance on
 * the client.
 */
using System;
using System.IO;
using Ixvera.IFace.Fileexporteri;

namespace Ixvera.IFace.Fileexporteri
{
    public static class SessionResultMarshaller
    {
        public static int SizeOf(ISessionResult value)
        {
            return 4; // Object id
        }

        public static void Encode(
            BinaryWriter toSend, 
            ISessionResult sessionResult,
            Ixvera.Proglibs.Ipc2.ConnectionHandler ch,
            IInterfaceBrokers brokers)
        {
            if (ch.IsServer)
            {
                // The server expects a proxy here; a non-proxy value leaves proxy null and the
                // StubId access throws.
                var proxy = sessionResult as Ixvera.Proglibs.Ipc2.IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                // The lambda captures sessionResult so the stub built through the brokers wraps
                // this local object.
                var stub = ch.GetOrCreateStub(sessionResult,
                                              typeof(Ixvera.IFace.Fileexporteri.ISessionResult),
                                              (key, id, handler) => brokers.Fileexporteri.MakeSessionResultStub(key, id, handler, brokers, sessionResult));
                toSend.Write(stub.Id);
            }
        }

        public static ISessionResult Decode(BinaryReader data, 
            Ixvera.Proglibs.Ipc2.ConnectionHandler ch,
            IInterfaceBrokers brokers)
        {
            ISessionResult sessionResult = null;

            // Matches the single int written by Encode, hence the fixed size of 4.
            var stubOrProxyId = data.ReadInt32();
            if (ch.IsServer)
            {
                sessionResult = ch.GetOrCreateProxy(stubOrProxyId, (stubId, handler) => brokers.Fileexporteri.MakeSessionResultProxy(stubId, handler, brokers)) as Ixvera.IFace.Fileexporteri.ISessionResult;
            }
            else
            {
                var stub = ch.GetStub(stubOrProxyId);
                sessionResult = brokers.Fileexporteri.GetSessionResultInstance(stub);
            }

            return sessionResult;
        }
    }
}
