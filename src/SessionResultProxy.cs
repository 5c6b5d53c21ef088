/*
 * Represents a remote ISessionResult locally. SessionResult writes the stub id, module id and
 * function id plus the encoded result value, sends it and frees the reply. The reference count
 * grows through IncreaseReferenceCount and is sent back whole in a REMOVE_REF message by
 * ReleaseReferences, which runs explicitly or from the finalizer. Afterwards the proxy is removed
 * from the connection handler.
 */
using System;
using FunctionID = Ixvera.IFace.Fileexporteri.FunctionID;

namespace Ixvera.IFace.Fileexporteri 
{
	internal class SessionResultProxy : ISessionResult, Ixvera.Proglibs.Ipc2.IProxy
    {
        public int StubId { get; }

		/// <summary>
		/// Set at the start of ReleaseReferences so the finalizer does not release a second time.
		/// </summary>
		private bool mDisposed;
		private Ixvera.Proglibs.Ipc2.ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
		private byte mModuleId;
		/// <summary>
		/// Starts at 1; the full count is sent when the proxy is released.
		/// </summary>
		private int mReferenceCount = 1;

        internal SessionResultProxy(int stubId, Ixvera.Proglibs.Ipc2.ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
			mConnectionHandler = connectionHandler;
            mBrokers = brokers;
			mModuleId = mConnectionHandler.GetModuleId("fileexporteri");
        }

        ~SessionResultProxy()
        {
            try
            {
                // Releases only if nothing released earlier; exceptions are caught so none escape
                // the finalizer.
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
                // 13 bytes: stub id (4), module id (1), function id (4) and reference count (4).
                var toSend = mConnectionHandler.Allocate(13);
                Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
                Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
                Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, (int)FunctionID.SESSIONRESULT__REMOVE_REF, mConnectionHandler);
                // Sending the accumulated count lets one message undo all increments, e.g. 3 after
                // two increases.
                Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, mReferenceCount, mConnectionHandler);
                var toRecv = mConnectionHandler.Send(toSend, true);
                mConnectionHandler.Free(toRecv);
            }
            // Runs even when disconnected, so the local proxy entry is always removed.
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            lock (this)
            {
                ++mReferenceCount;
            }
        }

        public void SessionResult(SessionResultValue sessionResult)
        {
            // 9-byte header of stub id, module id and function id; the value's size is added on
            // top.
            var sizeOfIn = 9;
            sizeOfIn += SessionResultValueMarshaller.SizeOf(sessionResult);
            var toSend = mConnectionHandler.Allocate(sizeOfIn);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, (int)FunctionID.SESSIONRESULT_SESSION_RESULT, mConnectionHandler);

			// Unlike the email and FTP result encoders, this one also receives the brokers.
			SessionResultValueMarshaller.Encode(toSend.Writer, sessionResult, mConnectionHandler, mBrokers);
            var toRecv = mConnectionHandler.Send(toSend, true);
            mConnectionHandler.Free(toRecv);
            // Keeps the proxy alive until Send finishes so the finalizer cannot release the remote
            // stub during the call.
            GC.KeepAlive(this);
        }
    }
}
