// Serves a small IFileExporterService of its own, then calls it as a client through the binding:
// the e-mail test result comes back through the client's IEmailReplyHandler.
using System;
using Ixvera.IFace.Fileexporteri;

/// <summary>
/// Every RegisterClient call gets a new ExampleSession. GetSettingsServer throws
/// NotSupportedException, so the example offers no settings service.
/// </summary>
class ExampleService : IFileExporterService
{
    public IServerSession RegisterClient(string name)
    {
        Console.WriteLine("server: registered client " + name);
        return new ExampleSession();
    }

    public ISettings GetSettingsServer(string name) => throw new NotSupportedException();
}

/// <summary>
/// Apart from the e-mail server test, only Unregister returns normally. Every other request throws
/// NotSupportedException in the serving process.
/// </summary>
class ExampleSession : IServerSession
{
    // No mail server is configured in this example, so the test of it reports that.
    public void TestEmailServer(IEmailReplyHandler replyHandler) => replyHandler.EmailResult(EmailResultValue.HostnameNotFound);

    /// <summary>
    /// The session keeps no state, so unregistering has nothing to release.
    /// </summary>
    public void Unregister() { }
    public IMountManagement GetMountManagement() => throw new NotSupportedException();
    public void SendEmailRequest(EmailContent email, IEmailReplyHandler replyHandler) => throw new NotSupportedException();
    public void SendFtpRequest(FtpContent ftp, IFtpReplyHandler replyHandler) => throw new NotSupportedException();
    public void TestFtpServer(IFtpReplyHandler replyHandler) => throw new NotSupportedException();
    public void TestWebdavServer(WebdavContent webdav, IWebdavReplyHandler replyHandler) => throw new NotSupportedException();
    public void SendWebdavRequest(WebdavContent webdav, IWebdavReplyHandler replyHandler) => throw new NotSupportedException();
    public IForwardSession NewForwardSession(ForwardSessionSetting sessionSetting, ISessionNotify sessionNotify, ISessionResult sessionResult) => throw new NotSupportedException();
    public ISourceAccessSession NewSourceAccessSession(SourceAccessSessionSetting sessionSetting, ISessionNotify sessionNotify, ISessionResult sessionResult) => throw new NotSupportedException();
}

class PrintingReplyHandler : IEmailReplyHandler
{
    /// <summary>
    /// Runs when the server's reply reaches the client, and only prints the result value.
    /// </summary>
    public void EmailResult(EmailResultValue emailResult) => Console.WriteLine("client: e-mail server test result " + emailResult);
}

static class Program
{
    static void Main()
    {
        // The server is registered before Connect, because connecting needs a server that is
        // already listening. Both ends run in this one process.
        FileExporterServiceConnector.RegisterServer(new ExampleService());
        IFileExporterService service = FileExporterServiceConnector.Connect();
        IServerSession session = service.RegisterClient("example");
        session.TestEmailServer(new PrintingReplyHandler());
        // Teardown mirrors setup: the session is unregistered while the connection is still open,
        // then the client disconnects, and only then does the server stop.
        session.Unregister();
        FileExporterServiceConnector.Disconnect(service);
        FileExporterServiceConnector.UnregisterServer();
    }
}
