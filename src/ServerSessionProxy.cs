using System; //BCL
using System.Collections.Generic; //BCL
using System.Linq; //BCL
using Ixvera.Proglibs.Dus; //DUS

namespace Ixvera.IFace.Fileexporteri
{

	internal class ServerSessionProxy : IServerSession, Ixvera.Proglibs.Ipc2.IProxy
	{
		/// <summary>
		/// This flag is set once references have been returned, so the finalizer does not send a
		/// second remove-ref.
		/// </summary>
		private bool mDisposed = false;
		private Ixvera.Proglibs.Ipc2.ConnectionHandler mConnectionHandler;
		private readonly IInterfaceBrokers mBrokers;
		/// <summary>
		/// It is looked up once by module name in the constructor and written as the second header
		/// field of every request.
		/// </summary>
		private byte mModuleId;

		public int StubId { get; }

		/// <summary>
		/// It starts at one for the reference that created the proxy, and each
		/// IncreaseReferenceCount adds one. ReleaseReferences hands back the whole total at once:
		/// two increases send 3.
		/// </summary>
		private int mReferenceCount = 1;

		internal ServerSessionProxy(int stubId, Ixvera.Proglibs.Ipc2.ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
		{
			StubId = stubId;
			mConnectionHandler = connectionHandler;
			mBrokers = brokers;
			mModuleId = mConnectionHandler.GetModuleId("fileexporteri");
		}

		~ServerSessionProxy()
		{
			// The body is wrapped because an exception escaping a finalizer ends the process in
			// .NET, so any failure while releasing is ignored.
			try
			{
				if (!mDisposed)
					ReleaseReferences();
			}
			catch (System.Exception)
			{
			}
		}

		public void ReleaseReferences()
		{
			// The flag is marked before sending, so a later finalizer run skips the release even
			// if Send throws.
			mDisposed = true;

			// Without a connection no message is sent, but the removal below still runs.
			if (mConnectionHandler.IsConnected)
			{
				// 13 bytes: the 9-byte header plus one int32 carrying the reference count.
				Ixvera.Proglibs.Ipc2.ByteStream request = mConnectionHandler.Allocate(13);
				Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, StubId, mConnectionHandler);
				Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(request.Writer, mModuleId, mConnectionHandler);
				Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, (int)FunctionID.SERVERSESSION__REMOVE_REF, mConnectionHandler);
				Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, mReferenceCount, mConnectionHandler);
				Ixvera.Proglibs.Ipc2.ByteStream answer = mConnectionHandler.Send(request);
				mConnectionHandler.Free(answer);
			}

