/*
 * Receives IMountNotifications requests from the connection and runs them on the local Instance.
 * Receive skips the module id byte and reads the method id. It then decodes that method's
 * arguments in the order the proxy encoded them, frees the request buffer, calls Instance and
 * returns an empty reply buffer. IncreaseReferenceCount raises the stub's reference count, and a
 * remove-ref request lowers it through the ConnectionHandler by the amount the proxy sends.
 */
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
    internal class MountNotificationsStub : IStub
    {
        private readonly byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Starts at 1 for the reference that exists once the stub is created.
        /// </summary>
        private int mReferenceCount = 1;

        internal MountNotificationsStub(object key, int id,
                                        ConnectionHandler ch, IInterfaceBrokers brokers,
                                        IMountNotifications instance)
        {
            mModuleId = ch.GetModuleId("fileexporteri");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        internal IMountNotifications Instance { get; }

        public int Id { get; }

        public object Key { get; }

        /// <summary>
        /// Returns false only for MountAdded and MountUpdated, and true for every other method id,
        /// including remove-ref and unknown ids.
        /// </summary>
        public bool LogCall(int methodId)
        {
            bool result = true;
            FunctionID methodIdEnum = (FunctionID)methodId;
            switch (methodIdEnum)
            {
                case FunctionID.MOUNTNOTIFICATIONS_MOUNT_ADDED:
                {
                    result = false;
                    break;
                }
                case FunctionID.MOUNTNOTIFICATIONS_MOUNT_UPDATED:
                {
                    result = false;
                    break;
                }
                default:
                    result = true;
                    break;
            }
            return result;
        }

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream toReturn = null;

            // The module id byte is read only to advance past it; its value is not checked.
            ByteMarshaller.Decode(data.Reader, ch);
            int methodIdInt = IntMarshaller.Decode(data.Reader, ch);
            FunctionID methodId = (FunctionID)methodIdInt;

            switch (methodId)
            {
                // Remove-ref carries the count the proxy accumulated; the reply is an empty
                // buffer.
                case FunctionID.MOUNTNOTIFICATIONS__REMOVE_REF:
                {
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(amount);
                    toReturn = ch.Allocate(0);
                    ch.Free(data);
                    break;
                }
                case FunctionID.MOUNTNOTIFICATIONS_MOUNT_ADDED:
                {
                    int mountId = IntMarshaller.Decode(data.Reader, ch);
                    MountAttributes mount = MountAttributesMarshaller.Decode(data.Reader, ch, mBrokers);
                    bool isValid = BoolMarshaller.Decode(data.Reader, ch);
                    // The request buffer is freed once all arguments are decoded and before
                    // Instance runs, so it is not held during the call.
                    ch.Free(data);

                    /* let's make the call */
                    Instance.MountAdded(mountId, mount, isValid);
                    /* end of the call */

                    int __resSize = 0;
                    toReturn = ch.Allocate(__resSize);
                    break;
                }
                case FunctionID.MOUNTNOTIFICATIONS_MOUNT_UPDATED:
                {
                    int mountId = IntMarshaller.Decode(data.Reader, ch);
                    MountAttributes mount = MountAttributesMarshaller.Decode(data.Reader, ch, mBrokers);
                    bool isValid = BoolMarshaller.Decode(data.Reader, ch);
                    ch.Free(data);

                    /* let's make the call */
                    Instance.MountUpdated(mountId, mount, isValid);
                    /* end of the call */

                    int __resSize = 0;
                    toReturn = ch.Allocate(__resSize);
                    break;
                }
                case FunctionID.MOUNTNOTIFICATIONS_MOUNT_REMOVED:
                {
                    int mountId = IntMarshaller.Decode(data.Reader, ch);
                    ch.Free(data);

                    /* let's make the call */
                    Instance.MountRemoved(mountId);
                    /* end of the call */

                    int __resSize = 0;
                    toReturn = ch.Allocate(__resSize);
                    break;
                }
                default:
                    // An id not listed above ends in Dus.Fatal, and no arguments are read for it.
                    Dus.Fatal("Unsupported method: " + methodIdInt);
                    break;
            }

            return toReturn;
        }

        public void IncreaseReferenceCount()
        {
            mReferenceCount++;
        }

        /// <summary>
        /// Subtracts the amount and returns what remains; for example, a count of 3 with amount 3
        /// gives 0, and going below 0 trips the assertion.
        /// </summary>
        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount -= amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            // Hands the decrease to the ConnectionHandler together with this stub and its
            // interface type, instead of changing mReferenceCount here.
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IMountNotifications));
        }
    }
}
