/*
 * Defines the contract of a file-export service: enums of status codes, interfaces for the calls a
 * client makes, and interfaces for the callbacks the client implements. A client starts at
 * IFileExporterService, whose RegisterClient returns an IServerSession. That session in turn hands
 * out IMountManagement, IForwardSession and ISourceAccessSession objects. Most requests return
 * void and report their outcome later through a reply handler, monitor or notify interface passed
 * in with the call. FunctionID gives every interface method a fixed number.
 */
namespace Ixvera.IFace.Fileexporteri
{

    using System.Xml.Schema;
    using System.Collections.Generic;

    /// <summary>
    /// Numbers run without gaps from 0 to 50, in one block per interface. Each block opens with a
    /// __REMOVE_REF entry (the service block also has __CONNECT first), followed by one entry per
    /// method in the order the interface declares them. For example, IServerSession's ten methods,
    /// Unregister through NewSourceAccessSession, map to 9 through 18. Every value is written out,
    /// so reordering members does not renumber them.
    /// </summary>
    public enum FunctionID
    {
        FILEEXPORTERSERVICE__CONNECT = 0,
        FILEEXPORTERSERVICE__REMOVE_REF = 1,
        FILEEXPORTERSERVICE_REGISTER_CLIENT = 2,
        FILEEXPORTERSERVICE_GET_SETTINGS_SERVER = 3,
        SETTINGS__REMOVE_REF = 4,
        SETTINGS_GET_SETTING = 5,
        SETTINGS_SET_SETTING = 6,
        SETTINGS_GET_POSSIBLE_VALUES = 7,
        SERVERSESSION__REMOVE_REF = 8,
        SERVERSESSION_UNREGISTER = 9,
        SERVERSESSION_GET_MOUNT_MANAGEMENT = 10,
        SERVERSESSION_SEND_EMAIL_REQUEST = 11,
        SERVERSESSION_TEST_EMAIL_SERVER = 12,
        SERVERSESSION_SEND_FTP_REQUEST = 13,
        SERVERSESSION_TEST_FTP_SERVER = 14,
        SERVERSESSION_TEST_WEBDAV_SERVER = 15,
        SERVERSESSION_SEND_WEBDAV_REQUEST = 16,
        SERVERSESSION_NEW_FORWARD_SESSION = 17,
        SERVERSESSION_NEW_SOURCE_ACCESS_SESSION = 18,
        SESSIONRESULT__REMOVE_REF = 19,
        SESSIONRESULT_SESSION_RESULT = 20,
        EMAILREPLYHANDLER__REMOVE_REF = 21,
        EMAILREPLYHANDLER_EMAIL_RESULT = 22,
        FTPREPLYHANDLER__REMOVE_REF = 23,
        FTPREPLYHANDLER_FTP_RESULT = 24,
        WEBDAVREPLYHANDLER__REMOVE_REF = 25,
        WEBDAVREPLYHANDLER_WEBDAV_RESULT = 26,
        SESSIONNOTIFY__REMOVE_REF = 27,
        SESSIONNOTIFY_NOTIFY = 28,
        FORWARDSESSION__REMOVE_REF = 29,
        FORWARDSESSION_ADD_FILE = 30,
        FORWARDSESSION_DONE_ADDING_FILES = 31,
        FORWARDSESSION_ABORT_SESSION = 32,
        SOURCEACCESSSESSION__REMOVE_REF = 33,
        SOURCEACCESSSESSION_ADD_FILE = 34,
        SOURCEACCESSSESSION_ABORT_SESSION = 35,
        MOUNTNOTIFICATIONS__REMOVE_REF = 36,
        MOUNTNOTIFICATIONS_MOUNT_ADDED = 37,
        MOUNTNOTIFICATIONS_MOUNT_UPDATED = 38,
        MOUNTNOTIFICATIONS_MOUNT_REMOVED = 39,
        MOUNTOPERATIONMONITOR__REMOVE_REF = 40,
        MOUNTOPERATIONMONITOR_MOUNT_OPERATION_FINISHED = 41,
        MOUNTMANAGEMENT__REMOVE_REF = 42,
        MOUNTMANAGEMENT_SUBSCRIBE = 43,
        MOUNTMANAGEMENT_UNSUBSCRIBE = 44,
        MOUNTMANAGEMENT_ENABLE_MOUNTS = 45,
        MOUNTMANAGEMENT_ADD_MOUNT = 46,
        MOUNTMANAGEMENT_UPDATE_MOUNT = 47,
        MOUNTMANAGEMENT_DELETE_MOUNT = 48,
        MOUNTMANAGEMENT_WRITE_TO_MOUNT = 49,
        MOUNTMANAGEMENT_DELETE_FILES = 50,
    }

    /// <summary>
    /// Passed, together with an integer id, to ISessionNotify.Notify.
    /// </summary>
    public enum MainSessionResult
    {
        Done = 0,
        Aborted = 1,
        Error = 2,
    }

    /// <summary>
    /// The argument to IMountManagement.EnableMounts, naming which kind of mount to enable.
    /// </summary>
    public enum MountType
    {
        Localdrive = 0,
        Smb = 1,
        Onedrive = 2,
        Webdav = 3,
    }

    /// <summary>
    /// Ok is 0 and every other member names a way a mount operation failed; delivered through
    /// IMountOperationMonitor.MountOperationFinished.
    /// </summary>
    public enum MountOperationResult
    {
        Ok = 0,
        AccessDenied = 1,
        InvalidPath = 2,
        InvalidUser = 3,
        InvalidPassword = 4,
        CredentialConflict = 5,
        InvalidName = 6,
        MaxShares = 7,
        InvalidDirectory = 8,
        FailedOtherError = 9,
    }

