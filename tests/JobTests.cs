// One test a job, each through the real connector over loopback: the client's proxies call the
// back end in Backend.cs, and its callbacks come back to the client's recorders.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Ixvera.Proglibs.Ipc2;
using Xunit;

namespace Ixvera.IFace.Fileexporteri.Tests
{
    /// <summary>
    /// Walks the connector through its lifecycle in a single test, because each step depends on the
    /// state the previous one left. The steps are: two connections, one dropped, the server
    /// stopped, then a server and a client set up with brokers.
    /// </summary>
    public class ServeAndConnectTests
    {
        [Fact]
        public void ServeAndConnect()
        {
            var service = new Service();
            FileExporterServiceConnector.RegisterServer(service);
            // Connect without a host and Connect with localhost both reach the same loopback
            // server, since the connector falls back to localhost when no host is given.
            IFileExporterService local = FileExporterServiceConnector.Connect();
            IFileExporterService named = FileExporterServiceConnector.Connect("localhost");
            local.RegisterClient("local");
            named.RegisterClient("named");
            // RegisterClient returns a session, so each call waits for its answer. That fixes the
            // order in which the back end logs the two names.
            Assert.Equal(new object[] { "register local", "register named" }, new[] { service.Next(), service.Next() });

            FileExporterServiceConnector.Disconnect(local);
            // Disconnecting one client leaves the other working. The test expects a call through
            // the dropped proxy to throw InvalidOperationException rather than block.
            Assert.Throws<InvalidOperationException>(() => local.RegisterClient("gone"));
            named.RegisterClient("still");
            Assert.Equal("register still", service.Next());

            // Unregistering stops the listener and closes every server connection. The proxy that
            // stayed connected then fails too, and a new Connect finds nothing listening and gets
            // a SocketException; ThrowsAny also accepts its subclasses.
            FileExporterServiceConnector.UnregisterServer();
            Assert.Throws<InvalidOperationException>(() => named.RegisterClient("after"));
            Assert.ThrowsAny<SocketException>(() => FileExporterServiceConnector.Connect());

            var serverBrokers = new NotingBroker();
            var clientBrokers = new NotingBroker();
            FileExporterServiceConnector.RegisterServerUsingBrokers(service, serverBrokers);
            IFileExporterService brokered = FileExporterServiceConnector.ConnectUsingBrokers(clientBrokers);
            brokered.RegisterClient("brokered");
            Assert.Equal("register brokered", service.Next());
            // Only MakeFileExporterServiceStub is counted, and one accepted connection gives one
            // root service stub, so the count is 1.
            Assert.Equal(1, serverBrokers.StubsMade);
            // The client broker saw the connection handler when it built the root proxy, and that
            // handler stays connected until the Disconnect below.
            Assert.True(clientBrokers.Handler.IsConnected);
            FileExporterServiceConnector.Disconnect(brokered);
            FileExporterServiceConnector.UnregisterServer();
        }
    }

    /// <summary>
    /// xUnit creates a new instance for each test, so the constructor and Dispose give every test
    /// its own server registration and client connection on the shared port.
    /// </summary>
    public class JobTests : IDisposable
    {
        private readonly Service mService = new Service();
        private readonly IFileExporterService mClient;

        public JobTests()
        {
            FileExporterServiceConnector.RegisterServer(mService);
            mClient = FileExporterServiceConnector.Connect();
        }

        public void Dispose()
        {
            // The client disconnects before the server stops. A second Disconnect, as happens
            // after ReleasingReferences, finds the connection already closed and returns.
            FileExporterServiceConnector.Disconnect(mClient);
            FileExporterServiceConnector.UnregisterServer();
        }

        private IServerSession Register(string name)
        {
            IServerSession session = mClient.RegisterClient(name);
            // Consuming the registration entry here leaves the log holding only what the test
            // itself causes afterwards.
            Assert.Equal("register " + name, mService.Next());
            return session;
        }

        [Fact]
        public void ClientRegistration()
        {
            IServerSession alice = Register("alice");
            IServerSession bob = Register("bob");
            bob.Unregister();
            alice.Unregister();
            // The back end must log the two unregistrations in the order they were called, bob
            // before alice, not in the order of registration.
            Assert.Equal("unregister bob", mService.Next());
            Assert.Equal("unregister alice", mService.Next());
        }

