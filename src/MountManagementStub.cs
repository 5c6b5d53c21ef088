/*
 * Receives calls made on an IMountManagement, decodes their arguments and invokes the instance,
 * acting as the receiving side of MountManagementProxy. Receive reads the module byte and the
 * method id, then decodes arguments in the same order the proxy encodes them, frees the request
 * and calls Instance. Every handled method answers with a zero-length message. A remove-reference
 * message carries the proxy's accumulated count. The stub passes that count to the connection
 * handler, and DecreaseReferenceCount subtracts it. LogCall reports, per method id, whether a call
 * needs logging.
 */
using System;
using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Fileexporteri {
    ///<summary>
    /// C# stub class for interface MountManagement.
    ///     
    /// This class implements calling methods of interface MountManagement in C# implementation.
    ///</summary>
    internal class MountManagementStub : IStub
    {
        /// <summary>
        /// The implementation that each decoded call is forwarded to; it is set once in the
        /// constructor.
        /// </summary>
        internal IMountManagement Instance { get; }
        public int Id { get; }
        public Object Key { get; }
        /// <summary>
        /// Starts at 1 for the reference that created the stub; DecreaseReferenceCount asserts it
        /// never goes below zero.
        /// </summary>
        private int mReferenceCount = 1;
        private readonly byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;

        internal MountManagementStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IMountManagement instance) 
        {
            mModuleId = ch.GetModuleId("fileexporteri");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        /// <summary>
        /// Returns false only for ADD_MOUNT and UPDATE_MOUNT, the two calls MountManagementProxy
        /// sends without waiting for a reply; every other id, unknown ones included, returns true.
        /// </summary>
        public bool LogCall(int methodId) 
        { 
            bool needsLogging = true;

            FunctionID id = (FunctionID)methodId;
            switch (id)
            {
                case FunctionID.MOUNTMANAGEMENT_ADD_MOUNT:
                    needsLogging = false; break;
                case FunctionID.MOUNTMANAGEMENT_UPDATE_MOUNT:
                    needsLogging = false; break;
                default:
                    needsLogging = true; break;
            }
            return needsLogging;
        }

        /// <summary>
        /// Nothing reads the stub id here, so data must already be positioned at the module byte
        /// that the proxy writes right after the stub id.
        /// </summary>
        public ByteStream Receive(ByteStream data, ConnectionHandler ch) 
        {
            ByteStream returnMessage = null;
            ByteMarshaller.Decode(data.Reader, ch);     // Module ID
            int methodId = IntMarshaller.Decode(data.Reader, ch);
            FunctionID id = (FunctionID)methodId;
            switch (id)
            {
                case FunctionID.MOUNTMANAGEMENT__REMOVE_REF:
                {
                    // The value is the proxy's whole mReferenceCount rather than 1; for example, a
                    // proxy whose count reached 3 sends 3, which drops a stub count of 3 to 0.
                    int mountManagementProxyReferenceCount = IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(mountManagementProxyReferenceCount);

                    // The proxy waits for this empty reply in ReleaseReferences before it removes
                    // its own entry from the connection handler.
                    returnMessage = ch.Allocate(0);
                    ch.Free(data);
                    break;
                }
                case FunctionID.MOUNTMANAGEMENT_SUBSCRIBE:
                {
                    String clientName = StringMarshaller.Decode(data.Reader, ch);
                    IMountNotifications observer = MountNotificationsMarshaller.Decode(data.Reader, ch, mBrokers);
                    // Each case frees data only after all its arguments are decoded and before
                    // Instance runs, so nothing may read from data after its Free call.
                    ch.Free(data);
                    Instance.Subscribe(clientName, observer);

                    // Empty response
                    int responseLength = 0;
                    returnMessage = ch.Allocate(responseLength);
                    break;
                }
                case FunctionID.MOUNTMANAGEMENT_UNSUBSCRIBE:
                {
                    IMountNotifications observer = MountNotificationsMarshaller.Decode(data.Reader, ch, mBrokers);
                    ch.Free(data);
                    Instance.Unsubscribe(observer);

                    // Empty response
                    int responseLength = 0;
                    returnMessage = ch.Allocate(responseLength);
                    break;
                }
                case FunctionID.MOUNTMANAGEMENT_ENABLE_MOUNTS:
                {
                    MountType type = MountTypeMarshaller.Decode(data.Reader, ch);
                    ch.Free(data);
                    Instance.EnableMounts(type);

                    // Empty response
                    int responseLength = 0;
                    returnMessage = ch.Allocate(responseLength);
                    break;
                }
                // A reply is allocated here even though the proxy sends this call, and
                // UPDATE_MOUNT, without waiting for one.
                case FunctionID.MOUNTMANAGEMENT_ADD_MOUNT:
                {
                    MountAttributes mount = MountAttributesMarshaller.Decode(data.Reader, ch, mBrokers);
                    IMountOperationMonitor resultMonitor = MountOperationMonitorMarshaller.Decode(data.Reader, ch, mBrokers);
                    ch.Free(data);
                    Instance.AddMount(mount, resultMonitor);

                    // Empty response
                    int responseLength = 0;
                    returnMessage = ch.Allocate(responseLength);
                    break;
                }
                case FunctionID.MOUNTMANAGEMENT_UPDATE_MOUNT:
                {
                    int mountId = IntMarshaller.Decode(data.Reader, ch);
                    MountAttributes mount = MountAttributesMarshaller.Decode(data.Reader, ch, mBrokers);
                    IMountOperationMonitor resultMonitor = MountOperationMonitorMarshaller.Decode(data.Reader, ch, mBrokers);
                    ch.Free(data);
                    Instance.UpdateMount(mountId, mount, resultMonitor);

                    // Empty response
                    int responseLength = 0;
                    returnMessage = ch.Allocate(responseLength);
                    break;
                }
                case FunctionID.MOUNTMANAGEMENT_DELETE_MOUNT:
                {
                    int mountId = IntMarshaller.Decode(data.Reader, ch);
                    IMountOperationMonitor resultMonitor = MountOperationMonitorMarshaller.Decode(data.Reader, ch, mBrokers);
                    ch.Free(data);
                    Instance.DeleteMount(mountId, resultMonitor);

                    // Empty response
                    int responseLength = 0;
                    returnMessage = ch.Allocate(responseLength);
                    break;
                }
                // The decode order mountId, srcFilePath, destFileName, overwrite, resultMonitor
                // must match the order WriteToMount encodes; one field out of place would misread
                // every field after it.
                case FunctionID.MOUNTMANAGEMENT_WRITE_TO_MOUNT:
                {
                    int mountId = IntMarshaller.Decode(data.Reader, ch);
                    String srcFilePath = StringMarshaller.Decode(data.Reader, ch);
                    String destFileName = StringMarshaller.Decode(data.Reader, ch);
                    bool overwrite = BoolMarshaller.Decode(data.Reader, ch);
                    IMountOperationMonitor resultMonitor = MountOperationMonitorMarshaller.Decode(data.Reader, ch, mBrokers);
                    ch.Free(data);
                    Instance.WriteToMount(mountId, srcFilePath, destFileName, overwrite, resultMonitor);

                    // Empty response
                    int responseLength = 0;
                    returnMessage = ch.Allocate(responseLength);
                    break;
                }
                case FunctionID.MOUNTMANAGEMENT_DELETE_FILES:
                {
                    int mountId = IntMarshaller.Decode(data.Reader, ch);
                    List<String> fileName = StringListMarshaller.Decode(data.Reader, ch, mBrokers);
                    IMountOperationMonitor resultMonitor = MountOperationMonitorMarshaller.Decode(data.Reader, ch, mBrokers);
                    ch.Free(data);
                    Instance.DeleteFiles(mountId, fileName, resultMonitor);

                    // Empty response
                    int responseLength = 0;
                    returnMessage = ch.Allocate(responseLength);
                    break;
                }
                default:
                    // If Fatal returns, returnMessage stays null and that null is what Receive
                    // returns.
                    Ixvera.Proglibs.Dus.Dus.Fatal("Unsupported method: " + methodId);
                    break;
            }
            return returnMessage;
        }
        public void IncreaseReferenceCount() {
            mReferenceCount++;
        }
        /// <summary>
        /// Subtracts the whole amount at once and returns the new count; a count of 3 minus an
        /// amount of 2 returns 1.
        /// </summary>
        public int DecreaseReferenceCount(int amount) {
            mReferenceCount -= amount;

            Ixvera.Proglibs.Dus.Dus.Assert(mReferenceCount >= 0, "Negative reference count");

            return mReferenceCount;
        }
        /// <summary>
        /// Rather than changing mReferenceCount directly, this passes the stub, the amount and the
        /// IMountManagement type to the connection handler.
        /// </summary>
        private void DecreaseReferenceCountLocked(int amount) {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IMountManagement));
        }
    }
}
