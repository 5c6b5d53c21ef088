using System;
using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Fileexporteri {

    ///<summary>
    /// C# proxy class for interface MountManagement.
    ///     
    /// This class implements sending methods of interface MountManagement to remote implementation as local procedure calls.
    ///</summary>
    internal class MountManagementProxy  : IMountManagement, IProxy
    {
        /// <summary>
        /// Identifier of the remote stub this proxy forwards to; it is written first in every
        /// outgoing message so the receiver can route the call.
        /// </summary>
        public int StubId { get; }
        private bool mDisposed = false;
        /// <summary>
        /// Starts at 1 for the reference this proxy was created with. ReleaseReferences sends the
        /// whole count in one message, so the remote stub drops all references held through this
        /// proxy at once.
        /// </summary>
        private int mReferenceCount = 1;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        private byte mModuleId;

        /// <summary>
        /// The module id is looked up once here and then written after the stub id in every
        /// message. Proxy and stub must resolve the same module name, "fileexporteri", or calls
        /// will not route.
        /// </summary>
        internal MountManagementProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            this.StubId = stubId;
            this.mConnectionHandler = connectionHandler;
            this.mBrokers = brokers;
            this.mModuleId = mConnectionHandler.GetModuleId("fileexporteri");
        }

        /// <summary>
        /// The finalizer releases the remote references if Dispose-style release was never called.
        /// Exceptions are swallowed because a throwing finalizer would end the process, and the
        /// connection may already be gone at this point.
        /// </summary>
        ~MountManagementProxy()
        {
            try 
            {
                if (!this.mDisposed) {
                    this.ReleaseReferences();
                }
            } 
            catch (Exception) 
            { 
                return; 
            }
        }

        /// <summary>
        /// mDisposed is set before sending so the finalizer will not release a second time, even if
        /// the send below throws.
        /// </summary>
        public void ReleaseReferences() {
            mDisposed = true;
            // Just in case throw away all references
            if (mConnectionHandler.IsConnected) {
                // Thirteen bytes cover the header (4 bytes stub id, 1 byte module id, 4 bytes
                // method id) plus the 4-byte reference count: 4 + 1 + 4 + 4 = 13.
                ByteStream toSend = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode (toSend.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode (toSend.Writer, mModuleId, mConnectionHandler);
                // The stub reads one int, the reference count, after the remove-reference id.
                IntMarshaller.Encode (toSend.Writer, (int)FunctionID.MOUNTMANAGEMENT__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode (toSend.Writer, mReferenceCount, mConnectionHandler);

                // Send data and wait response from target
                ByteStream dsent = mConnectionHandler.Send(toSend, true);
                mConnectionHandler.Free(dsent);
            }
            
            // The proxy is unregistered whether or not the connection is up, so a disconnected
            // proxy is still dropped locally.
            mConnectionHandler.RemoveProxy(StubId);
        }

        /// <summary>
        /// This locks on the instance because proxies may be handed out from several threads.
        /// ReleaseReferences reads the count without this lock.
        /// </summary>
        public void IncreaseReferenceCount() {
            lock (this) {
                ++mReferenceCount;
            }
        }
    
        /// <summary>
        ///  <para>Subscribe to mount management notifications.</para>
        /// </summary>
        /// <param name="clientName"> <para>Description of the notification receiver.</para></param>
        /// <param name="observer"> <para>The notification callback interface.</para></param>
        public void Subscribe(String  clientName, IMountNotifications  observer) {
            // 9 is the fixed header: 4-byte stub id, 1-byte module id and 4-byte method id. Each
            // argument adds its marshalled size, and the buffer must match the encoded bytes
            // exactly.
            int functionSize = 9;
            functionSize += StringMarshaller.SizeOf(clientName);
            functionSize += MountNotificationsMarshaller.SizeOf(observer);
            
            ByteStream toSend = mConnectionHandler.Allocate(functionSize);
            IntMarshaller.Encode (toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode (toSend.Writer, mModuleId, mConnectionHandler);
            // The arguments must be encoded in the same order the stub decodes them.
            IntMarshaller.Encode (toSend.Writer, (int)FunctionID.MOUNTMANAGEMENT_SUBSCRIBE, mConnectionHandler);
            StringMarshaller.Encode (toSend.Writer, clientName, mConnectionHandler);
            MountNotificationsMarshaller.Encode (toSend.Writer, observer, mConnectionHandler, mBrokers);

            // Send data and wait response from target
            ByteStream received = mConnectionHandler.Send(toSend, true);            
            mConnectionHandler.Free(received);

            // The observer and this proxy are kept reachable until the blocking send has returned.
            // Otherwise the finalizer or the callback's registration could be collected while the
            // call is still in flight.
            System.GC.KeepAlive(observer);
            System.GC.KeepAlive(this);
        }

        /// <summary>
        ///  <para>Unsubscribe from mount management notifications.</para>
        /// </summary>
        /// <param name="observer"> <para>The notification callback interface.</para></param>
        public void Unsubscribe(IMountNotifications  observer) {
            int functionSize = 9;
            functionSize += MountNotificationsMarshaller.SizeOf(observer);
            
            ByteStream toSend = mConnectionHandler.Allocate(functionSize);
            IntMarshaller.Encode (toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode (toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode (toSend.Writer, (int)FunctionID.MOUNTMANAGEMENT_UNSUBSCRIBE, mConnectionHandler);
            MountNotificationsMarshaller.Encode (toSend.Writer, observer, mConnectionHandler, mBrokers);

            // Send data and wait response from target
            ByteStream received = mConnectionHandler.Send(toSend, true);            
            mConnectionHandler.Free(received);

            System.GC.KeepAlive(observer);
            System.GC.KeepAlive(this);
        }

        /// <summary>
        ///  <para>Enable mount services of given type.
        ///      Mount service will then periodically check for possible mount status changes
        ///      and send notifications through all IMountNotification instances subscribed.
        /// </para>
        /// </summary>
        /// <param name="type"> <para>The type of the mounts to be enabled.</para></param>
        public void EnableMounts(MountType type) {
            int functionSize = 9;
            functionSize += MountTypeMarshaller.SizeOf(type);
            
            ByteStream toSend = mConnectionHandler.Allocate(functionSize);
            IntMarshaller.Encode (toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode (toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode (toSend.Writer, (int)FunctionID.MOUNTMANAGEMENT_ENABLE_MOUNTS, mConnectionHandler);
            MountTypeMarshaller.Encode (toSend.Writer, type, mConnectionHandler);

            // Send data and wait response from target
            ByteStream received = mConnectionHandler.Send(toSend, true);            
            mConnectionHandler.Free(received);

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// This is a one-way call: it sends without waiting for a reply. The outcome is reported
        /// only through resultMonitor.
        /// </summary>
        public void AddMount(MountAttributes  mount, IMountOperationMonitor  resultMonitor) {
            int functionSize = 9;
            functionSize += MountAttributesMarshaller.SizeOf(mount);
            functionSize += MountOperationMonitorMarshaller.SizeOf(resultMonitor);
            
            ByteStream toSend = mConnectionHandler.Allocate(functionSize);
            IntMarshaller.Encode (toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode (toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode (toSend.Writer, (int)FunctionID.MOUNTMANAGEMENT_ADD_MOUNT, mConnectionHandler);
            MountAttributesMarshaller.Encode (toSend.Writer, mount, mConnectionHandler, mBrokers);
            MountOperationMonitorMarshaller.Encode (toSend.Writer, resultMonitor, mConnectionHandler, mBrokers);

            // Send data without waiting a response from the target
            ByteStream dsent = mConnectionHandler.Send(toSend, false);
            mConnectionHandler.Free(dsent);

            System.GC.KeepAlive(resultMonitor);
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// This is a one-way call like AddMount, so the result arrives only through resultMonitor.
        /// </summary>
        public void UpdateMount(int  mountId, MountAttributes  mount, IMountOperationMonitor  resultMonitor) {
            int functionSize = 9;
            functionSize += IntMarshaller.SizeOf(mountId);
            functionSize += MountAttributesMarshaller.SizeOf(mount);
            functionSize += MountOperationMonitorMarshaller.SizeOf(resultMonitor);
            
            ByteStream toSend = mConnectionHandler.Allocate(functionSize);
            IntMarshaller.Encode (toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode (toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode (toSend.Writer, (int)FunctionID.MOUNTMANAGEMENT_UPDATE_MOUNT, mConnectionHandler);
            IntMarshaller.Encode (toSend.Writer, mountId, mConnectionHandler);
            MountAttributesMarshaller.Encode (toSend.Writer, mount, mConnectionHandler, mBrokers);
            MountOperationMonitorMarshaller.Encode (toSend.Writer, resultMonitor, mConnectionHandler, mBrokers);

            // Send data without waiting a response from the target
            ByteStream dsent = mConnectionHandler.Send(toSend, false);
            mConnectionHandler.Free(dsent);

            System.GC.KeepAlive(resultMonitor);
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Unlike AddMount and UpdateMount, this call blocks until the stub replies, although the
        /// operation's result is still delivered through resultMonitor.
        /// </summary>
        public void DeleteMount(int  mountId, IMountOperationMonitor  resultMonitor) {
            int functionSize = 9;
            functionSize += IntMarshaller.SizeOf(mountId);
            functionSize += MountOperationMonitorMarshaller.SizeOf(resultMonitor);
            
            ByteStream toSend = mConnectionHandler.Allocate(functionSize);
            IntMarshaller.Encode (toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode (toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode (toSend.Writer, (int)FunctionID.MOUNTMANAGEMENT_DELETE_MOUNT, mConnectionHandler);
            IntMarshaller.Encode (toSend.Writer, mountId, mConnectionHandler);
            MountOperationMonitorMarshaller.Encode (toSend.Writer, resultMonitor, mConnectionHandler, mBrokers);

            // Send data and wait response from target
            ByteStream received = mConnectionHandler.Send(toSend, true);            
            mConnectionHandler.Free(received);

            System.GC.KeepAlive(resultMonitor);
            System.GC.KeepAlive(this);
        }

        /// <summary>
        ///  <para>Copy file to a mount.</para>
        /// </summary>
        ///
        /// <param name="mountId"> <para>The ID of the exporter mount.</para></param>
        /// <param name="srcFilePath"> <para>The path of a file to be copied.</para></param>
        /// <param name="destFileName"> <para>Target filename that may optionally contain
        ///     directories.</para></param>
        /// <param name="overwrite"> <para>Flag that is set to true if the destination file should
        ///     be overwritten if it exists already. If this flag is set to false and the
        ///     destination file exists, an error is signaled. </para></param>
        public void WriteToMount(int  mountId, String  srcFilePath, String  destFileName, bool  overwrite, IMountOperationMonitor  resultMonitor) {
            int functionSize = 9;
            functionSize += IntMarshaller.SizeOf(mountId);
            functionSize += StringMarshaller.SizeOf(srcFilePath);
            functionSize += StringMarshaller.SizeOf(destFileName);
            functionSize += BoolMarshaller.SizeOf(overwrite);
            functionSize += MountOperationMonitorMarshaller.SizeOf(resultMonitor);
            
            ByteStream toSend = mConnectionHandler.Allocate(functionSize);
            IntMarshaller.Encode (toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode (toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode (toSend.Writer, (int)FunctionID.MOUNTMANAGEMENT_WRITE_TO_MOUNT, mConnectionHandler);
            IntMarshaller.Encode (toSend.Writer, mountId, mConnectionHandler);
            StringMarshaller.Encode (toSend.Writer, srcFilePath, mConnectionHandler);
            StringMarshaller.Encode (toSend.Writer, destFileName, mConnectionHandler);
            BoolMarshaller.Encode (toSend.Writer, overwrite, mConnectionHandler);
            MountOperationMonitorMarshaller.Encode (toSend.Writer, resultMonitor, mConnectionHandler, mBrokers);

            // Send data and wait response from target
            ByteStream received = mConnectionHandler.Send(toSend, true);            
            mConnectionHandler.Free(received);

            System.GC.KeepAlive(resultMonitor);
            System.GC.KeepAlive(this);
        }

        /// <summary>
        ///  <para>Delete files from a mount.</para>
        /// </summary>
        ///
        /// <param name="mountId"> <para>The ID of the exporter mount.</para></param>
        /// <param name="fileName"> <para>An array of paths relative to the mount
        ///     destination.</para></param>
        public void DeleteFiles(int  mountId, List<String >  fileName, IMountOperationMonitor  resultMonitor) {
            int functionSize = 9;
            functionSize += IntMarshaller.SizeOf(mountId);
            functionSize += StringListMarshaller.SizeOf(fileName);
            functionSize += MountOperationMonitorMarshaller.SizeOf(resultMonitor);
            
            ByteStream toSend = mConnectionHandler.Allocate(functionSize);
            IntMarshaller.Encode (toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode (toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode (toSend.Writer, (int)FunctionID.MOUNTMANAGEMENT_DELETE_FILES, mConnectionHandler);
            IntMarshaller.Encode (toSend.Writer, mountId, mConnectionHandler);
            // The list marshaller takes the brokers argument as well, unlike the single-string
            // marshaller.
            StringListMarshaller.Encode (toSend.Writer, fileName, mConnectionHandler, mBrokers);
            MountOperationMonitorMarshaller.Encode (toSend.Writer, resultMonitor, mConnectionHandler, mBrokers);

            // Send data and wait response from target
            ByteStream received = mConnectionHandler.Send(toSend, true);            
            mConnectionHandler.Free(received);

            System.GC.KeepAlive(resultMonitor);
            System.GC.KeepAlive(this);
        }

    }
}
