/*
 * Forwards IMountOperationMonitor calls to the remote object behind StubId. Each call sends stub
 * id, module id byte, method id and the encoded result, then frees the reply. ReleaseReferences,
 * called directly or by the finalizer, sends the reference count in a remove-ref request and then
 * removes the proxy from the ConnectionHandler.
 */
using System;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
    internal class MountOperationMonitorProxy : IMountOperationMonitor, IProxy
    {
        private bool mDisposed;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        private int mReferenceCount = 1;
        private byte mModuleId;
        public int StubId { get; }
        
        internal MountOperationMonitorProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("fileexporteri");
        }

        ~MountOperationMonitorProxy()
        {
            try
            {
                // Skipped once ReleaseReferences has run; exceptions are swallowed because one
                // escaping a finalizer ends the process.
                if (!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch (Exception)
            {
            }
        }
        
		public void ReleaseReferences()
        {
            mDisposed = true;

            // Without a connection, only the local removal below happens.
            if (mConnectionHandler.IsConnected)
            {
                ByteStream __cmd = mConnectionHandler.Allocate(13); /* sizeof(methodId) + sizeof(refCount) + sizeof(StubId) + sizeof(mModuleId) */
                IntMarshaller.Encode(__cmd.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(__cmd.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(__cmd.Writer, (int)FunctionID.MOUNTOPERATIONMONITOR__REMOVE_REF, mConnectionHandler);
                // Sends the whole count, 1 plus one per IncreaseReferenceCount call, so the stub
                // can drop all of them at once.
                IntMarshaller.Encode(__cmd.Writer, mReferenceCount, mConnectionHandler);
                ByteStream __result = mConnectionHandler.Send(__cmd, true);
                mConnectionHandler.Free(__result);
            }

            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            lock (this)
            {
                mReferenceCount++;
            }
        }

        public void MountOperationFinished(MountOperationResult result)
        {
            // Header size for stub id, module id and method id, to which the result's encoded size
            // is added.
            int __argsSize = 9; /* sizeof(methodId) + sizeof(mStubId) + sizeof(mModuleId) */
            __argsSize += MountOperationResultMarshaller.SizeOf(result);

            ByteStream __cmd = mConnectionHandler.Allocate(__argsSize);
            IntMarshaller.Encode(__cmd.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(__cmd.Writer, mModuleId, mConnectionHandler);

            IntMarshaller.Encode(__cmd.Writer, (int)FunctionID.MOUNTOPERATIONMONITOR_MOUNT_OPERATION_FINISHED, mConnectionHandler);
            MountOperationResultMarshaller.Encode(__cmd.Writer, result, mConnectionHandler);
            ByteStream __result = mConnectionHandler.Send(__cmd, true);
            mConnectionHandler.Free(__result);

            // Keeps the proxy alive until Send has returned, so the finalizer cannot release it
            // mid-call.
            GC.KeepAlive(this);
        }
    }
}
