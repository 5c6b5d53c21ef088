/*
 * Executes ISourceAccessSession requests received on the connection against the local Instance.
 * Receive skips the module id byte, reads the method id and handles three cases. Remove-ref lowers
 * the stub's count through the ConnectionHandler. Add-file decodes one SourceAccessFileAttributes
 * and passes it to AddFile, and abort-session has no arguments and calls AbortSession. Each
 * handled case frees the request buffer and returns an empty reply buffer.
 */
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
    internal class SourceAccessSessionStub : IStub
    {
        private readonly byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Starts at 1; IncreaseReferenceCount raises it and remove-ref requests lower it.
        /// </summary>
        private int mReferenceCount = 1;

        internal SourceAccessSessionStub(object key, int id,
                                         ConnectionHandler ch, IInterfaceBrokers brokers,
                                         ISourceAccessSession instance)
        {
            mModuleId = ch.GetModuleId("fileexporteri");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        internal ISourceAccessSession Instance { get; }

        public int Id { get; }

        public object Key { get; }

        public bool LogCall(int methodId)
        {
            // Returns true for every method id.
            return true;
        }

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream toReturn = null;

            ByteMarshaller.Decode(data.Reader, ch);
            int methodIdInt = IntMarshaller.Decode(data.Reader, ch);
            FunctionID methodId = (FunctionID)methodIdInt;

            switch (methodId)
            {
                case FunctionID.SOURCEACCESSSESSION__REMOVE_REF:
                {
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(amount);
                    toReturn = ch.Allocate(0);
                    ch.Free(data);
                    break;
                }
                case FunctionID.SOURCEACCESSSESSION_ADD_FILE:
                {
                    // Decoded with mBrokers, the only place this stub uses the brokers.
                    SourceAccessFileAttributes file = SourceAccessFileAttributesMarshaller.Decode(data.Reader, ch, mBrokers);
                    ch.Free(data);

                    /* let's make the call */
                    Instance.AddFile(file);
                    /* end of the call */

                    int __resSize = 0;
                    toReturn = ch.Allocate(__resSize);
                    break;
                }
                case FunctionID.SOURCEACCESSSESSION_ABORT_SESSION:
                {
                    // Abort carries no arguments, so the request is freed right after the method
                    // id is read.
                    ch.Free(data);

                    /* let's make the call */
                    Instance.AbortSession();
                    /* end of the call */

                    int __resSize = 0;
                    toReturn = ch.Allocate(__resSize);
                    break;
                }
                default:
                    // Method ids other than the three above end in Dus.Fatal.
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
            // Returns the remaining count; for example, 1 lowered by 1 gives 0, and a negative
            // result fails the assertion.
            mReferenceCount -= amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            // The decrease goes through the ConnectionHandler together with this stub and the
            // ISourceAccessSession type.
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(ISourceAccessSession));
        }
    }
}
