/*
 * Lets an ISourceAccessSession cross the connection as a 4-byte stub id, with the real session on
 * the server and a SourceAccessSessionProxy on the client. On the client Encode writes the proxy's
 * StubId; on the server it registers a stub for the real session and writes that stub's id. Decode
 * maps an id to a proxy on the client, or back to the stub's session on the server. The proxy's
 * AddFile and AbortSession each send a 9-byte header of stub id, module byte and function id, plus
 * any arguments, and block for the reply.
 */
using System;
using System.IO;

using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Fileexporteri
{
    public static class SourceAccessSessionMarshaller
    {

        /// <summary>
        /// The value is not read; the encoded form is one int.
        /// </summary>
        public static int SizeOf(ISourceAccessSession value)
        {
            return sizeof(int);
        }

        public static void Encode(
                BinaryWriter toSend,
                ISourceAccessSession sourceAccessSession,
                ConnectionHandler ch,
                IInterfaceBrokers brokers)
        {
            // Client side: only proxies can be sent back, since the id they carry refers to a
            // server stub.
            if (!ch.IsServer)
            {
                IProxy proxy = sourceAccessSession as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                // Server side: the session is registered under a stub made by the broker factory,
                // and that stub's id is written.
                IStub stubId = ch.GetOrCreateStub(
                    sourceAccessSession, typeof(ISourceAccessSession),
                    (key, id, handler) => brokers.Fileexporteri.MakeSourceAccessSessionStub(key, id, handler, brokers,
                                                                                       sourceAccessSession));
                toSend.Write(stubId.Id);
            }
        }

        public static ISourceAccessSession Decode(BinaryReader data, ConnectionHandler ch,
                                             IInterfaceBrokers brokers)
        {
            ISourceAccessSession result = null;

            int stubId = data.ReadInt32();
            if (!ch.IsServer)
            {
                // Client side: the server's stub id is turned into a local proxy.
                result = ch.GetOrCreateProxy(
                    stubId,
                    (id, handler) => brokers.Fileexporteri.MakeSourceAccessSessionProxy(id, handler, brokers))
                    as ISourceAccessSession;
            }
            else
            {
                // Server side: the id refers to a local stub, and its real session is returned.
                IStub stub = ch.GetStub(stubId);
                result = brokers.Fileexporteri.GetSourceAccessSessionInstance(stub);
            }

            return result;
        }
    }

    internal class SourceAccessSessionProxy : ISourceAccessSession, IProxy
    {
        public int StubId { get; private set; }
        private bool mDisposed;

        ConnectionHandler mConnectionHandler;
        readonly IInterfaceBrokers mBrokers;
        byte mModuleId;

        /// <summary>
        /// Starts at 1; ReleaseReferences sends the full count in one REMOVE_REF.
        /// </summary>
        private int mReferenceCount = 1;

        internal SourceAccessSessionProxy(
                int stubId,
                ConnectionHandler connectionHandler,
                IInterfaceBrokers brokers)
        {
            this.StubId = stubId;
            this.mConnectionHandler = connectionHandler;
            this.mBrokers = brokers;

            mModuleId = mConnectionHandler.GetModuleId("fileexporteri");
        }

        /// <summary>
        /// If ReleaseReferences was not called, the finalizer releases the remote references and
        /// ignores any exception.
        /// </summary>
        ~SourceAccessSessionProxy()
        {
            try
            {
                if (!mDisposed)
                    ReleaseReferences();
            }
            catch (Exception)
            {
                // NOTE: No exceptions supposed to be thrown from a destructor.
                return;
            }
        }

        public void ReleaseReferences()
        {
            // Set first so the finalizer does not release the references twice.
            mDisposed = true;
            if (mConnectionHandler.IsConnected) {
                // 13 bytes: stub id (4), module byte (1), function id (4), reference count (4).
                ByteStream buffer = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(buffer.Writer, this.StubId, mConnectionHandler);
                ByteMarshaller.Encode(buffer.Writer, this.mModuleId, mConnectionHandler);
                IntMarshaller.Encode(buffer.Writer, (int)FunctionID.SOURCEACCESSSESSION__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(buffer.Writer, this.mReferenceCount, mConnectionHandler);
                ByteStream response = mConnectionHandler.Send(buffer, waitAnswer: true);
                mConnectionHandler.Free(response);
            }
            // Removed from the handler even when no message could be sent.
            mConnectionHandler.RemoveProxy(this.StubId);
        }

        public void IncreaseReferenceCount()
        {
            lock (this) {
                mReferenceCount++;
            }
        }

        public void AddFile(SourceAccessFileAttributes fileAttributes)
        {
            // 9 header bytes, plus the attributes' encoded size.
            int bufferSize = 2*sizeof(int) + sizeof(byte);
            bufferSize += SourceAccessFileAttributesMarshaller.SizeOf(fileAttributes);
            ByteStream stream = mConnectionHandler.Allocate(bufferSize);
            IntMarshaller.Encode(stream.Writer, this.StubId, mConnectionHandler);
            ByteMarshaller.Encode(stream.Writer, this.mModuleId, mConnectionHandler);
            IntMarshaller.Encode(stream.Writer, (int)FunctionID.SOURCEACCESSSESSION_ADD_FILE, mConnectionHandler);
            SourceAccessFileAttributesMarshaller.Encode(stream.Writer, fileAttributes, mConnectionHandler, mBrokers);
            ByteStream response = mConnectionHandler.Send(stream,
                                                           waitAnswer: true);
            mConnectionHandler.Free(response);
            // Keeps the proxy reachable until the reply has arrived, so its finalizer cannot run
            // during the call.
            GC.KeepAlive(this);
        }

        public void AbortSession()
        {
            // Header only; this call takes no arguments.
            int bufferSize = 2*sizeof(int) + sizeof(byte);
            ByteStream stream = mConnectionHandler.Allocate(bufferSize);
            IntMarshaller.Encode(stream.Writer, this.StubId, mConnectionHandler);
            ByteMarshaller.Encode(stream.Writer, this.mModuleId, mConnectionHandler);
            IntMarshaller.Encode(stream.Writer, (int)FunctionID.SOURCEACCESSSESSION_ABORT_SESSION, mConnectionHandler);
            ByteStream response = mConnectionHandler.Send(stream,
                                                           waitAnswer: true);
            mConnectionHandler.Free(response);
            GC.KeepAlive(this);
        }
    }
}
