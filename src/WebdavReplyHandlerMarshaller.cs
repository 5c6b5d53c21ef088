/*
 * Carries an IWebdavReplyHandler callback across the connection as a 4-byte stub id, with the real
 * handler on the client behind a WebdavReplyHandlerStub and a WebdavReplyHandlerProxy on the
 * server. On the server Encode writes the proxy's StubId; on the client it registers a stub for
 * the local handler and writes that id, and Decode maps an id to a proxy on the server or back to
 * the real handler on the client. WebdavResult sends one WebdavResultValue and blocks until the
 * stub has passed it to the handler and replied with an empty buffer.
 */
using System;
using System.IO;

using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Fileexporteri
{
    public static class WebdavReplyHandlerMarshaller
    {

        public static int SizeOf(IWebdavReplyHandler value)
        {
            // The value is ignored; an id of sizeof(int), 4 bytes, is all that is sent.
            return sizeof(int);
        }

        public static void Encode(
                BinaryWriter toSend,
                IWebdavReplyHandler webdavReplyHandler,
                ConnectionHandler ch,
                IInterfaceBrokers brokers)
        {
            // Server side: the handler must be a proxy the client handed over earlier.
            if (ch.IsServer)
            {
                IProxy proxy = webdavReplyHandler as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                // Client side: the local handler gets a stub, and its id is what the server calls
                // back on.
                IStub stubId = ch.GetOrCreateStub(
                    webdavReplyHandler, typeof(IWebdavReplyHandler),
                    (key, id, handler) => brokers.Fileexporteri.MakeWebdavReplyHandlerStub(key, id, handler, brokers,
                                                                                       webdavReplyHandler));
                toSend.Write(stubId.Id);
            }
        }

        public static IWebdavReplyHandler Decode(BinaryReader data, ConnectionHandler ch,
                                             IInterfaceBrokers brokers)
        {
            IWebdavReplyHandler result = null;

            int stubId = data.ReadInt32();
            if (ch.IsServer)
            {
                // Server side: the client's id becomes a callable proxy.
                result = ch.GetOrCreateProxy(
                    stubId,
                    (id, handler) => brokers.Fileexporteri.MakeWebdavReplyHandlerProxy(id, handler, brokers))
                    as IWebdavReplyHandler;
            }
            else
            {
                // Client side: the id names a local stub, and the handler it holds is returned.
                IStub stub = ch.GetStub(stubId);
                result = brokers.Fileexporteri.GetWebdavReplyHandlerInstance(stub);
            }

            return result;
        }
    }

    internal class WebdavReplyHandlerProxy : IWebdavReplyHandler, IProxy
    {
        public int StubId { get; private set; }
        private bool mDisposed;

        ConnectionHandler mConnectionHandler;
        readonly IInterfaceBrokers mBrokers;
        byte mModuleId;

        /// <summary>
        /// Starts at 1 for the reference this proxy was created for; ReleaseReferences sends the
        /// total in one REMOVE_REF.
        /// </summary>
        private int mReferenceCount = 1;

        internal WebdavReplyHandlerProxy(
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
        /// Releases the remote references if that was not already done, swallowing any exception.
        /// </summary>
        ~WebdavReplyHandlerProxy()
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
            // Set before sending so the finalizer will not release the references again.
            mDisposed = true;
            if (mConnectionHandler.IsConnected) {
                // 13 bytes: 4 for the stub id, 1 for the module byte, 4 for the function id and 4
                // for the count.
                ByteStream buffer = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(buffer.Writer, this.StubId, mConnectionHandler);
                ByteMarshaller.Encode(buffer.Writer, this.mModuleId, mConnectionHandler);
                IntMarshaller.Encode(buffer.Writer, (int)FunctionID.WEBDAVREPLYHANDLER__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(buffer.Writer, this.mReferenceCount, mConnectionHandler);
                ByteStream response = mConnectionHandler.Send(buffer, waitAnswer: true);
                mConnectionHandler.Free(response);
            }
            // Runs even when disconnected, so the handler's table drops the proxy either way.
            mConnectionHandler.RemoveProxy(this.StubId);
        }

        public void IncreaseReferenceCount()
        {
            lock (this) {
                mReferenceCount++;
            }
        }

        public void WebdavResult(WebdavResultValue webdavResult)
        {
            // 9-byte header of stub id, module byte and function id, plus the result's encoded
            // size.
            int bufferSize = 2*sizeof(int) + sizeof(byte);
            bufferSize += WebdavResultValueMarshaller.SizeOf(webdavResult);
            ByteStream stream = mConnectionHandler.Allocate(bufferSize);
            IntMarshaller.Encode(stream.Writer, this.StubId, mConnectionHandler);
            ByteMarshaller.Encode(stream.Writer, this.mModuleId, mConnectionHandler);
            IntMarshaller.Encode(stream.Writer, (int)FunctionID.WEBDAVREPLYHANDLER_WEBDAV_RESULT, mConnectionHandler);
            WebdavResultValueMarshaller.Encode(stream.Writer, webdavResult, mConnectionHandler);
            ByteStream response = mConnectionHandler.Send(stream,
                                                           waitAnswer: true);
            mConnectionHandler.Free(response);
            // Keeps the proxy reachable until the reply comes back, so the finalizer cannot
            // release it mid-call.
            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Client-side receiver that hands incoming WebDAV results to the local handler in Instance and
    /// counts the server's references to it.
    /// </summary>
    internal class WebdavReplyHandlerStub : IStub
    {
        public int Id { get; }
        public object Key { get; }
        internal IWebdavReplyHandler Instance { get; }

        int mReferenceCount = 1;
        readonly byte mModuleId;
        readonly ConnectionHandler mConnection;
        readonly IInterfaceBrokers mBrokers;

        internal WebdavReplyHandlerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IWebdavReplyHandler instance)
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
            // Skips the module byte; the stub id before it is not read here.
            ByteMarshaller.Decode(data.Reader, ch);
            int functionId = IntMarshaller.Decode(data.Reader, ch);
            FunctionID functionIdAsEnum = (FunctionID)functionId;
            switch (functionIdAsEnum)
            {
                case FunctionID.WEBDAVREPLYHANDLER__REMOVE_REF:
                {
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    // The proxy's accumulated count is removed in one step through the connection
                    // handler, and an empty reply follows.
                    DecreaseReferenceCountLocked(amount);
                    toSend = ch.Allocate(0);
                    ch.Free(data);
                    break;
                }

                case FunctionID.WEBDAVREPLYHANDLER_WEBDAV_RESULT:
                {
                    WebdavResultValue webdavResult = WebdavResultValueMarshaller.Decode(data.Reader, ch);
                    // The request buffer is freed after decoding, before the handler runs.
                    ch.Free(data);

                    Instance.WebdavResult(webdavResult);
                    int responseBufferSize = 0;
                    toSend = ch.Allocate(responseBufferSize);

                    break;
                }

                default:
                {
                    // An unknown id is reported through Dus.Fatal; if that returns, null is the
                    // reply.
                    Dus.Fatal("Unsupported method: " + functionId, "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\fileexporteri.ifcodegen\\generated\\cs2\\fileexporteri\\csharp2\\src\\WebdavReplyHandlerStub.cs", 85);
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
            // For example, a count of 2 released by 2 leaves 0; a result below zero trips the
            // assert.
            mReferenceCount -= amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\fileexporteri.ifcodegen\\generated\\cs2\\fileexporteri\\csharp2\\src\\WebdavReplyHandlerStub.cs", 103);
            return mReferenceCount;
        }

        void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IWebdavReplyHandler));
        }
    }
}
