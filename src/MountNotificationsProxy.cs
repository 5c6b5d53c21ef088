/*
 * Forwards IMountNotifications calls to an object on the other end of the connection, identified
 * by StubId. Each call builds a request of stub id, module id byte and method id, followed by the
 * encoded arguments. It sends that request through the ConnectionHandler and frees the reply
 * buffer. ReleaseReferences, called directly or from the finalizer, sends the proxy's reference
 * count in a remove-ref request so the remote stub can drop that many references, then unregisters
 * the proxy.
 */
using System;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
    internal class MountNotificationsProxy : IMountNotifications, IProxy
    {
        private bool mDisposed;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Starts at 1 for the reference held on creation and is sent whole in the remove-ref
        /// request; for example, after two IncreaseReferenceCount calls the request carries 3.
        /// </summary>
        private int mReferenceCount = 1;
        private byte mModuleId;
        public int StubId { get; }
        
        internal MountNotificationsProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("fileexporteri");
        }

        /// <summary>
        /// Runs only if ReleaseReferences was never called; all exceptions are swallowed because an
        /// exception escaping a finalizer ends the process.
        /// </summary>
        ~MountNotificationsProxy()
        {
            try
            {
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
            // Set first so the finalizer skips this proxy after an explicit release.
            mDisposed = true;

            // When the connection is gone no remove-ref request is sent, but the proxy is still
            // removed from the handler below.
            if (mConnectionHandler.IsConnected)
            {
                // Sized to the byte count in the trailing comment for the four fields written
                // next: stub id, module id, method id and reference count.
                ByteStream __cmd = mConnectionHandler.Allocate(13); /* sizeof(methodId) + sizeof(refCount) + sizeof(StubId) + sizeof(mModuleId) */
                IntMarshaller.Encode(__cmd.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(__cmd.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(__cmd.Writer, (int)FunctionID.MOUNTNOTIFICATIONS__REMOVE_REF, mConnectionHandler);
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

        public void MountAdded(int mountId, MountAttributes mount, bool isValid)
        {
            // This fixed header covers stub id, module id byte and method id; each argument's
            // SizeOf is added to it before the buffer is allocated.
            int __argsSize = 9; /* sizeof(methodId) + sizeof(mStubId) + sizeof(mModuleId) */
            __argsSize += IntMarshaller.SizeOf(mountId);
            __argsSize += MountAttributesMarshaller.SizeOf(mount);
            __argsSize += BoolMarshaller.SizeOf(isValid);

            ByteStream __cmd = mConnectionHandler.Allocate(__argsSize);
            IntMarshaller.Encode(__cmd.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(__cmd.Writer, mModuleId, mConnectionHandler);

            IntMarshaller.Encode(__cmd.Writer, (int)FunctionID.MOUNTNOTIFICATIONS_MOUNT_ADDED, mConnectionHandler);
            IntMarshaller.Encode(__cmd.Writer, mountId, mConnectionHandler);
            MountAttributesMarshaller.Encode(__cmd.Writer, mount, mConnectionHandler, mBrokers);
            BoolMarshaller.Encode(__cmd.Writer, isValid, mConnectionHandler);
            // MountAdded and MountUpdated pass false to Send, where MountRemoved and
            // ReleaseReferences pass true.
            ByteStream __result = mConnectionHandler.Send(__cmd, false);
            mConnectionHandler.Free(__result);

            // Keeps the proxy reachable until Send has returned, so the finalizer cannot release
            // the remote references while the call is still running.
            GC.KeepAlive(this);
        }

        public void MountUpdated(int mountId, MountAttributes mount, bool isValid)
        {
            int __argsSize = 9; /* sizeof(methodId) + sizeof(mStubId) + sizeof(mModuleId) */
            __argsSize += IntMarshaller.SizeOf(mountId);
            __argsSize += MountAttributesMarshaller.SizeOf(mount);
            __argsSize += BoolMarshaller.SizeOf(isValid);

            ByteStream __cmd = mConnectionHandler.Allocate(__argsSize);
            IntMarshaller.Encode(__cmd.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(__cmd.Writer, mModuleId, mConnectionHandler);

            IntMarshaller.Encode(__cmd.Writer, (int)FunctionID.MOUNTNOTIFICATIONS_MOUNT_UPDATED, mConnectionHandler);
            IntMarshaller.Encode(__cmd.Writer, mountId, mConnectionHandler);
            MountAttributesMarshaller.Encode(__cmd.Writer, mount, mConnectionHandler, mBrokers);
            BoolMarshaller.Encode(__cmd.Writer, isValid, mConnectionHandler);
            ByteStream __result = mConnectionHandler.Send(__cmd, false);
            mConnectionHandler.Free(__result);

            GC.KeepAlive(this);
        }

        public void MountRemoved(int mountId)
        {
            int __argsSize = 9; /* sizeof(methodId) + sizeof(mStubId) + sizeof(mModuleId) */
            __argsSize += IntMarshaller.SizeOf(mountId);

            ByteStream __cmd = mConnectionHandler.Allocate(__argsSize);
            IntMarshaller.Encode(__cmd.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(__cmd.Writer, mModuleId, mConnectionHandler);

            IntMarshaller.Encode(__cmd.Writer, (int)FunctionID.MOUNTNOTIFICATIONS_MOUNT_REMOVED, mConnectionHandler);
            IntMarshaller.Encode(__cmd.Writer, mountId, mConnectionHandler);
            ByteStream __result = mConnectionHandler.Send(__cmd, true);
            mConnectionHandler.Free(__result);

            GC.KeepAlive(this);
        }
    }
}
