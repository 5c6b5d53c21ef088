/*
 * Converts an IFtpReplyHandler to and from a 4-byte object id on the wire. The server side sends
 * the stub id of the proxy it holds. The client side registers the local handler as a stub and
 * sends the new stub's id. Decode reverses this by role: the server gets or creates a proxy for
 * the id, and the client looks up its stub and asks the brokers for the wrapped instance.
 */
using System;
using System.IO;
using Ixvera.IFace.Fileexporteri;

namespace Ixvera.IFace.Fileexporteri
{
    public static class FtpReplyHandlerMarshaller
    {
        public static int SizeOf(IFtpReplyHandler value)
        {
            return 4; // Object id
        }

        public static void Encode(
            BinaryWriter toSend, 
            IFtpReplyHandler ftpReplyHandler,
            Ixvera.Proglibs.Ipc2.ConnectionHandler ch,
            IInterfaceBrokers brokers)
        {
            if (ch.IsServer)
            {
                // On the server side only proxies are expected here; any other object makes proxy
                // null and the next line throw.
                var proxy = ftpReplyHandler as Ixvera.Proglibs.Ipc2.IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                // The factory lambda captures ftpReplyHandler so the stub built through the
                // brokers wraps this exact local object.
                var stub = ch.GetOrCreateStub(ftpReplyHandler,
                                              typeof(Ixvera.IFace.Fileexporteri.IFtpReplyHandler),
                                              (key, id, handler) => brokers.Fileexporteri.MakeFtpReplyHandlerStub(key, id, handler, brokers, ftpReplyHandler));
                toSend.Write(stub.Id);
            }
        }

        public static IFtpReplyHandler Decode(BinaryReader data, 
            Ixvera.Proglibs.Ipc2.ConnectionHandler ch,
            IInterfaceBrokers brokers)
        {
            IFtpReplyHandler ftpReplyHandler = null;

            // The 4-byte id matches the single int written by Encode and the size reported by
            // SizeOf.
            var stubOrProxyId = data.ReadInt32();
            if (ch.IsServer)
            {
                ftpReplyHandler = ch.GetOrCreateProxy(stubOrProxyId, (stubId, handler) => brokers.Fileexporteri.MakeFtpReplyHandlerProxy(stubId, handler, brokers)) as Ixvera.IFace.Fileexporteri.IFtpReplyHandler;
            }
            else
            {
                var stub = ch.GetStub(stubOrProxyId);
                ftpReplyHandler = brokers.Fileexporteri.GetFtpReplyHandlerInstance(stub);
            }

            return ftpReplyHandler;
        }
    }
}
