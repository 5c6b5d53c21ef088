/*
 * Acts as a local IFtpReplyHandler for an object that lives across the connection. FtpResult
 * serializes a header of stub id, module id and function id plus the result value, sends it and
 * frees the reply. References gained through IncreaseReferenceCount are returned in bulk by
 * ReleaseReferences. That method runs when the caller calls it or, failing that, when the
 * finalizer runs, and it then drops the proxy from the connection handler.
 */
using System;
using FunctionID = Ixvera.IFace.Fileexporteri.FunctionID;

namespace Ixvera.IFace.Fileexporteri 
{
	internal class FtpReplyHandlerProxy : IFtpReplyHandler, Ixvera.Proglibs.Ipc2.IProxy
    {
        public int StubId { get; }

		/// <summary>
		/// Guards against sending REMOVE_REF twice, once explicitly and again from the finalizer.
		/// </summary>
		private bool mDisposed;
		private Ixvera.Proglibs.Ipc2.ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
		private byte mModuleId;
		/// <summary>
		/// Counts references to hand back; the initial 1 is included in the release total.
		/// </summary>
		private int mReferenceCount = 1;

        internal FtpReplyHandlerProxy(int stubId, Ixvera.Proglibs.Ipc2.ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
			mConnectionHandler = connectionHandler;
            mBrokers = brokers;
			mModuleId = mConnectionHandler.GetModuleId("fileexporteri");
        }

        ~FtpReplyHandlerProxy()
        {
            try
            {
                // Skipped when ReleaseReferences already ran; any exception is ignored so it
                // cannot escape the finalizer thread.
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
                // 4 + 1 + 4 + 4 = 13: stub id, module id, function id, then the reference count.
                var toSend = mConnectionHandler.Allocate(13);
                Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
                Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
                Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, (int)FunctionID.FTPREPLYHANDLER__REMOVE_REF, mConnectionHandler);
                Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, mReferenceCount, mConnectionHandler);
                var toRecv = mConnectionHandler.Send(toSend, true);
                mConnectionHandler.Free(toRecv);
            }
            // Always removes the proxy locally, whether or not the release message could be sent.
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            // Locked because the finalizer and other threads may read or change the count.
            lock (this)
            {
                ++mReferenceCount;
            }
        }

        public void FtpResult(FtpResultValue ftpResult)
        {
            // 9 is the fixed header (4-byte stub id, 1-byte module id, 4-byte function id) before
            // the result value.
            var sizeOfIn = 9;
            sizeOfIn += FtpResultValueMarshaller.SizeOf(ftpResult);
            var toSend = mConnectionHandler.Allocate(sizeOfIn);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(toSend.Writer, (int)FunctionID.FTPREPLYHANDLER_FTP_RESULT, mConnectionHandler);

			FtpResultValueMarshaller.Encode(toSend.Writer, ftpResult, mConnectionHandler);
            var toRecv = mConnectionHandler.Send(toSend, true);
            mConnectionHandler.Free(toRecv);
            // Without this the proxy could become unreachable during Send and its finalizer could
            // release the stub mid-call.
            GC.KeepAlive(this);
        }
    }
}