        [Fact]
        public void Settings()
        {
            ISettings settings = mClient.GetSettingsServer("panel");
            Assert.Equal("settings panel", mService.Next());
            var host = new SettingItem { Key = "smtp.host", Value = "mail.local" };
            var port = new SettingItem { Key = "ftp.port", Value = "21" };
            settings.SetSetting(new List<SettingItem> { host, port });
            // Values written in one call are read back in another because the back end keeps one
            // Settings object. The items come back in the order of the requested keys.
            Assert.Equal(new[] { port, host }, settings.GetSetting(new List<string> { "ftp.port", "smtp.host" }));

            PossibleValues values = settings.GetPossibleValues("ftp");
            Assert.Equal(new[] { "ftp.mode", "ftp.port" }, values.SubKeys);
            Assert.Equal(new[] { new List<string> { "active", "21" }, new List<string> { "passive", "2121" } }, values.Values);
            // The test expects a copy made with the copy constructor to be found equal to the
            // received value inside a hash set.
            Assert.Contains(values, new HashSet<PossibleValues> { new PossibleValues(values) });
        }

        [Fact]
        public void Email()
        {
            IServerSession session = Register("mail");
            var handler = new Recorder();
            var plain = new EmailContent { Destination = { "a@example.org" }, Subject = "Scan", Body = "Attached" };
            var withFiles = new EmailContent(plain) { Attachements = new List<string> { "scan1.pdf", "scan2.pdf" } };

            session.SendEmailRequest(plain, handler);
            // The back end holds its own decoded copy of the content, so this equality is by
            // value, not by reference.
            Assert.Equal(plain, mService.Next());
            Assert.Equal(EmailResultValue.Ok, handler.Next());
            session.SendEmailRequest(withFiles, handler);
            // The test expects the received content, attachment list included, to be found in a
            // hash set that holds the sent one.
            Assert.Contains(mService.Next(), new HashSet<object> { withFiles });
            Assert.Equal(EmailResultValue.FileTooLarge, handler.Next());

            session.TestEmailServer(handler);
            // Unlike Next, TryTake does not wait. The test expects the reply to have been recorded
            // by the time TestEmailServer returns.
            Assert.True(handler.Calls.TryTake(out object tested));
            Assert.Equal(EmailResultValue.HostnameNotFound, tested);
        }

        [Fact]
        public void Ftp()
        {
            IServerSession session = Register("ftp");
            var handler = new Recorder();
            var ftp = new FtpContent
            {
                RemoteFolder = "incoming",
                Ftpfiles = { new FtpFile { LocalFilename = "a.pdf", RemoteFilename = "1.pdf" }, new FtpFile { LocalFilename = "b.pdf", RemoteFilename = "2.pdf" } },
            };
            session.SendFtpRequest(ftp, handler);
            // The nonempty remote folder is what makes the back end answer Ok; an empty one would
            // give UnableToChangedir.
            Assert.Contains(mService.Next(), new HashSet<object> { ftp });
            Assert.Equal(FtpResultValue.Ok, handler.Next());
            session.TestFtpServer(handler);
            Assert.Equal(FtpResultValue.UnableToConnect, handler.Next());
        }

        [Fact]
        public void Webdav()
        {
            IServerSession session = Register("webdav");
            var handler = new Recorder();
            var webdav = new WebdavContent
            {
                Name = "share",
                WebdavFiles = { new WebdavFile { FullyQualifiedLocalFilename = "/spool/a.pdf", RemoteFilename = "a.pdf" }, new WebdavFile { FullyQualifiedLocalFilename = "/spool/b.pdf", RemoteFilename = "b.pdf" } },
            };
            session.SendWebdavRequest(webdav, handler);
            Assert.Equal(webdav, mService.Next());
            Assert.Equal(WebdavResultValue.Ok, handler.Next());
            // The test request logs the same content as the send, but the answer differs:
            // TrustFailure instead of Ok.
            session.TestWebdavServer(webdav, handler);
            Assert.Equal(webdav, mService.Next());
            Assert.Equal(WebdavResultValue.TrustFailure, handler.Next());
        }

        [Fact]
        public void ForwardSession()
        {
            IServerSession session = Register("forward");
            var notify = new Recorder();
            var result = new Recorder();
            var setting = new ForwardSessionSetting { Method = ForwardMethod.Ipp, NetworkAddress = "printer.local" };
            IForwardSession forward = session.NewForwardSession(setting, notify, result);
            Assert.Equal(setting, mService.Next());

            var bare = new ForwardFileAttributes { Fullpath = "/spool/1", Id = 1 };
            // The bare file leaves the optional fields unset and the full one sets them all,
            // including an empty channel. The test thus checks that both shapes arrive and compare
            // equal.
            var full = new ForwardFileAttributes { Fullpath = "/spool/2", Id = 2, JobName = "job", Channel = "", UserName = "user", TicketPath = "/t" };
            forward.AddFile(bare);
            forward.AddFile(full);
            Assert.Equal(new object[] { bare, full }, new[] { mService.Next(), mService.Next() });
            // Each AddFile triggers one notification carrying that file's id, so ids 1 and 2
            // arrive in the order the files were added.
            Assert.Equal(new object[] { (1, MainSessionResult.Done), (2, MainSessionResult.Done) }, new[] { notify.Next(), notify.Next() });

            forward.DoneAddingFiles();
            Assert.Equal(new SessionResultValue { MainSessionResult = MainSessionResult.Done }, result.Next());
            // Aborting after DoneAddingFiles still produces a result, since the back end keeps no
            // session state.
            forward.AbortSession();
            Assert.Equal(new SessionResultValue { MainSessionResult = MainSessionResult.Aborted, ErrorDetails = ErrorDetails.AccessDenied }, result.Next());
        }

