/*
 * Serves calls for a local ISessionResult. Receive discards the module byte, reads the function
 * id, and either applies a REMOVE_REF decrement through the connection handler or decodes a
 * SessionResultValue with the brokers and passes it to Instance. Both paths return an empty reply.
 * The reference count tracks how many remote references proxies still hold.
 */
using Ixvera.IFace.Fileexporteri;
using FunctionID = Ixvera.IFace.Fileexporteri.FunctionID;

namespace Ixvera.IFace.Fileexporteri 
{
    internal class SessionResultStub : Ixvera.Proglibs.Ipc2.IStub
    {
        private readonly byte mModuleId;

        private readonly Ixvera.Proglibs.Ipc2.ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Starts at 1 and must stay non-negative after each decrement.
        /// </summary>
        private int mReferenceCount = 1;

        internal SessionResultStub(object key, int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers, ISessionResult instance)
        {
			mModuleId = ch.GetModuleId("fileexporteri");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        internal ISessionResult Instance { get; }

        public int Id { get; }
        public object Key { get; }

        public bool LogCall(int methodId)
        {
            return true;
        }

        public Ixvera.Proglibs.Ipc2.ByteStream Receive(Ixvera.Proglibs.Ipc2.ByteStream data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch)
        {
            Ixvera.Proglibs.Ipc2.ByteStream result = null;
            // Only advances past the module byte; its value is not used here.
            Ixvera.Proglibs.Ipc2.ByteMarshaller.Decode(data.Reader, ch);
            var functionIdValue = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
            FunctionID functionId = (FunctionID)functionIdValue;

            switch (functionId)
            {
                case FunctionID.SESSIONRESULT__REMOVE_REF:
                    {
                        // The amount is whatever total the remote proxy had built up.
                        var amount = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
                        DecreaseReferenceCountLocked(amount);
                        // Empty reply; the request is freed after the amount is read.
                        result = ch.Allocate(0);
                        ch.Free(data);
                    }

                    break;
                case FunctionID.SESSIONRESULT_SESSION_RESULT:
                    {
                        var sessionResult = SessionResultValueMarshaller.Decode(data.Reader, ch, mBrokers);
                        // The request is released before the handler runs, once all input has been
                        // read.
                        ch.Free(data);

                        Instance.SessionResult(sessionResult);
                        var sizeOfRetval = 0;
                        // SessionResult returns void, so the reply is zero-length.
                        result = ch.Allocate(sizeOfRetval);
                    }

                    break;
                default:
                    // Unrecognised ids are fatal; result remains null if Fatal returns.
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
            // For example, count 1 minus amount 1 gives 0; a larger amount fails the assertion.
            mReferenceCount -= amount;
            Ixvera.Proglibs.Dus.Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            // Routed through the connection handler together with the ISessionResult type.
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(Ixvera.IFace.Fileexporteri.ISessionResult));
        }
    }
}
