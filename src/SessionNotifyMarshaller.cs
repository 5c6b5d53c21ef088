/*
 * Carries an ISessionNotify callback across the connection as a 4-byte stub id, with roles
 * reversed from the session marshallers: the real notifier lives on the client, behind a
 * SessionNotifyStub, and the server holds a SessionNotifyProxy. On the server Encode writes the
 * proxy's StubId; on the client it registers a stub for the local notifier and writes that id, and
 * Decode maps an id to a proxy on the server or back to the real notifier on the client. Notify
 * sends the id and a MainSessionResult and blocks until the stub has called the notifier and sent
 * an empty reply.
 */
using System;
using System.IO;

using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Fileexporteri
{
    public static class SessionNotifyMarshaller
    {

        /// <summary>
        /// Only the stub id is sent, so the size is 4 bytes whatever the value.
        /// </summary>
        public static int SizeOf(ISessionNotify value)
        {
            return sizeof(int);
        }

        public static void Encode(
                BinaryWriter toSend,
                ISessionNotify sessionNotify,
                ConnectionHandler ch,
                IInterfaceBrokers brokers)
        {
            // Server side: the notifier must be a proxy that the server got from the client
            // earlier.
            if (ch.IsServer)
            {
                IProxy proxy = sessionNotify as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                // Client side: the local notifier is wrapped in a stub, and the server calls back
                // on that stub's id.
                IStub stubId = ch.GetOrCreateStub(
                    sessionNotify, typeof(ISessionNotify),
                    (key, id, handler) => brokers.Fileexporteri.MakeSessionNotifyStub(key, id, handler, brokers,
                                                                                       sessionNotify));
                toSend.Write(stubId.Id);
            }
        }

        public static ISessionNotify Decode(BinaryReader data, ConnectionHandler ch,
                                             IInterfaceBrokers brokers)
        {
            ISessionNotify result = null;

            int stubId = data.ReadInt32();
            // Server side: an id from the client becomes a proxy the server can call.
            if (ch.IsServer)
            {
                result = ch.GetOrCreateProxy(
                    stubId,
                    (id, handler) => brokers.Fileexporteri.MakeSessionNotifyProxy(id, handler, brokers))
                    as ISessionNotify;
            }
            else
            {
                // Client side: the id refers to this side's own stub, whose held notifier is
                // returned.
                IStub stub = ch.GetStub(stubId);
                result = brokers.Fileexporteri.GetSessionNotifyInstance(stub);
            }

            return result;
        }
    }

    internal class SessionNotifyProxy : ISessionNotify, IProxy
    {
        public int StubId { get; private set; }
        private bool mDisposed;

        ConnectionHandler mConnectionHandler;
        readonly IInterfaceBrokers mBrokers;
        byte mModuleId;

        /// <summary>
        /// Starts at 1 for the reference the proxy was created for; IncreaseReferenceCount adds to
        /// it, and ReleaseReferences returns the whole count at once.
        /// </summary>
        private int mReferenceCount = 1;

        internal SessionNotifyProxy(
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
        /// swallows any exception.
        /// </summary>
        ~SessionNotifyProxy()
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
            // Marked before sending, so the finalizer skips this proxy afterwards.
            mDisposed = true;
            if (mConnectionHandler.IsConnected) {
                // 4 + 1 + 4 + 4 = 13 bytes: stub id, module byte, function id and reference count.
                ByteStream buffer = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(buffer.Writer, this.StubId, mConnectionHandler);
                ByteMarshaller.Encode(buffer.Writer, this.mModuleId, mConnectionHandler);
                IntMarshaller.Encode(buffer.Writer, (int)FunctionID.SESSIONNOTIFY__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(buffer.Writer, this.mReferenceCount, mConnectionHandler);
                ByteStream response = mConnectionHandler.Send(buffer, waitAnswer: true);
                mConnectionHandler.Free(response);
            }
            // Done whether or not the connection is up, so the proxy always leaves the handler's
            // table.
            mConnectionHandler.RemoveProxy(this.StubId);
        }

        public void IncreaseReferenceCount()
        {
            lock (this) {
                mReferenceCount++;
            }
        }

        public void Notify(int id, MainSessionResult result)
        {
            // 9-byte header, plus the encoded sizes of the id and the result.
            int bufferSize = 2*sizeof(int) + sizeof(byte);
            bufferSize += IntMarshaller.SizeOf(id);
            bufferSize += MainSessionResultMarshaller.SizeOf(result);
            ByteStream stream = mConnectionHandler.Allocate(bufferSize);
            IntMarshaller.Encode(stream.Writer, this.StubId, mConnectionHandler);
            ByteMarshaller.Encode(stream.Writer, this.mModuleId, mConnectionHandler);
            IntMarshaller.Encode(stream.Writer, (int)FunctionID.SESSIONNOTIFY_NOTIFY, mConnectionHandler);
            IntMarshaller.Encode(stream.Writer, id, mConnectionHandler);
            MainSessionResultMarshaller.Encode(stream.Writer, result, mConnectionHandler);
            ByteStream response = mConnectionHandler.Send(stream,
                                                           waitAnswer: true);
            mConnectionHandler.Free(response);
            // Holds the proxy alive until the reply arrives, so finalization cannot release it
            // during the call.
            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Client-side receiver that forwards Notify requests to the local notifier in Instance and
    /// tracks the server's references to it.
    /// </summary>
    internal class SessionNotifyStub : IStub
    {
        public int Id { get; }
        public object Key { get; }
        internal ISessionNotify Instance { get; }

        int mReferenceCount = 1;
        readonly byte mModuleId;
        readonly ConnectionHandler mConnection;
        readonly IInterfaceBrokers mBrokers;

        internal SessionNotifyStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISessionNotify instance)
        {
            this.mModuleId = ch.GetModuleId("fileexporteri");
            this.Key = key;
            this.Id = id;
            this.mConnection = ch;
            this.mBrokers = brokers;
            Instance = instance;
        }

        public bool LogCall(int methodId)
        {
            return true;
        }

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream toSend = null;
            // Drops the module byte; the stub id ahead of it is not read here.
            ByteMarshaller.Decode(data.Reader, ch);
            int functionId = IntMarshaller.Decode(data.Reader, ch);
            FunctionID functionIdAsEnum = (FunctionID)functionId;
            switch (functionIdAsEnum)
            {
                case FunctionID.SESSIONNOTIFY__REMOVE_REF:
                {
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    // Subtracts the proxy's whole count through the connection handler; the reply
                    // is an empty buffer.
                    DecreaseReferenceCountLocked(amount);
                    toSend = ch.Allocate(0);
                    ch.Free(data);
                    break;
                }

                case FunctionID.SESSIONNOTIFY_NOTIFY:
                {
                    int id = IntMarshaller.Decode(data.Reader, ch);
                    MainSessionResult result = MainSessionResultMarshaller.Decode(data.Reader, ch);
                    // The request buffer is freed after decoding, before the notifier runs.
                    ch.Free(data);

                    Instance.Notify(id, result);
                    int responseBufferSize = 0;
                    toSend = ch.Allocate(responseBufferSize);

                    break;
                }

                default:
                {
                    // An unknown id goes to Dus.Fatal; if that returns, the reply is null.
                    Dus.Fatal("Unsupported method: " + functionId, "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\fileexporteri.ifcodegen\\generated\\cs2\\fileexporteri\\csharp2\\src\\SessionNotifyStub.cs", 86);
                    break;
                }
            }
            return toSend;
        }

        public void IncreaseReferenceCount()
        {
            mReferenceCount ++;
        }

        public int DecreaseReferenceCount(int amount)
        {
            // For example, a count of 3 released by 3 leaves 0; a negative result triggers the
            // assert.
            mReferenceCount -= amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\fileexporteri.ifcodegen\\generated\\cs2\\fileexporteri\\csharp2\\src\\SessionNotifyStub.cs", 104);
            return mReferenceCount;
        }

        void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(ISessionNotify));
        }
    }
}
