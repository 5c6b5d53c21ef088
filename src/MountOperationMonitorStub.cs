/*
 * Dispatches IMountOperationMonitor requests arriving on the connection to the local Instance.
 * Receive skips the module id byte and reads the method id. A remove-ref request lowers the
 * reference count by the amount it carries. A finish request decodes a MountOperationResult, frees
 * the request and calls MountOperationFinished; both cases return an empty reply buffer.
 */
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
    internal class MountOperationMonitorStub : IStub
    {
        private readonly byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        private int mReferenceCount = 1;

        internal MountOperationMonitorStub(object key, int id,
                                           ConnectionHandler ch, IInterfaceBrokers brokers,
                                           IMountOperationMonitor instance)
        {
            mModuleId = ch.GetModuleId("fileexporteri");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        internal IMountOperationMonitor Instance { get; }

        public int Id { get; }

        public object Key { get; }

        public bool LogCall(int methodId)
        {
            // Every method id is reported as true, including unknown ones.
            return true;
        }

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream toReturn = null;

            // Read only to advance past the module id byte.
            ByteMarshaller.Decode(data.Reader, ch);
            int methodIdInt = IntMarshaller.Decode(data.Reader, ch);
            FunctionID methodId = (FunctionID)methodIdInt;

            switch (methodId)
            {
                case FunctionID.MOUNTOPERATIONMONITOR__REMOVE_REF:
                {
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(amount);
                    toReturn = ch.Allocate(0);
                    ch.Free(data);
                    break;
                }
                case FunctionID.MOUNTOPERATIONMONITOR_MOUNT_OPERATION_FINISHED:
                {
                    MountOperationResult result = MountOperationResultMarshaller.Decode(data.Reader, ch);
                    // Freed before Instance runs, since the result has already been decoded out of
                    // it.
                    ch.Free(data);

                    /* let's make the call */
                    Instance.MountOperationFinished(result);
                    /* end of the call */

                    int __resSize = 0;
                    toReturn = ch.Allocate(__resSize);
                    break;
                }
                default:
                    // Any method id other than the two above ends in Dus.Fatal.
                    Dus.Fatal("Unsupported method: " + methodIdInt);
                    break;
            }

            return toReturn;
        }

        public void IncreaseReferenceCount()
        {
            mReferenceCount++;
        }

        public int DecreaseReferenceCount(int amount)
        {
            // For example, a count of 2 lowered by 2 returns 0; a result below 0 fails the
            // assertion.
            mReferenceCount -= amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            // Routes the decrease through the ConnectionHandler with this stub and its interface
            // type, rather than changing mReferenceCount directly.
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IMountOperationMonitor));
        }
    }
}
