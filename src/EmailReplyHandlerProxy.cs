/*
 * Stands in for a remote IEmailReplyHandler. Each interface call is packed as stub id, module id
 * and function id followed by its arguments, then sent through the connection handler, and the
 * reply buffer is freed. A local reference count builds up through IncreaseReferenceCount and is
 * handed back in one REMOVE_REF message when ReleaseReferences runs, either directly or from the
 * finalizer. The proxy is then removed from the connection handler.
 */
using System;
using FunctionID = Ixvera.IFace.Fileexporteri.FunctionID;

namespace Ixvera.IFace.Fileexporteri 
{
	internal class EmailReplyHandlerProxy : IEmailReplyHandler, Ixvera.Proglibs.Ipc2.IProxy
    {
        public int StubId { get; }

		/// <summary>
		/// Set before the release message is sent, so a later finalizer run does not release a
		/// second time.
		/// </summary>
		private bool mDisposed;
		private Ixvera.Proglibs.Ipc2.ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
		private byte mModuleId;
		/// <summary>
		/// Starts at 1; IncreaseReferenceCount adds to it, and ReleaseReferences sends the whole
		/// total in one message.
		/// </summary>
		private int mReferenceCount = 1;

        internal EmailReplyHandlerProxy(int stubId, Ixvera.Proglibs.Ipc2.ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
			mConnectionHandler = connectionHandler;
            mBrokers = brokers;
			mModuleId = mConnectionHandler.GetModuleId("fileexporteri");
        }

        ~EmailReplyHandlerProxy()
        {
            // Exceptions are swallowed here because an exception escaping a finalizer would end
            // the process.
            try
            {
                if (!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch(Exception)
            {
            }
        }

        public void ReleaseReferences()
        {
            mDisposed = true;

            if (mConnectionHandler.IsConnected)
            {
                // 13 bytes covers the 4-byte stub id, 1-byte module id, 4-byte function id and
                // 4-byte reference count.
                var toSend = mConnectionHandler.Allocate(13);
                Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
                Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
                Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, (int)FunctionID.EMAILREPLYHANDLER__REMOVE_REF, mConnectionHandler);
                // The total goes in one message, so a proxy incremented twice (count 3) asks the
                // stub to drop 3 references at once.
                Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, mReferenceCount, mConnectionHandler);
                var toRecv = mConnectionHandler.Send(toSend, true);
                mConnectionHandler.Free(toRecv);
            }
            // Runs even when the connection is down, so the proxy is removed from the connection
            // handler in every case.
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            lock (this)
            {
                ++mReferenceCount;
            }
        }

        public void EmailResult(EmailResultValue emailResult)
        {
            // 9 header bytes: stub id (4), module id (1), function id (4); the argument's size is
            // added next.
            var sizeOfIn = 9;
            sizeOfIn += EmailResultValueMarshaller.SizeOf(emailResult);
            var toSend = mConnectionHandler.Allocate(sizeOfIn);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, (int)FunctionID.EMAILREPLYHANDLER_EMAIL_RESULT, mConnectionHandler);

			EmailResultValueMarshaller.Encode(toSend.Writer, emailResult, mConnectionHandler);
            var toRecv = mConnectionHandler.Send(toSend, true);
            mConnectionHandler.Free(toRecv);
            // Keeps the proxy reachable until the send returns, so the finalizer cannot release
            // the remote stub while the call is still in flight.
            GC.KeepAlive(this);
        }
    }
}