			// This runs on both paths, so the proxy is removed from its handler even when the
			// message could not be sent.
			mConnectionHandler.RemoveProxy(StubId);
		}

		public void IncreaseReferenceCount()
		{
			// The lock keeps concurrent increments from being lost before ReleaseReferences reads
			// the total.
			lock (this)
			{
				mReferenceCount++;
			}
		}

		public void Unregister()
		{
			// A call without arguments needs only the header: stub id (4), module id (1) and
			// function id (4).
			int size = 9;
			Ixvera.Proglibs.Ipc2.ByteStream request = mConnectionHandler.Allocate(size);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, StubId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(request.Writer, mModuleId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, (int)FunctionID.SERVERSESSION_UNREGISTER, mConnectionHandler);

			Ixvera.Proglibs.Ipc2.ByteStream answer = mConnectionHandler.Send(request);
			mConnectionHandler.Free(answer);
			// This keeps the proxy reachable until the answer has come back, so its finalizer
			// cannot release the references in the middle of the call.
			GC.KeepAlive(this);
		}

		public IMountManagement GetMountManagement()
		{
			int size = 9;
			Ixvera.Proglibs.Ipc2.ByteStream request = mConnectionHandler.Allocate(size);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, StubId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(request.Writer, mModuleId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, (int)FunctionID.SERVERSESSION_GET_MOUNT_MANAGEMENT, mConnectionHandler);

			Ixvera.Proglibs.Ipc2.ByteStream answer = mConnectionHandler.Send(request);
			// Calls with a result assert that an answer arrived before reading from it, while void
			// calls only free whatever Send returned.
			Ixvera.Proglibs.Dus.Dus.Assert(answer != null, "The connection was lost unexpectedly during method call but 'ServerSession.GetMountManagement' has a return value or out params!");
			// The result is decoded before Free because the reader belongs to the answer buffer.
			IMountManagement returnValue = MountManagementMarshaller.Decode(answer.Reader, mConnectionHandler, mBrokers);
			mConnectionHandler.Free(answer);
			GC.KeepAlive(this);
			return returnValue;
		}

		public void SendEmailRequest(EmailContent email, IEmailReplyHandler replyHandler)
		{
			int size = 9;
			// Each argument's marshaller reports its size so the buffer fits header and payload.
			// The encode order below must match the order the receiving side decodes them.
			size += EmailContentMarshaller.SizeOf(email);
			size += EmailReplyHandlerMarshaller.SizeOf(replyHandler);
			Ixvera.Proglibs.Ipc2.ByteStream request = mConnectionHandler.Allocate(size);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, StubId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(request.Writer, mModuleId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, (int)FunctionID.SERVERSESSION_SEND_EMAIL_REQUEST, mConnectionHandler);
			EmailContentMarshaller.Encode(request.Writer, email, mConnectionHandler, mBrokers);
			EmailReplyHandlerMarshaller.Encode(request.Writer, replyHandler, mConnectionHandler, mBrokers);

			// This is the only Send in this class with a second argument, false. The answer is
			// still freed the same way as elsewhere.
			Ixvera.Proglibs.Ipc2.ByteStream answer = mConnectionHandler.Send(request, false);
			mConnectionHandler.Free(answer);
			// The reply handler is kept reachable, together with the proxy, until the call has
			// returned.
			GC.KeepAlive(replyHandler);
			GC.KeepAlive(this);
		}

		public void TestEmailServer(IEmailReplyHandler replyHandler)
		{
			int size = 9;
			size += EmailReplyHandlerMarshaller.SizeOf(replyHandler);
			Ixvera.Proglibs.Ipc2.ByteStream request = mConnectionHandler.Allocate(size);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, StubId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(request.Writer, mModuleId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, (int)FunctionID.SERVERSESSION_TEST_EMAIL_SERVER, mConnectionHandler);
			EmailReplyHandlerMarshaller.Encode(request.Writer, replyHandler, mConnectionHandler, mBrokers);

			Ixvera.Proglibs.Ipc2.ByteStream answer = mConnectionHandler.Send(request);
			mConnectionHandler.Free(answer);
			GC.KeepAlive(replyHandler);
			GC.KeepAlive(this);
		}

		public void SendFtpRequest(FtpContent ftp, IFtpReplyHandler replyHandler)
		{
			int size = 9;
			size += FtpContentMarshaller.SizeOf(ftp);
			size += FtpReplyHandlerMarshaller.SizeOf(replyHandler);
			Ixvera.Proglibs.Ipc2.ByteStream request = mConnectionHandler.Allocate(size);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, StubId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(request.Writer, mModuleId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, (int)FunctionID.SERVERSESSION_SEND_FTP_REQUEST, mConnectionHandler);
			FtpContentMarshaller.Encode(request.Writer, ftp, mConnectionHandler, mBrokers);
			FtpReplyHandlerMarshaller.Encode(request.Writer, replyHandler, mConnectionHandler, mBrokers);

			Ixvera.Proglibs.Ipc2.ByteStream answer = mConnectionHandler.Send(request);
			mConnectionHandler.Free(answer);
			GC.KeepAlive(replyHandler);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Unlike SendFtpRequest, no content is sent; only the reply handler follows the header.
		/// </summary>
		public void TestFtpServer(IFtpReplyHandler replyHandler)
		{
			int size = 9;
			size += FtpReplyHandlerMarshaller.SizeOf(replyHandler);
			Ixvera.Proglibs.Ipc2.ByteStream request = mConnectionHandler.Allocate(size);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, StubId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(request.Writer, mModuleId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, (int)FunctionID.SERVERSESSION_TEST_FTP_SERVER, mConnectionHandler);
			FtpReplyHandlerMarshaller.Encode(request.Writer, replyHandler, mConnectionHandler, mBrokers);

			Ixvera.Proglibs.Ipc2.ByteStream answer = mConnectionHandler.Send(request);
			mConnectionHandler.Free(answer);
			GC.KeepAlive(replyHandler);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// It carries the same two arguments as SendWebdavRequest and differs only in the function
		/// id.
		/// </summary>
		public void TestWebdavServer(WebdavContent webdav, IWebdavReplyHandler replyHandler)
		{
			int size = 9;
			size += WebdavContentMarshaller.SizeOf(webdav);
			size += WebdavReplyHandlerMarshaller.SizeOf(replyHandler);
			Ixvera.Proglibs.Ipc2.ByteStream request = mConnectionHandler.Allocate(size);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, StubId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(request.Writer, mModuleId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, (int)FunctionID.SERVERSESSION_TEST_WEBDAV_SERVER, mConnectionHandler);
			WebdavContentMarshaller.Encode(request.Writer, webdav, mConnectionHandler, mBrokers);
			WebdavReplyHandlerMarshaller.Encode(request.Writer, replyHandler, mConnectionHandler, mBrokers);

			Ixvera.Proglibs.Ipc2.ByteStream answer = mConnectionHandler.Send(request);
			mConnectionHandler.Free(answer);
			GC.KeepAlive(replyHandler);
			GC.KeepAlive(this);
		}

		public void SendWebdavRequest(WebdavContent webdav, IWebdavReplyHandler replyHandler)
		{
			int size = 9;
			size += WebdavContentMarshaller.SizeOf(webdav);
			size += WebdavReplyHandlerMarshaller.SizeOf(replyHandler);
			Ixvera.Proglibs.Ipc2.ByteStream request = mConnectionHandler.Allocate(size);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, StubId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(request.Writer, mModuleId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, (int)FunctionID.SERVERSESSION_SEND_WEBDAV_REQUEST, mConnectionHandler);
			WebdavContentMarshaller.Encode(request.Writer, webdav, mConnectionHandler, mBrokers);
			WebdavReplyHandlerMarshaller.Encode(request.Writer, replyHandler, mConnectionHandler, mBrokers);

			Ixvera.Proglibs.Ipc2.ByteStream answer = mConnectionHandler.Send(request);
			mConnectionHandler.Free(answer);
			GC.KeepAlive(replyHandler);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// The setting and both callback objects are encoded through their own marshallers, and the
		/// new forward session is decoded from the answer.
		/// </summary>
		public IForwardSession NewForwardSession(ForwardSessionSetting sessionSetting, ISessionNotify sessionNotify, ISessionResult sessionResult)
		{
			int size = 9;
			size += ForwardSessionSettingMarshaller.SizeOf(sessionSetting);
			size += SessionNotifyMarshaller.SizeOf(sessionNotify);
			size += SessionResultMarshaller.SizeOf(sessionResult);
			Ixvera.Proglibs.Ipc2.ByteStream request = mConnectionHandler.Allocate(size);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, StubId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(request.Writer, mModuleId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, (int)FunctionID.SERVERSESSION_NEW_FORWARD_SESSION, mConnectionHandler);
			ForwardSessionSettingMarshaller.Encode(request.Writer, sessionSetting, mConnectionHandler, mBrokers);
			SessionNotifyMarshaller.Encode(request.Writer, sessionNotify, mConnectionHandler, mBrokers);
			SessionResultMarshaller.Encode(request.Writer, sessionResult, mConnectionHandler, mBrokers);

			Ixvera.Proglibs.Ipc2.ByteStream answer = mConnectionHandler.Send(request);
			// If the connection drops, answer is null and this assertion fires before Decode would
			// read from it.
			Ixvera.Proglibs.Dus.Dus.Assert(answer != null, "The connection was lost unexpectedly during method call but 'ServerSession.NewForwardSession' has a return value or out params!");
			IForwardSession returnValue = ForwardSessionMarshaller.Decode(answer.Reader, mConnectionHandler, mBrokers);
			mConnectionHandler.Free(answer);
			// Both callbacks stay reachable, like the proxy, until the returned session has been
			// decoded.
			GC.KeepAlive(sessionNotify);
			GC.KeepAlive(sessionResult);
			GC.KeepAlive(this);
			return returnValue;
		}

		/// <summary>
		/// It mirrors NewForwardSession, with the source access setting, its marshallers and its
		/// own function id.
		/// </summary>
		public ISourceAccessSession NewSourceAccessSession(SourceAccessSessionSetting sessionSetting, ISessionNotify sessionNotify, ISessionResult sessionResult)
		{
			int size = 9;
			size += SourceAccessSessionSettingMarshaller.SizeOf(sessionSetting);
			size += SessionNotifyMarshaller.SizeOf(sessionNotify);
			size += SessionResultMarshaller.SizeOf(sessionResult);
			Ixvera.Proglibs.Ipc2.ByteStream request = mConnectionHandler.Allocate(size);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, StubId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(request.Writer, mModuleId, mConnectionHandler);
			Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(request.Writer, (int)FunctionID.SERVERSESSION_NEW_SOURCE_ACCESS_SESSION, mConnectionHandler);
			SourceAccessSessionSettingMarshaller.Encode(request.Writer, sessionSetting, mConnectionHandler, mBrokers);
			SessionNotifyMarshaller.Encode(request.Writer, sessionNotify, mConnectionHandler, mBrokers);
			SessionResultMarshaller.Encode(request.Writer, sessionResult, mConnectionHandler, mBrokers);

			Ixvera.Proglibs.Ipc2.ByteStream answer = mConnectionHandler.Send(request);
			Ixvera.Proglibs.Dus.Dus.Assert(answer != null, "The connection was lost unexpectedly during method call but 'ServerSession.NewSourceAccessSession' has a return value or out params!");
			ISourceAccessSession returnValue = SourceAccessSessionMarshaller.Decode(answer.Reader, mConnectionHandler, mBrokers);
			mConnectionHandler.Free(answer);
			GC.KeepAlive(sessionNotify);
			GC.KeepAlive(sessionResult);
			GC.KeepAlive(this);
			return returnValue;
		}

	}
}
