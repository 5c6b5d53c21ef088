/*
 * Dispatches incoming calls to a local IServerSession. Receive reads the module byte and function
 * id and decodes each call's arguments in the order the caller wrote them. It then frees the
 * request, invokes Instance and, where the method returns something, sizes and encodes the result
 * into a newly allocated reply. Handler arguments such as email, FTP and session-result handlers
 * are decoded through their marshallers, which yield proxies on the server side and local
 * instances on the client side. REMOVE_REF messages lower the stub's reference count through the
 * connection handler.
 */
using FunctionID = Ixvera.IFace.Fileexporteri.FunctionID;
using Ixvera.IFace.Fileexporteri;

namespace Ixvera.IFace.Fileexporteri
{
    internal class ServerSessionStub : Ixvera.Proglibs.Ipc2.IStub
    {
        private readonly byte mModuleId;

        private readonly Ixvera.Proglibs.Ipc2.ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Starts at 1; REMOVE_REF subtracts the amount a proxy sends, and the count must not fall
        /// below zero.
        /// </summary>
        private int mReferenceCount = 1;

        internal ServerSessionStub(object key, int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers, IServerSession instance)
        {
			mModuleId = ch.GetModuleId("fileexporteri");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        internal IServerSession Instance { get; }

        public int Id { get; }
        public object Key { get; }

        public bool LogCall(int methodId)
        {
            // LogCall returns false only for SERVERSESSION_SEND_EMAIL_REQUEST; every other method
            // id, including unknown ones, yields true.
            var retval = true;
            FunctionID functionId = (FunctionID)methodId;

            if (functionId == FunctionID.SERVERSESSION_SEND_EMAIL_REQUEST)
            {
                retval = false;
            }
            else
            {
                retval = true;
            }

            return retval;
        }

        public Ixvera.Proglibs.Ipc2.ByteStream Receive(Ixvera.Proglibs.Ipc2.ByteStream data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch)
        {
            Ixvera.Proglibs.Ipc2.ByteStream result = null;
            // The module byte is consumed only to reach the function id that follows it.
            Ixvera.Proglibs.Ipc2.ByteMarshaller.Decode(data.Reader, ch);
            var functionIdValue = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
            FunctionID functionId = (FunctionID)functionIdValue;

            switch (functionId)
            {
                case FunctionID.SERVERSESSION__REMOVE_REF:
                    {
                        // Amount is the total reference count a proxy sends when it is released.
                        var amount = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
                        DecreaseReferenceCountLocked(amount);
                        // REMOVE_REF answers with an empty reply, and the request is freed after
                        // that.
                        result = ch.Allocate(0);
                        ch.Free(data);
                    }

                    break;
                case FunctionID.SERVERSESSION_UNREGISTER:
                    {
                        // Unregister takes no arguments, so the request is freed immediately.
                        ch.Free(data);

                        Instance.Unregister();
                        
                        var sizeOfRetval = 0;
                        result = ch.Allocate(sizeOfRetval);
                    }

                    break;
                case FunctionID.SERVERSESSION_GET_MOUNT_MANAGEMENT:
                    {
                        ch.Free(data);

                        var retval = Instance.GetMountManagement();
                        var sizeOfRetval = 0;
                        // The reply is sized with MountManagementMarshaller.SizeOf and then filled
                        // by Encode; the two must agree on the byte count.
                        sizeOfRetval += MountManagementMarshaller.SizeOf(retval);
                        result = ch.Allocate(sizeOfRetval);
                        MountManagementMarshaller.Encode(result.Writer, retval, ch, mBrokers);
                    }

                    break;
                case FunctionID.SERVERSESSION_SEND_EMAIL_REQUEST:
                    {
                        // Content is decoded first and the reply handler second, matching the
                        // caller's write order; reading them in another order would misread the
                        // stream.
                        var emailContent = EmailContentMarshaller.Decode(data.Reader, ch, mBrokers);
                        // On the server this yields a proxy, so calls the session makes on the
                        // handler go back over the connection.
                        var emailReplyReceiver = EmailReplyHandlerMarshaller.Decode(data.Reader, ch, mBrokers);
                        // Freed only after every argument is decoded, because all the decoders
                        // read from this stream.
                        ch.Free(data);

                        Instance.SendEmailRequest(emailContent, emailReplyReceiver);
                        
                        var sizeOfRetval = 0;
                        result = ch.Allocate(sizeOfRetval);
                    }

                    break;
                case FunctionID.SERVERSESSION_TEST_EMAIL_SERVER:
                    {
                        // The email server test carries only a reply handler and no content.
                        var emailReplyReceiver = EmailReplyHandlerMarshaller.Decode(data.Reader, ch, mBrokers);
                        ch.Free(data);

                        Instance.TestEmailServer(emailReplyReceiver);
                        
                        var sizeOfRetval = 0;
                        result = ch.Allocate(sizeOfRetval);
                    }

                    break;
                case FunctionID.SERVERSESSION_SEND_FTP_REQUEST:
                    {
                        // Content first, then the reply handler, in the same order as the email
                        // request.
                        var ftpContent = FtpContentMarshaller.Decode(data.Reader, ch, mBrokers);
                        var ftpReplyReceiver = FtpReplyHandlerMarshaller.Decode(data.Reader, ch, mBrokers);
                        ch.Free(data);

                        Instance.SendFtpRequest(ftpContent, ftpReplyReceiver);
                        
                        var sizeOfRetval = 0;
                        result = ch.Allocate(sizeOfRetval);
                    }

                    break;
                case FunctionID.SERVERSESSION_TEST_FTP_SERVER:
                    {
                        // Like the email test, this carries only the handler.
                        var ftpReplyReceiver = FtpReplyHandlerMarshaller.Decode(data.Reader, ch, mBrokers);
                        ch.Free(data);

                        Instance.TestFtpServer(ftpReplyReceiver);
                        
                        var sizeOfRetval = 0;
                        result = ch.Allocate(sizeOfRetval);
                    }

                    break;
                case FunctionID.SERVERSESSION_TEST_WEBDAV_SERVER:
                    {
                        // Unlike the email and FTP tests, the WebDAV test sends content as well as
                        // a reply handler.
                        var webdavContent = WebdavContentMarshaller.Decode(data.Reader, ch, mBrokers);
                        var webdavReplyReceiver = WebdavReplyHandlerMarshaller.Decode(data.Reader, ch, mBrokers);
                        ch.Free(data);

                        Instance.TestWebdavServer(webdavContent, webdavReplyReceiver);
                        
                        var sizeOfRetval = 0;
                        result = ch.Allocate(sizeOfRetval);
                    }

                    break;
                case FunctionID.SERVERSESSION_SEND_WEBDAV_REQUEST:
                    {
                        // Same argument order as the WebDAV test: content, then reply handler.
                        var webdavContent = WebdavContentMarshaller.Decode(data.Reader, ch, mBrokers);
                        var webdavReplyReceiver = WebdavReplyHandlerMarshaller.Decode(data.Reader, ch, mBrokers);
                        ch.Free(data);

                        Instance.SendWebdavRequest(webdavContent, webdavReplyReceiver);
                        
                        var sizeOfRetval = 0;
                        result = ch.Allocate(sizeOfRetval);
                    }

                    break;
                case FunctionID.SERVERSESSION_NEW_FORWARD_SESSION:
                    {
                        // Three arguments in fixed order: settings, notify handler, then result
                        // handler; each decoder advances the same reader.
                        var forwardSessionSetting = ForwardSessionSettingMarshaller.Decode(data.Reader, ch, mBrokers);
                        var sessionNotifyHandler = SessionNotifyMarshaller.Decode(data.Reader, ch, mBrokers);
                        var sessionResult = SessionResultMarshaller.Decode(data.Reader, ch, mBrokers);
                        ch.Free(data);

                        var retval = Instance.NewForwardSession(forwardSessionSetting, sessionNotifyHandler, sessionResult);
                        var sizeOfRetval = 0;
                        // The reply buffer is sized by ForwardSessionMarshaller.SizeOf before
                        // Encode writes the returned session into it.
                        sizeOfRetval += ForwardSessionMarshaller.SizeOf(retval);
                        result = ch.Allocate(sizeOfRetval);
                        ForwardSessionMarshaller.Encode(result.Writer, retval, ch, mBrokers);
                    }

                    break;
                case FunctionID.SERVERSESSION_NEW_SOURCE_ACCESS_SESSION:
                    {
                        // Decoded in the same settings, notify, result order as NewForwardSession.
                        var sourceAccessSessionSetting = SourceAccessSessionSettingMarshaller.Decode(data.Reader, ch, mBrokers);
                        var sessionNotifyHandler = SessionNotifyMarshaller.Decode(data.Reader, ch, mBrokers);
                        var sessionResult = SessionResultMarshaller.Decode(data.Reader, ch, mBrokers);
                        ch.Free(data);

                        var retval = Instance.NewSourceAccessSession(sourceAccessSessionSetting, sessionNotifyHandler, sessionResult);
                        var sizeOfRetval = 0;
                        // Sizing before allocation means the reply buffer holds exactly what
                        // SourceAccessSessionMarshaller.Encode writes.
                        sizeOfRetval += SourceAccessSessionMarshaller.SizeOf(retval);
                        result = ch.Allocate(sizeOfRetval);
                        SourceAccessSessionMarshaller.Encode(result.Writer, retval, ch, mBrokers);
                    }

                    break;
                default:
                    // Unknown ids are fatal; if Fatal returns, the result is null.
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
            // For example, count 4 and amount 1 leave 3, while amount 5 would trip the
            // negative-count assertion.
            mReferenceCount -= amount;
            Ixvera.Proglibs.Dus.Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            // Decrements go through the connection handler with the IServerSession type rather
            // than straight to DecreaseReferenceCount.
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(Ixvera.IFace.Fileexporteri.IServerSession));
        }
    }
}