    public enum SourceAccessMethod
    {
        Smb = 0,
        Webdav = 1,
        Updownload = 2,
    }

    /// <summary>
    /// Reported to IWebdavReplyHandler for both TestWebdavServer and SendWebdavRequest; Ok is 0 and
    /// every other member names a failure.
    /// </summary>
    public enum WebdavResultValue
    {
        Ok = 0,
        UnableToConnect = 1,
        UnableToUpload = 2,
        TrustFailure = 3,
        HostnameNotFound = 4,
        UnableToLogin = 5,
        TransferAborted = 6,
        SettingsError = 7,
        OtherError = 8,
    }

    public interface IEmailReplyHandler
    {
        void EmailResult(EmailResultValue emailResult);
    }

    public interface IFileExporterService
    {
        IServerSession RegisterClient(string name);
        ISettings GetSettingsServer(string name);
    }

    public interface IForwardSession
    {
        void AddFile(ForwardFileAttributes fileAttributes);
        void DoneAddingFiles();
        void AbortSession();
    }

    public interface IFtpReplyHandler
    {
        void FtpResult(FtpResultValue ftpResult);
    }

    public interface IInterfaceBrokers
    {
        InterfaceBroker Fileexporteri { get; }
    }

    /// <summary>
    /// Add, update, delete, write and delete-files calls each take an IMountOperationMonitor that
    /// receives the MountOperationResult instead of returning it. All of these except AddMount
    /// address the mount by its integer id.
    /// </summary>
    public interface IMountManagement
    {
        /// <summary>
        /// The observer receives MountAdded, MountUpdated and MountRemoved callbacks; Unsubscribe
        /// identifies it by the observer object alone, without the client name.
        /// </summary>
        void Subscribe(string clientName, IMountNotifications observer);
        void Unsubscribe(IMountNotifications observer);
        void EnableMounts(MountType type);
        void AddMount(MountAttributes mount, IMountOperationMonitor resultMonitor);
        void UpdateMount(int mountId,
            MountAttributes mount,
            IMountOperationMonitor resultMonitor);

        void DeleteMount(int mountId, IMountOperationMonitor resultMonitor);
        void WriteToMount(int mountId,
            string srcFilePath,
            string destFileName,
            bool overwrite,
            IMountOperationMonitor resultMonitor);

        /// <summary>
        /// Removes the listed names from one mount and reports through a single monitor passed with
        /// the call.
        /// </summary>
        void DeleteFiles(int mountId,
            List<string> fileName,
            IMountOperationMonitor resultMonitor);
    }

    /// <summary>
    /// Added and updated mounts arrive with their attributes and an isValid flag, while a removal
    /// carries only the mount id.
    /// </summary>
    public interface IMountNotifications
    {
        void MountAdded(int mountId, MountAttributes mount, bool isValid);
        void MountUpdated(int mountId, MountAttributes mount, bool isValid);
        void MountRemoved(int mountId);
    }

    public interface IMountOperationMonitor
    {
        void MountOperationFinished(MountOperationResult result);
    }

    /// <summary>
    /// Email, FTP and WebDAV calls each reply through their own handler type. TestEmailServer and
    /// TestFtpServer take only a handler, whereas TestWebdavServer takes WebdavContent just as the
    /// send call does.
    /// </summary>
    public interface IServerSession
    {
        void Unregister();
        IMountManagement GetMountManagement();
        void SendEmailRequest(EmailContent email,
            IEmailReplyHandler replyHandler);

        void TestEmailServer(IEmailReplyHandler replyHandler);
        void SendFtpRequest(FtpContent ftp, IFtpReplyHandler replyHandler);
        void TestFtpServer(IFtpReplyHandler replyHandler);
        void TestWebdavServer(WebdavContent webdav,
            IWebdavReplyHandler replyHandler);

        void SendWebdavRequest(WebdavContent webdav,
            IWebdavReplyHandler replyHandler);

        /// <summary>
        /// Both session factories take a setting plus a notify and a result callback. A forward
        /// session ends with DoneAddingFiles or AbortSession, while a source-access session offers
        /// only AddFile and AbortSession.
        /// </summary>
        IForwardSession NewForwardSession(
            ForwardSessionSetting sessionSetting,
            ISessionNotify sessionNotify,
            ISessionResult sessionResult);

        ISourceAccessSession NewSourceAccessSession(
            SourceAccessSessionSetting sessionSetting,
            ISessionNotify sessionNotify,
            ISessionResult sessionResult);
    }

    public interface ISessionNotify
    {
        void Notify(int id, MainSessionResult result);
    }

    public interface ISessionResult
    {
        void SessionResult(SessionResultValue sessionResult);
    }

    /// <summary>
    /// GetSetting takes a batch of keys and returns a list of SettingItem, and SetSetting writes a
    /// batch. GetPossibleValues is queried one key at a time.
    /// </summary>
    public interface ISettings
    {
        List<SettingItem> GetSetting(List<string> keys);
        void SetSetting(List<SettingItem> items);
        PossibleValues GetPossibleValues(string key);
    }

    public interface ISourceAccessSession
    {
        void AddFile(SourceAccessFileAttributes fileAttributes);
        void AbortSession();
    }

    public interface IWebdavReplyHandler
    {
        void WebdavResult(WebdavResultValue webdavResult);
    }

}
