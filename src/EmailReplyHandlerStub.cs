/*
 * Serves calls for a local IEmailReplyHandler. Receive reads the module byte and function id,
 * decodes any argument, frees the request, invokes Instance and returns an empty reply buffer. The
 * stub also keeps a reference count that proxies on the other side lower through REMOVE_REF
 * messages, and those decrements are routed through the connection handler.
 */
using Ixvera.IFace.Fileexporteri;
using FunctionID = Ixvera.IFace.Fileexporteri.FunctionID;

namespace Ixvera.IFace.Fileexporteri 
{
    internal class EmailReplyHandlerStub : Ixvera.Proglibs.Ipc2.IStub
    {
        private readonly byte mModuleId;

        private readonly Ixvera.Proglibs.Ipc2.ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Starts at 1 and must never go below zero; DecreaseReferenceCount asserts this.
        /// </summary>
        private int mReferenceCount = 1;

        internal EmailReplyHandlerStub(object key, int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers, IEmailReplyHandler instance)
        {
			mModuleId = ch.GetModuleId("fileexporteri");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        internal IEmailReplyHandler Instance { get; }

        public int Id { get; }
        public object Key { get; }

        public bool LogCall(int methodId)
        {
            return true;
        }

        public Ixvera.Proglibs.Ipc2.ByteStream Receive(Ixvera.Proglibs.Ipc2.ByteStream data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch)
        {
            Ixvera.Proglibs.Ipc2.ByteStream result = null;
            // The module byte is read only to move the reader forward; its value is not checked
            // here.
            Ixvera.Proglibs.Ipc2.ByteMarshaller.Decode(data.Reader, ch);
            var functionIdValue = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
            FunctionID functionId = (FunctionID)functionIdValue;

            switch (functionId)
            {
                case FunctionID.EMAILREPLYHANDLER__REMOVE_REF:
                    {
                        // The amount is the total the remote proxy built up, not always 1.
                        var amount = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
                        DecreaseReferenceCountLocked(amount);
                        // REMOVE_REF answers with an empty reply, and the request is freed once
                        // the amount has been read.
                        result = ch.Allocate(0);
                        ch.Free(data);
                    }

                    break;
                case FunctionID.EMAILREPLYHANDLER_EMAIL_RESULT:
                    {
                        var emailResult = EmailResultValueMarshaller.Decode(data.Reader, ch);
                        // The request is freed as soon as the argument is decoded, so it is not
                        // held while the handler runs.
                        ch.Free(data);

                        Instance.EmailResult(emailResult);
                        var sizeOfRetval = 0;
                        // EmailResult returns nothing, so the reply has no payload.
                        result = ch.Allocate(sizeOfRetval);
                    }

                    break;
                default:
                    // Unknown function ids are fatal; if Fatal returns, the method returns a null
                    // result.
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
            // For example, count 2 and amount 2 leave 0, while amount 3 would give -1 and trip the
            // assertion.
            mReferenceCount -= amount;
            Ixvera.Proglibs.Dus.Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            // Passes this stub and its interface type to the connection handler instead of
            // changing the count directly.
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(Ixvera.IFace.Fileexporteri.IEmailReplyHandler));
        }
    }
}
