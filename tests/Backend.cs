// The parts the library's callers hand in: the back end's implementation on the server side and
// the client's callbacks. Each records what reaches it, for the tests to read in order.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Ixvera.Proglibs.Ipc2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixvera.IFace.Fileexporteri.Tests
{
    /// <summary>
    /// Picks one loopback port for the whole test assembly by letting the system choose a free one.
    /// It then publishes that port in IPC2_PORT, the variable the connector reads both to serve and
    /// to connect. The assembly attribute above makes tests run one after another, because every
    /// test class serves on this single port.
    /// </summary>
    internal static class FreePort
    {
        /// <summary>
        /// A module initializer runs before any other code of the assembly, so the variable is set
        /// before the first test registers a server.
        /// </summary>
        [ModuleInitializer]
        internal static void Use()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("IPC2_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            // The listener is stopped at once so that the port is free for the server a test
            // registers.
            listener.Stop();
        }
    }

    /// <summary>
    /// Base class of the back end and of the recorders. Calls arrive on the connection's threads,
    /// and Calls queues them so that a test reads them in the order they were added.
    /// </summary>
    public class Log
    {
        public readonly BlockingCollection<object> Calls = new BlockingCollection<object>();

        public object Next()
        {
            // Waits up to five seconds for the next entry and fails the test with "nothing
            // arrived" if none comes. A lost call therefore shows up as a failure, not a hang.
            Assert.True(Calls.TryTake(out object call, 5000), "nothing arrived");
            return call;
        }
    }

    /// <summary>
    /// The server's root object. Each RegisterClient logs "register " plus the name and answers
    /// with a new Session. Every GetSettingsServer call hands out the same Settings object, so
    /// values persist across calls.
    /// </summary>
    public class Service : Log, IFileExporterService
    {
        public readonly Settings Settings = new Settings();
        /// <summary>
        /// Held weakly so that a test can check whether anything other than this reference still
        /// keeps the last session alive after the client releases it.
        /// </summary>
        public WeakReference<Session> LastSession;

        public IServerSession RegisterClient(string name)
        {
            Calls.Add("register " + name);
            var session = new Session(this, name);
            LastSession = new WeakReference<Session>(session);
            return session;
        }

        public ISettings GetSettingsServer(string name)
        {
            Calls.Add("settings " + name);
            return Settings;
        }
    }

    public class Settings : ISettings
    {
        private readonly Dictionary<string, string> mValues = new Dictionary<string, string>();

        /// <summary>
        /// Answers in the order of the requested keys, not the order in which they were set: asking
        /// for ftp.port then smtp.host gives the port item first. A key that was never set throws
        /// KeyNotFoundException from the dictionary.
        /// </summary>
        public List<SettingItem> GetSetting(List<string> keys)
        {
            return keys.Select(key => new SettingItem { Key = key, Value = mValues[key] }).ToList();
        }

        public void SetSetting(List<SettingItem> items)
        {
            // Each item overwrites any earlier value for its key, so a repeated key keeps the last
            // value.
            items.ForEach(item => mValues[item.Key] = item.Value);
        }

        public PossibleValues GetPossibleValues(string key)
        {
            // The nested initializers add to the lists the new object already holds. For key ftp,
            // the sub keys are ftp.mode and ftp.port, and each value list pairs a mode with a
            // port.
            return new PossibleValues
            {
                SubKeys = { key + ".mode", key + ".port" },
                Values = { new List<string> { "active", "21" }, new List<string> { "passive", "2121" } },
            };
        }
    }

    /// <summary>
    /// One object serves both as the session and as its mount management. GetMountManagement
    /// returns this, so mount calls share the observer list and id counter with the session they
    /// came from.
    /// </summary>
    public class Session : IServerSession, IMountManagement
    {
        private readonly Service mService;
        private readonly string mName;
        private readonly List<IMountNotifications> mObservers = new List<IMountNotifications>();
        /// <summary>
        /// Starts at 1, so the first mount added in a session gets id 1.
        /// </summary>
        private int mNextMountId = 1;

        public Session(Service service, string name)
        {
            mService = service;
            mName = name;
        }

        public void Unregister() => mService.Calls.Add("unregister " + mName);

        public IMountManagement GetMountManagement() => this;

        public void SendEmailRequest(EmailContent email, IEmailReplyHandler replyHandler)
        {
            mService.Calls.Add(email);
            // The content is logged before the reply so that the test can compare it.
            // HasAttachements selects FileTooLarge; anything else gets Ok.
            replyHandler.EmailResult(email.HasAttachements ? EmailResultValue.FileTooLarge : EmailResultValue.Ok);
        }

        /// <summary>
        /// Logs nothing, so a mail server test is visible only on the handler.
        /// </summary>
        public void TestEmailServer(IEmailReplyHandler replyHandler) => replyHandler.EmailResult(EmailResultValue.HostnameNotFound);

        public void SendFtpRequest(FtpContent ftp, IFtpReplyHandler replyHandler)
        {
            mService.Calls.Add(ftp);
            // An empty remote folder gives UnableToChangedir; any other folder, such as incoming,
            // gives Ok.
            replyHandler.FtpResult(ftp.RemoteFolder == "" ? FtpResultValue.UnableToChangedir : FtpResultValue.Ok);
        }

        /// <summary>
        /// Always reports UnableToConnect and logs nothing.
        /// </summary>
        public void TestFtpServer(IFtpReplyHandler replyHandler) => replyHandler.FtpResult(FtpResultValue.UnableToConnect);

        public void TestWebdavServer(WebdavContent webdav, IWebdavReplyHandler replyHandler)
        {
            mService.Calls.Add(webdav);
            // Always TrustFailure, while SendWebdavRequest below always answers Ok; both log the
            // content first.
            replyHandler.WebdavResult(WebdavResultValue.TrustFailure);
        }

        public void SendWebdavRequest(WebdavContent webdav, IWebdavReplyHandler replyHandler)
        {
            mService.Calls.Add(webdav);
            replyHandler.WebdavResult(WebdavResultValue.Ok);
        }

        public IForwardSession NewForwardSession(ForwardSessionSetting sessionSetting, ISessionNotify sessionNotify, ISessionResult sessionResult)
        {
            mService.Calls.Add(sessionSetting);
            // The setting is logged, then the client's two callbacks are handed to a
            // TransferSession, which reports through them.
            return new TransferSession(mService, sessionNotify, sessionResult);
        }

        public ISourceAccessSession NewSourceAccessSession(SourceAccessSessionSetting sessionSetting, ISessionNotify sessionNotify, ISessionResult sessionResult)
        {
            mService.Calls.Add(sessionSetting);
            return new TransferSession(mService, sessionNotify, sessionResult);
        }

        public void Subscribe(string clientName, IMountNotifications observer)
        {
            mService.Calls.Add("subscribe " + clientName);
            // The observer is told of every later AddMount, UpdateMount and DeleteMount on this
            // session until it unsubscribes.
            mObservers.Add(observer);
        }

        /// <summary>
        /// Not logged. List.Remove compares with Equals and drops only the first match, so an
        /// object that does not equal a subscribed observer removes nothing.
        /// </summary>
        public void Unsubscribe(IMountNotifications observer) => mObservers.Remove(observer);

        public void EnableMounts(MountType type) => mService.Calls.Add(type);

        public void AddMount(MountAttributes mount, IMountOperationMonitor resultMonitor)
        {
            // Ids come from this session's counter: 1, 2, 3 in the order the mounts are added.
            int mountId = mNextMountId++;
            // Observers hear of the change before the monitor gets its result. HasUserName is
            // passed as isValid; the test expects false for a mount without a user name and true
            // once one is set.
            mObservers.ForEach(observer => observer.MountAdded(mountId, mount, mount.HasUserName));
            resultMonitor.MountOperationFinished(MountOperationResult.Ok);
        }

        public void UpdateMount(int mountId, MountAttributes mount, IMountOperationMonitor resultMonitor)
        {
            mObservers.ForEach(observer => observer.MountUpdated(mountId, mount, mount.HasUserName));
            // Ok when the new attributes carry a password, InvalidPassword otherwise.
            resultMonitor.MountOperationFinished(mount.HasPassword ? MountOperationResult.Ok : MountOperationResult.InvalidPassword);
        }

        public void DeleteMount(int mountId, IMountOperationMonitor resultMonitor)
        {
            // Any id is accepted, even one that was never added: the test deletes mount 2 and
            // still gets Ok.
            mObservers.ForEach(observer => observer.MountRemoved(mountId));
            resultMonitor.MountOperationFinished(MountOperationResult.Ok);
        }

        public void WriteToMount(int mountId, string srcFilePath, string destFileName, bool overwrite, IMountOperationMonitor resultMonitor)
        {
            // Logged as id, source and target joined by spaces, for example "2 /spool/a.pdf
            // dir/a.pdf". Without overwrite the answer is AccessDenied.
            mService.Calls.Add(mountId + " " + srcFilePath + " " + destFileName);
            resultMonitor.MountOperationFinished(overwrite ? MountOperationResult.Ok : MountOperationResult.AccessDenied);
        }

        public void DeleteFiles(int mountId, List<string> fileName, IMountOperationMonitor resultMonitor)
        {
            // File names are joined with commas, so deleting dir/a.pdf and b.pdf from mount 2 logs
            // "2 dir/a.pdf,b.pdf". The result is always InvalidDirectory.
            mService.Calls.Add(mountId + " " + string.Join(",", fileName));
            resultMonitor.MountOperationFinished(MountOperationResult.InvalidDirectory);
        }
    }

    /// <summary>
    /// Serves both session kinds: each added file is noted by its id, and the session's end
    /// goes to the result callback.
    /// </summary>
    public class TransferSession : IForwardSession, ISourceAccessSession
    {
        private readonly Service mService;
        private readonly ISessionNotify mNotify;
        private readonly ISessionResult mResult;

        public TransferSession(Service service, ISessionNotify notify, ISessionResult result)
        {
            mService = service;
            mNotify = notify;
            mResult = result;
        }

        public void AddFile(ForwardFileAttributes fileAttributes)
        {
            mService.Calls.Add(fileAttributes);
            // Every file is confirmed at once as Done, so the notify recorder gets one tuple per
            // file, in the order the files were added.
            mNotify.Notify(fileAttributes.Id, MainSessionResult.Done);
        }

        public void AddFile(SourceAccessFileAttributes fileAttributes)
        {
            mService.Calls.Add(fileAttributes);
            mNotify.Notify(fileAttributes.Id, MainSessionResult.Done);
        }

        /// <summary>
        /// Neither ending closes anything. The test calls DoneAddingFiles and then AbortSession,
        /// and expects a result from each.
        /// </summary>
        public void DoneAddingFiles() => mResult.SessionResult(new SessionResultValue { MainSessionResult = MainSessionResult.Done });

        public void AbortSession()
        {
            // An abort always carries AccessDenied as its error details.
            mResult.SessionResult(new SessionResultValue { MainSessionResult = MainSessionResult.Aborted, ErrorDetails = ErrorDetails.AccessDenied });
        }
    }

    /// <summary>
    /// One recorder can stand in for any client callback. Each callback stores a different shape:
    /// result enums as they arrive, (id, result) tuples from Notify, and tuples tagged with a
    /// string from mount notifications. Tests can therefore compare entries with plain values.
    /// </summary>
    public class Recorder : Log, IEmailReplyHandler, IFtpReplyHandler, IWebdavReplyHandler, ISessionNotify, ISessionResult,
                            IMountNotifications, IMountOperationMonitor
    {
        public void EmailResult(EmailResultValue emailResult) => Calls.Add(emailResult);
        public void FtpResult(FtpResultValue ftpResult) => Calls.Add(ftpResult);
        public void WebdavResult(WebdavResultValue webdavResult) => Calls.Add(webdavResult);
        public void Notify(int id, MainSessionResult result) => Calls.Add((id, result));
        public void SessionResult(SessionResultValue sessionResult) => Calls.Add(sessionResult);
        public void MountAdded(int mountId, MountAttributes mount, bool isValid) => Calls.Add(("added", mountId, mount, isValid));
        public void MountUpdated(int mountId, MountAttributes mount, bool isValid) => Calls.Add(("updated", mountId, mount, isValid));
        public void MountRemoved(int mountId) => Calls.Add(("removed", mountId));
        public void MountOperationFinished(MountOperationResult result) => Calls.Add(result);
    }

    /// <summary>
    /// A broker whose overridden factories note the handler and count the stubs they make.
    /// </summary>
    public class NotingBroker : InterfaceBroker, IInterfaceBrokers
    {
        /// <summary>
        /// Set by the latest proxy factory call, so after connecting it holds the client-side
        /// connection handler for the test to inspect.
        /// </summary>
        public ConnectionHandler Handler;
        /// <summary>
        /// Counts only the service stubs made through this broker; each accepted connection needs
        /// one for its root object.
        /// </summary>
        public int StubsMade;

        /// <summary>
        /// Serves as its own broker set: the set's Fileexporteri member is this broker.
        /// </summary>
        public InterfaceBroker Fileexporteri => this;

        public override IProxy MakeFileExporterServiceProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            Handler = ch;
            return base.MakeFileExporterServiceProxy(id, ch, brokers);
        }

        public override IStub MakeFileExporterServiceStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IFileExporterService instance)
        {
            StubsMade++;
            return base.MakeFileExporterServiceStub(key, id, ch, brokers, instance);
        }
    }
}