        [Fact]
        public void SourceAccessSession()
        {
            IServerSession session = Register("source");
            var notify = new Recorder();
            var result = new Recorder();
            var setting = new SourceAccessSessionSetting { Method = SourceAccessMethod.Updownload, TargetPath = "/export" };
            ISourceAccessSession source = session.NewSourceAccessSession(setting, notify, result);
            Assert.Equal(setting, mService.Next());

            var file = new SourceAccessFileAttributes { OriginalPath = "/spool/7", TargetFilename = "seven.pdf", Id = 7 };
            source.AddFile(file);
            Assert.Equal(file, mService.Next());
            Assert.Equal((7, MainSessionResult.Done), notify.Next());
            source.AbortSession();
            // Only the error details are checked; the cast fails the test if anything other than a
            // SessionResultValue arrives.
            Assert.Equal(ErrorDetails.AccessDenied, ((SessionResultValue)result.Next()).ErrorDetails);
        }

        [Fact]
        public void Mounts()
        {
            IMountManagement mounts = Register("mounts").GetMountManagement();
            var observer = new Recorder();
            var monitor = new Recorder();
            mounts.Subscribe("explorer", observer);
            Assert.Equal("subscribe explorer", mService.Next());
            mounts.EnableMounts(MountType.Smb);
            Assert.Equal(MountType.Smb, mService.Next());

            var bare = new MountAttributes { ShareName = "scans", MountType = MountType.Smb, Path = @"\\nas\scans" };
            // The copy keeps the share, type and path of bare and adds the user, the password and
            // the rest. Observers therefore get isValid false for bare and true for full.
            var full = new MountAttributes(bare) { DomainName = "corp", UserName = "user", Password = "secret", Driveletter = "S", ShareDescription = "" };
            mounts.AddMount(bare, monitor);
            Assert.Equal(("added", 1, bare, false), observer.Next());
            Assert.Equal(MountOperationResult.Ok, monitor.Next());
            mounts.UpdateMount(1, full, monitor);
            Assert.Equal(("updated", 1, full, true), observer.Next());
            // The test expects the text form of the attributes to leave the password out.
            Assert.DoesNotContain("secret", full.ToString());
            Assert.Equal(MountOperationResult.Ok, monitor.Next());
            mounts.DeleteMount(1, monitor);
            Assert.Equal(("removed", 1), observer.Next());
            Assert.Equal(MountOperationResult.Ok, monitor.Next());

            // Mount 2 was never added, yet the back end logs the write and answers; passing false
            // for overwrite gives AccessDenied.
            mounts.WriteToMount(2, "/spool/a.pdf", "dir/a.pdf", false, monitor);
            Assert.Equal("2 /spool/a.pdf dir/a.pdf", mService.Next());
            Assert.Equal(MountOperationResult.AccessDenied, monitor.Next());
            mounts.DeleteFiles(2, new List<string> { "dir/a.pdf", "b.pdf" }, monitor);
            Assert.Equal("2 dir/a.pdf,b.pdf", mService.Next());
            Assert.Equal(MountOperationResult.InvalidDirectory, monitor.Next());

            mounts.Unsubscribe(observer);
            // DeleteMount still reports Ok. Observers are told before the monitor, so once that Ok
            // has been read, any call to the unsubscribed observer would already be recorded; the
            // test requires that there is none.
            mounts.DeleteMount(2, monitor);
            Assert.Equal(MountOperationResult.Ok, monitor.Next());
            Assert.Empty(observer.Calls);
        }

        /// <summary>
        /// Kept out of line so that the target TryGetTarget hands out lives only in this method's
        /// frame. No strong reference to the session then lingers in the test while the collector
        /// runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SessionHeld()
        {
            return mService.LastSession.TryGetTarget(out _);
        }

        [Fact]
        public void ReleasingReferences()
        {
            IServerSession session = Register("released");
            // Right after registration, the server still holds the session.
            Assert.True(SessionHeld());
            ((IProxy)session).ReleaseReferences();
            // Releasing the client's proxy is expected to let the server drop its last reference
            // to the session. A full collection with finalizers run must then clear the weak
            // reference.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.False(SessionHeld());

            // After Disconnect, a call through the old root proxy must fail with a message that
            // names the lost connection.
            FileExporterServiceConnector.Disconnect(mClient);
            var lost = Assert.Throws<InvalidOperationException>(() => mClient.RegisterClient("late"));
            Assert.Contains("connection was lost", lost.Message);
        }
    }
}
