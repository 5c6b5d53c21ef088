/*
 * Lets an IForwardSession cross the connection as a 4-byte stub id, with the real session on the
 * server and a ForwardSessionProxy on the client. On the client (IsServer false) Encode writes the
 * proxy's StubId; on the server it registers a ForwardSessionStub for the real session and writes
 * that stub's id, and Decode reverses both cases. Each proxy call writes a header of stub id,
 * module byte and FunctionID, then its arguments, sends it and blocks for an empty reply.
 * ForwardSessionStub.Receive reads the same layout, calls the real session and answers. Reference
 * counts on both ends are settled by REMOVE_REF messages carrying the proxy's accumulated count.
 */
using System;
using System.IO;

using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Fileexporteri
{
    public static class ForwardSessionMarshaller
    {

        /// <summary>
        /// The value is not read: every session travels as its stub id alone, so the size is
        /// sizeof(int), 4 bytes.
        /// </summary>
        public static int SizeOf(IForwardSession value)
        {
            return sizeof(int);
        }

        public static void Encode(
                BinaryWriter toSend,
                IForwardSession forwardSession,
                ConnectionHandler ch,
                IInterfaceBrokers brokers)
        {
            // Client side: the session must implement IProxy here; otherwise the as-cast yields
            // null and reading StubId fails.
            if (!ch.IsServer)
            {
                IProxy proxy = forwardSession as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                // Server side: the handler is given the session as key and a factory that builds a
                // ForwardSessionStub holding this session, and the resulting stub's id is written.
                IStub stubId = ch.GetOrCreateStub(
                    forwardSession, typeof(IForwardSession),
                    (key, id, handler) => brokers.Fileexporteri.MakeForwardSessionStub(key, id, handler, brokers,
                                                                                       forwardSession));
                toSend.Write(stubId.Id);
            }
        }

        public static IForwardSession Decode(BinaryReader data, ConnectionHandler ch,
                                             IInterfaceBrokers brokers)
        {
            IForwardSession result = null;

            // Reads the 4-byte id that Encode wrote on the other end.
            int stubId = data.ReadInt32();
            if (!ch.IsServer)
            {
                // Client side: the id names a stub on the server, so it is mapped to a local
                // proxy, with the broker factory supplying one when the handler needs it.
                result = ch.GetOrCreateProxy(
                    stubId,
                    (id, handler) => brokers.Fileexporteri.MakeForwardSessionProxy(id, handler, brokers))
                    as IForwardSession;
            }
            else
            {
                // Server side: the id belongs to one of this side's own stubs, so the real session
                // is recovered from that stub.
                IStub stub = ch.GetStub(stubId);
                result = brokers.Fileexporteri.GetForwardSessionInstance(stub);
            }

            return result;
        }
    }

    internal class ForwardSessionProxy : IForwardSession, IProxy
    {
        public int StubId { get; private set; }
        private bool mDisposed;

        ConnectionHandler mConnectionHandler;
        readonly IInterfaceBrokers mBrokers;
        byte mModuleId;

        private int mReferenceCount = 1;

        internal ForwardSessionProxy(
                int stubId,
                ConnectionHandler connectionHandler,
                IInterfaceBrokers brokers)
        {
            this.StubId = stubId;
            this.mConnectionHandler = connectionHandler;
            this.mBrokers = brokers;

            // Looked up once; this byte follows the stub id in every request header.
            mModuleId = mConnectionHandler.GetModuleId("fileexporteri");
        }

        /// <summary>
        /// Fallback for proxies never released explicitly: the remote references are freed here,
        /// and any exception is swallowed so finalization does not throw.
        /// </summary>
        ~ForwardSessionProxy()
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
            // Set before sending so a later finalizer run does not send a second REMOVE_REF.
            mDisposed = true;
            if (mConnectionHandler.IsConnected) {
                // 13 bytes: stub id (4), module byte (1), function id (4) and the reference count
                // (4).
                ByteStream buffer = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(buffer.Writer, this.StubId, mConnectionHandler);
                ByteMarshaller.Encode(buffer.Writer, this.mModuleId, mConnectionHandler);
                IntMarshaller.Encode(buffer.Writer, (int)FunctionID.FORWARDSESSION__REMOVE_REF, mConnectionHandler);
                // All counted references go in one message; for example, a proxy increased twice
                // holds 3, and the stub's count drops by 3.
                IntMarshaller.Encode(buffer.Writer, this.mReferenceCount, mConnectionHandler);
                ByteStream response = mConnectionHandler.Send(buffer, waitAnswer: true);
                mConnectionHandler.Free(response);
            }
            // Runs even when disconnected, so the proxy leaves the handler's table whether or not
            // the message went out.
            mConnectionHandler.RemoveProxy(this.StubId);
        }

        public void IncreaseReferenceCount()
        {
            // Locked on the proxy itself; ReleaseReferences later sends the total.
            lock (this) {
                mReferenceCount++;
            }
        }

        public void AddFile(ForwardFileAttributes fileAttributes)
        {
            // Header of stub id, module byte and function id is 2*4 + 1 = 9 bytes; the attributes'
            // encoded size is added to it.
            int bufferSize = 2*sizeof(int) + sizeof(byte);
            bufferSize += ForwardFileAttributesMarshaller.SizeOf(fileAttributes);
            ByteStream stream = mConnectionHandler.Allocate(bufferSize);
            IntMarshaller.Encode(stream.Writer, this.StubId, mConnectionHandler);
            ByteMarshaller.Encode(stream.Writer, this.mModuleId, mConnectionHandler);
            IntMarshaller.Encode(stream.Writer, (int)FunctionID.FORWARDSESSION_ADD_FILE, mConnectionHandler);
            ForwardFileAttributesMarshaller.Encode(stream.Writer, fileAttributes, mConnectionHandler, mBrokers);
            // Blocks until the stub replies; the reply carries no data and is only freed.
            ByteStream response = mConnectionHandler.Send(stream,
                                                           waitAnswer: true);
            mConnectionHandler.Free(response);
            // Keeps the proxy reachable until the reply arrives, so the finalizer cannot release
            // the remote references while the call is still in flight.
            GC.KeepAlive(this);
        }

        public void DoneAddingFiles()
        {
            // Only the 9-byte header, since this call has no arguments.
            int bufferSize = 2*sizeof(int) + sizeof(byte);
            ByteStream stream = mConnectionHandler.Allocate(bufferSize);
            IntMarshaller.Encode(stream.Writer, this.StubId, mConnectionHandler);
            ByteMarshaller.Encode(stream.Writer, this.mModuleId, mConnectionHandler);
            IntMarshaller.Encode(stream.Writer, (int)FunctionID.FORWARDSESSION_DONE_ADDING_FILES, mConnectionHandler);
            ByteStream response = mConnectionHandler.Send(stream,
                                                           waitAnswer: true);
            mConnectionHandler.Free(response);
            GC.KeepAlive(this);
        }

        public void AbortSession()
        {
            int bufferSize = 2*sizeof(int) + sizeof(byte);
            ByteStream stream = mConnectionHandler.Allocate(bufferSize);
            IntMarshaller.Encode(stream.Writer, this.StubId, mConnectionHandler);
            ByteMarshaller.Encode(stream.Writer, this.mModuleId, mConnectionHandler);
            IntMarshaller.Encode(stream.Writer, (int)FunctionID.FORWARDSESSION_ABORT_SESSION, mConnectionHandler);
            ByteStream response = mConnectionHandler.Send(stream,
                                                           waitAnswer: true);
            mConnectionHandler.Free(response);
            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Server-side receiver that turns requests for its id into calls on the real session in
    /// Instance and tracks how many client references point at it.
    /// </summary>
    internal class ForwardSessionStub : IStub
    {
        public int Id { get; }
        public object Key { get; }
        internal IForwardSession Instance { get; }

        int mReferenceCount = 1;
        readonly byte mModuleId;
        readonly ConnectionHandler mConnection;
        readonly IInterfaceBrokers mBrokers;

        internal ForwardSessionStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IForwardSession instance)
        {
            this.mModuleId = ch.GetModuleId("fileexporteri");
            this.Key = key;
            this.Id = id;
            this.mConnection = ch;
            this.mBrokers = brokers;
            Instance = instance;
        }

        /// <summary>
        /// Every method id is reported as one to log.
        /// </summary>
        public bool LogCall(int methodId)
        {
            return true;
        }

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream toSend = null;
            // Skips the module byte; the stub id that comes before it in the proxy's layout is not
            // read here, so the reader must already be past it.
            ByteMarshaller.Decode(data.Reader, ch);
            int functionId = IntMarshaller.Decode(data.Reader, ch);
            FunctionID functionIdAsEnum = (FunctionID)functionId;
            switch (functionIdAsEnum)
            {
                case FunctionID.FORWARDSESSION__REMOVE_REF:
                {
                    // The count the proxy accumulated, subtracted in a single step.
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(amount);
                    // Answered with an empty buffer, which is what the proxy's blocking Send waits
                    // for.
                    toSend = ch.Allocate(0);
                    ch.Free(data);
                    break;
                }

                case FunctionID.FORWARDSESSION_ADD_FILE:
                {
                    ForwardFileAttributes fileAttributes = ForwardFileAttributesMarshaller.Decode(data.Reader, ch, mBrokers);
                    // The request buffer is freed once the arguments are decoded, before the
                    // session runs.
                    ch.Free(data);

                    Instance.AddFile(fileAttributes);
                    int responseBufferSize = 0;
                    toSend = ch.Allocate(responseBufferSize);

                    break;
                }

                case FunctionID.FORWARDSESSION_DONE_ADDING_FILES:
                {
                    ch.Free(data);

                    Instance.DoneAddingFiles();
                    int responseBufferSize = 0;
                    toSend = ch.Allocate(responseBufferSize);

                    break;
                }

                case FunctionID.FORWARDSESSION_ABORT_SESSION:
                {
                    ch.Free(data);

                    Instance.AbortSession();
                    int responseBufferSize = 0;
                    toSend = ch.Allocate(responseBufferSize);

                    break;
                }

                // An unknown function id is reported through Dus.Fatal; if that call returns,
                // toSend is still null and null is returned.
                default:
                {
                    Dus.Fatal("Unsupported method: " + functionId, "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\fileexporteri.ifcodegen\\generated\\cs2\\fileexporteri\\csharp2\\src\\ForwardSessionStub.cs", 111);
                    break;
                }
            }
            return toSend;
        }

        public void IncreaseReferenceCount()
        {
            mReferenceCount ++;
        }

        /// <summary>
        /// Subtracts the released amount and returns what is left; for example, 1 minus 1 gives 0,
        /// and any result below zero trips the assert.
        /// </summary>
        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount -= amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\fileexporteri.ifcodegen\\generated\\cs2\\fileexporteri\\csharp2\\src\\ForwardSessionStub.cs", 129);
            return mReferenceCount;
        }

        /// <summary>
        /// Passes the decrement, with the interface type, to the connection handler instead of
        /// changing mReferenceCount here.
        /// </summary>
        void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IForwardSession));
        }
    }
}
