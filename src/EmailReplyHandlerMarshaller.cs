/*
 * Converts an IEmailReplyHandler to and from a 4-byte object id, so the handler object itself
 * never crosses the connection. On the server the value is treated as a proxy and its stub id is
 * written. On the client the local object is registered as a stub and that stub's id is written.
 * Decode mirrors this, so both sides must read ch.IsServer the same way for the id to mean the
 * same thing.
 */
using System;
using System.IO;
using Ixvera.IFace.Fileexporteri;

namespace Ixvera.IFace.Fileexporteri
{
    public static class EmailReplyHandlerMarshaller
    {
        public static int SizeOf(IEmailReplyHandler value)
        {
            return 4; // Object id
        }

        public static void Encode(
            BinaryWriter toSend, 
            IEmailReplyHandler emailReplyHandler,
            Ixvera.Proglibs.Ipc2.ConnectionHandler ch,
            IInterfaceBrokers brokers)
        {
            if (ch.IsServer)
            {
                // On the server the handler is expected to be a proxy; a plain local object would
                // make this cast yield null and the StubId read throw.
                var proxy = emailReplyHandler as Ixvera.Proglibs.Ipc2.IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                // The lambda builds the stub through the brokers when GetOrCreateStub calls it
                // with key, id and handler, capturing the local handler as the stub's instance.
                var stub = ch.GetOrCreateStub(emailReplyHandler,
                                              typeof(Ixvera.IFace.Fileexporteri.IEmailReplyHandler),
                                              (key, id, handler) => brokers.Fileexporteri.MakeEmailReplyHandlerStub(key, id, handler, brokers, emailReplyHandler));
                toSend.Write(stub.Id);
            }
        }

        public static IEmailReplyHandler Decode(BinaryReader data, 
            Ixvera.Proglibs.Ipc2.ConnectionHandler ch,
            IInterfaceBrokers brokers)
        {
            IEmailReplyHandler emailReplyHandler = null;

            // Reads the same 4-byte id that Encode wrote with BinaryWriter.Write(int), which is
            // why SizeOf returns 4.
            var stubOrProxyId = data.ReadInt32();
            if (ch.IsServer)
            {
                emailReplyHandler = ch.GetOrCreateProxy(stubOrProxyId, (stubId, handler) => brokers.Fileexporteri.MakeEmailReplyHandlerProxy(stubId, handler, brokers)) as Ixvera.IFace.Fileexporteri.IEmailReplyHandler;
            }
            else
            {
                var stub = ch.GetStub(stubOrProxyId);
                emailReplyHandler = brokers.Fileexporteri.GetEmailReplyHandlerInstance(stub);
            }

            return emailReplyHandler;
        }
    }
}
