/*
 * Receives calls for a local IFtpReplyHandler. Receive skips the module byte and switches on the
 * function id. It then either lowers the reference count for REMOVE_REF or decodes an
 * FtpResultValue and passes it to Instance, and it returns an empty reply in both cases. Reference
 * count changes from remote releases go through the connection handler along with the interface
 * type.
 */
using Ixvera.IFace.Fileexporteri;
using FunctionID = Ixvera.IFace.Fileexporteri.FunctionID;

namespace Ixvera.IFace.Fileexporteri 
{
    internal class FtpReplyHandlerStub : Ixvera.Proglibs.Ipc2.IStub
    {
        private readonly byte mModuleId;

        private readonly Ixvera.Proglibs.Ipc2.ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Starts at 1; it is raised one at a time and lowered by the amounts proxies send, and it
        /// must stay non-negative.
        /// </summary>
        private int mReferenceCount = 1;

        internal FtpReplyHandlerStub(object key, int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers, IFtpReplyHandler instance)
        {
			mModuleId = ch.GetModuleId("fileexporteri");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        internal IFtpReplyHandler Instance { get; }

        public int Id { get; }
        public object Key { get; }

        public bool LogCall(int methodId)
        {
            return true;
        }

        public Ixvera.Proglibs.Ipc2.ByteStream Receive(Ixvera.Proglibs.Ipc2.ByteStream data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch)
        {
            Ixvera.Proglibs.Ipc2.ByteStream result = null;
            // The module byte precedes the function id and is only consumed here.
            Ixvera.Proglibs.Ipc2.ByteMarshaller.Decode(data.Reader, ch);
            var functionIdValue = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
            FunctionID functionId = (FunctionID)functionIdValue;

            switch (functionId)
            {
                case FunctionID.FTPREPLYHANDLER__REMOVE_REF:
                    {
                        // Amount comes from the proxy's accumulated count, so one message can drop
                        // several references.
                        var amount = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
                        DecreaseReferenceCountLocked(amount);
                        // The reply is empty; the request buffer is freed after the amount is
                        // read.
                        result = ch.Allocate(0);
                        ch.Free(data);
                    }

                    break;
                case FunctionID.FTPREPLYHANDLER_FTP_RESULT:
                    {
                        var ftpResult = FtpResultValueMarshaller.Decode(data.Reader, ch);
                        // Freed before calling the handler, so the buffer is not held while user
                        // code runs.
                        ch.Free(data);

                        Instance.FtpResult(ftpResult);
                        var sizeOfRetval = 0;
                        // Void method, so a zero-length reply is allocated.
                        result = ch.Allocate(sizeOfRetval);
                    }

                    break;
                default:
                    // Any other function id is fatal; result stays null if Fatal returns.
                    Ixvera.Proglibs.Dus.Dus.Fatal("Unsupported method: " + functionIdValue);
                    break;
            }

            return result;
        }

        public void IncreaseReferenceCount()
        {
            ++mReferenceCount;
        }

        public int DecreaseReferenceCount(int amount)
        {
            // For example, count 3 minus amount 1 leaves 2; going below zero fails the assertion.
            mReferenceCount -= amount;
            Ixvera.Proglibs.Dus.Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            // Routed through the connection handler with IFtpReplyHandler as the type instead of
            // calling DecreaseReferenceCount directly.
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(Ixvera.IFace.Fileexporteri.IFtpReplyHandler));
        }
    }
}
