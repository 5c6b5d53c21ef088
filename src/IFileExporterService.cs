/*
 * Wires the file exporter interfaces into the IPC layer. InterfaceBroker is the factory that
 * marshallers and the connector call to build a client proxy for a stub id, build a server stub
 * around a local object, and get that object back from a stub. InterfaceBrokers exposes one
 * default broker. FileExporterServiceConnector keeps a single static connector: servers register
 * an implementation with a protocol checksum and a root stub factory. Clients connect, send a
 * connect request addressed to stub id 0, and receive the root proxy plus the server version,
 * which is asserted to match the client's.
 */
using System;
using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Fileexporteri
{
  /// <summary>
  /// Each of the thirteen remote interface types gets three virtual methods: a proxy factory, a
  /// stub factory, and an accessor that returns the wrapped instance of a stub. Because they are
  /// virtual, a derived broker can override any of them to supply other proxy or stub classes.
  /// Every accessor casts with as, so a stub of another type yields null and reading Instance then
  /// throws a NullReferenceException.
  /// </summary>
  public class InterfaceBroker
  {
    /// <summary>
    /// FileExporterServiceMarshaller.Decode calls this on the client when the handler has no proxy
    /// for the stub id yet. The new proxy starts with a reference count of 1.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IProxy MakeFileExporterServiceProxy(int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers)
    {
      return new Ixvera.IFace.Fileexporteri.FileExporterServiceProxy(id, ch, brokers);
    }

    /// <summary>
    /// Reached through the connection handler's GetOrCreateStub when the server first sends a local
    /// instance, and through the root factory given at registration. The key and id come from the
    /// handler.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IStub MakeFileExporterServiceStub(System.Object key, System.Int32 id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers, Ixvera.IFace.Fileexporteri.IFileExporterService instance)
    {
      return new Ixvera.IFace.Fileexporteri.FileExporterServiceStub(key, id, ch, brokers, instance);
    }

    /// <summary>
    /// Used on the server when a client passes a proxy back as an argument: the received stub id is
    /// mapped to its stub, and this returns the original object.
    /// </summary>
    public virtual Ixvera.IFace.Fileexporteri.IFileExporterService GetFileExporterServiceInstance(Ixvera.Proglibs.Ipc2.IStub stub)
    {
      return (stub as Ixvera.IFace.Fileexporteri.FileExporterServiceStub).Instance;
    }

    /// <summary>
    /// SettingsMarshaller.Decode calls this on the client, for example for the result of
    /// GetSettingsServer.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IProxy MakeSettingsProxy(int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers)
    {
      return new Ixvera.IFace.Fileexporteri.SettingsProxy(id, ch, brokers);
    }

    /// <summary>
    /// SettingsMarshaller.Encode calls this on the server when an ISettings is first returned, as
    /// in the stub's GetSettingsServer case.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IStub MakeSettingsStub(System.Object key, System.Int32 id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers, Ixvera.IFace.Fileexporteri.ISettings instance)
    {
      return new Ixvera.IFace.Fileexporteri.SettingsStub(key, id, ch, brokers, instance);
    }

    /// <summary>
    /// Used by SettingsMarshaller.Decode on the server side to turn a received stub id back into
    /// the local ISettings.
    /// </summary>
    public virtual Ixvera.IFace.Fileexporteri.ISettings GetSettingsInstance(Ixvera.Proglibs.Ipc2.IStub stub)
    {
      return (stub as Ixvera.IFace.Fileexporteri.SettingsStub).Instance;
    }

    /// <summary>
    /// Builds the client-side IServerSession that a RegisterClient call returns.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IProxy MakeServerSessionProxy(int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers)
    {
      return new Ixvera.IFace.Fileexporteri.ServerSessionProxy(id, ch, brokers);
    }

    /// <summary>
    /// Wraps the session object that the server's RegisterClient produced, so that only its id
    /// needs to cross the connection.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IStub MakeServerSessionStub(System.Object key, System.Int32 id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers, Ixvera.IFace.Fileexporteri.IServerSession instance)
    {
      return new Ixvera.IFace.Fileexporteri.ServerSessionStub(key, id, ch, brokers, instance);
    }

    /// <summary>
    /// Returns the server's session object when a client sends its session proxy back as an
    /// argument.
    /// </summary>
    public virtual Ixvera.IFace.Fileexporteri.IServerSession GetServerSessionInstance(Ixvera.Proglibs.Ipc2.IStub stub)
    {
      return (stub as Ixvera.IFace.Fileexporteri.ServerSessionStub).Instance;
    }

    /// <summary>
    /// The factories from here on follow the same pattern for ISessionResult and the remaining
    /// interfaces; each proxy receives the same brokers, so objects it returns are built by this
    /// broker set too.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IProxy MakeSessionResultProxy(int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers)
    {
      return new Ixvera.IFace.Fileexporteri.SessionResultProxy(id, ch, brokers);
    }

    /// <summary>
    /// The new stub keeps the brokers it was given, so results it marshals go through the same
    /// broker set.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IStub MakeSessionResultStub(System.Object key, System.Int32 id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers, Ixvera.IFace.Fileexporteri.ISessionResult instance)
    {
      return new Ixvera.IFace.Fileexporteri.SessionResultStub(key, id, ch, brokers, instance);
    }

    public virtual Ixvera.IFace.Fileexporteri.ISessionResult GetSessionResultInstance(Ixvera.Proglibs.Ipc2.IStub stub)
    {
      return (stub as Ixvera.IFace.Fileexporteri.SessionResultStub).Instance;
    }

    public virtual Ixvera.Proglibs.Ipc2.IProxy MakeEmailReplyHandlerProxy(int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers)
    {
      return new Ixvera.IFace.Fileexporteri.EmailReplyHandlerProxy(id, ch, brokers);
    }

    /// <summary>
    /// The stub wraps a local IEmailReplyHandler; as with every stub here, the key and id come from
    /// the connection handler.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IStub MakeEmailReplyHandlerStub(System.Object key, System.Int32 id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers, Ixvera.IFace.Fileexporteri.IEmailReplyHandler instance)
    {
      return new Ixvera.IFace.Fileexporteri.EmailReplyHandlerStub(key, id, ch, brokers, instance);
    }

    public virtual Ixvera.IFace.Fileexporteri.IEmailReplyHandler GetEmailReplyHandlerInstance(Ixvera.Proglibs.Ipc2.IStub stub)
    {
      return (stub as Ixvera.IFace.Fileexporteri.EmailReplyHandlerStub).Instance;
    }

    public virtual Ixvera.Proglibs.Ipc2.IProxy MakeFtpReplyHandlerProxy(int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers)
    {
      return new Ixvera.IFace.Fileexporteri.FtpReplyHandlerProxy(id, ch, brokers);
    }

    /// <summary>
    /// Same stub construction for a local IFtpReplyHandler.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IStub MakeFtpReplyHandlerStub(System.Object key, System.Int32 id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers, Ixvera.IFace.Fileexporteri.IFtpReplyHandler instance)
    {
      return new Ixvera.IFace.Fileexporteri.FtpReplyHandlerStub(key, id, ch, brokers, instance);
    }

    public virtual Ixvera.IFace.Fileexporteri.IFtpReplyHandler GetFtpReplyHandlerInstance(Ixvera.Proglibs.Ipc2.IStub stub)
    {
      return (stub as Ixvera.IFace.Fileexporteri.FtpReplyHandlerStub).Instance;
    }

    public virtual Ixvera.Proglibs.Ipc2.IProxy MakeWebdavReplyHandlerProxy(int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers)
    {
      return new Ixvera.IFace.Fileexporteri.WebdavReplyHandlerProxy(id, ch, brokers);
    }

    /// <summary>
    /// Same stub construction for a local IWebdavReplyHandler.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IStub MakeWebdavReplyHandlerStub(System.Object key, System.Int32 id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers, Ixvera.IFace.Fileexporteri.IWebdavReplyHandler instance)
    {
      return new Ixvera.IFace.Fileexporteri.WebdavReplyHandlerStub(key, id, ch, brokers, instance);
    }

    public virtual Ixvera.IFace.Fileexporteri.IWebdavReplyHandler GetWebdavReplyHandlerInstance(Ixvera.Proglibs.Ipc2.IStub stub)
    {
      return (stub as Ixvera.IFace.Fileexporteri.WebdavReplyHandlerStub).Instance;
    }

    /// <summary>
    /// Builds the proxy for an ISessionNotify received as a stub id.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IProxy MakeSessionNotifyProxy(int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers)
    {
      return new Ixvera.IFace.Fileexporteri.SessionNotifyProxy(id, ch, brokers);
    }

    public virtual Ixvera.Proglibs.Ipc2.IStub MakeSessionNotifyStub(System.Object key, System.Int32 id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers, Ixvera.IFace.Fileexporteri.ISessionNotify instance)
    {
      return new Ixvera.IFace.Fileexporteri.SessionNotifyStub(key, id, ch, brokers, instance);
    }

    public virtual Ixvera.IFace.Fileexporteri.ISessionNotify GetSessionNotifyInstance(Ixvera.Proglibs.Ipc2.IStub stub)
    {
      return (stub as Ixvera.IFace.Fileexporteri.SessionNotifyStub).Instance;
    }

    /// <summary>
    /// Builds the proxy for an IForwardSession received as a stub id.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IProxy MakeForwardSessionProxy(int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers)
    {
      return new Ixvera.IFace.Fileexporteri.ForwardSessionProxy(id, ch, brokers);
    }

    public virtual Ixvera.Proglibs.Ipc2.IStub MakeForwardSessionStub(System.Object key, System.Int32 id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers, Ixvera.IFace.Fileexporteri.IForwardSession instance)
    {
      return new Ixvera.IFace.Fileexporteri.ForwardSessionStub(key, id, ch, brokers, instance);
    }

    public virtual Ixvera.IFace.Fileexporteri.IForwardSession GetForwardSessionInstance(Ixvera.Proglibs.Ipc2.IStub stub)
    {
      return (stub as Ixvera.IFace.Fileexporteri.ForwardSessionStub).Instance;
    }

    /// <summary>
    /// Builds the proxy for an ISourceAccessSession received as a stub id.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IProxy MakeSourceAccessSessionProxy(int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers)
    {
      return new Ixvera.IFace.Fileexporteri.SourceAccessSessionProxy(id, ch, brokers);
    }

    public virtual Ixvera.Proglibs.Ipc2.IStub MakeSourceAccessSessionStub(System.Object key, System.Int32 id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers, Ixvera.IFace.Fileexporteri.ISourceAccessSession instance)
    {
      return new Ixvera.IFace.Fileexporteri.SourceAccessSessionStub(key, id, ch, brokers, instance);
    }

    public virtual Ixvera.IFace.Fileexporteri.ISourceAccessSession GetSourceAccessSessionInstance(Ixvera.Proglibs.Ipc2.IStub stub)
    {
      return (stub as Ixvera.IFace.Fileexporteri.SourceAccessSessionStub).Instance;
    }

    /// <summary>
    /// Builds the proxy for an IMountNotifications received as a stub id.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IProxy MakeMountNotificationsProxy(int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers)
    {
      return new Ixvera.IFace.Fileexporteri.MountNotificationsProxy(id, ch, brokers);
    }

    public virtual Ixvera.Proglibs.Ipc2.IStub MakeMountNotificationsStub(System.Object key, System.Int32 id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers, Ixvera.IFace.Fileexporteri.IMountNotifications instance)
    {
      return new Ixvera.IFace.Fileexporteri.MountNotificationsStub(key, id, ch, brokers, instance);
    }

    public virtual Ixvera.IFace.Fileexporteri.IMountNotifications GetMountNotificationsInstance(Ixvera.Proglibs.Ipc2.IStub stub)
    {
      return (stub as Ixvera.IFace.Fileexporteri.MountNotificationsStub).Instance;
    }

    /// <summary>
    /// Builds the proxy for an IMountOperationMonitor received as a stub id.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IProxy MakeMountOperationMonitorProxy(int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers)
    {
      return new Ixvera.IFace.Fileexporteri.MountOperationMonitorProxy(id, ch, brokers);
    }

    public virtual Ixvera.Proglibs.Ipc2.IStub MakeMountOperationMonitorStub(System.Object key, System.Int32 id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers, Ixvera.IFace.Fileexporteri.IMountOperationMonitor instance)
    {
      return new Ixvera.IFace.Fileexporteri.MountOperationMonitorStub(key, id, ch, brokers, instance);
    }

    public virtual Ixvera.IFace.Fileexporteri.IMountOperationMonitor GetMountOperationMonitorInstance(Ixvera.Proglibs.Ipc2.IStub stub)
    {
      return (stub as Ixvera.IFace.Fileexporteri.MountOperationMonitorStub).Instance;
    }

    /// <summary>
    /// Builds the proxy for an IMountManagement received as a stub id.
    /// </summary>
    public virtual Ixvera.Proglibs.Ipc2.IProxy MakeMountManagementProxy(int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers)
    {
      return new Ixvera.IFace.Fileexporteri.MountManagementProxy(id, ch, brokers);
    }

    public virtual Ixvera.Proglibs.Ipc2.IStub MakeMountManagementStub(System.Object key, System.Int32 id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers, Ixvera.IFace.Fileexporteri.IMountManagement instance)
    {
      return new Ixvera.IFace.Fileexporteri.MountManagementStub(key, id, ch, brokers, instance);
    }

    /// <summary>
    /// Last accessor. Like the others, it requires a MountManagementStub and throws on any other
    /// stub type.
    /// </summary>
    public virtual Ixvera.IFace.Fileexporteri.IMountManagement GetMountManagementInstance(Ixvera.Proglibs.Ipc2.IStub stub)
    {
      return (stub as Ixvera.IFace.Fileexporteri.MountManagementStub).Instance;
    }

  }

  /// <summary>
  /// Default broker set, used whenever a caller does not pass its own IInterfaceBrokers. Each
  /// instance creates its own InterfaceBroker.
  /// </summary>
  public class InterfaceBrokers : IInterfaceBrokers
  {
    public InterfaceBrokers()
    {
      Fileexporteri = new Ixvera.IFace.Fileexporteri.InterfaceBroker();
    }

    /// <summary>
    /// Get-only and assigned only in the constructor, so this class always uses the base
    /// InterfaceBroker; substituting a derived broker takes another IInterfaceBrokers
    /// implementation.
    /// </summary>
    public Ixvera.IFace.Fileexporteri.InterfaceBroker Fileexporteri { get; }
  }

  /// <summary>
  /// Connector tha maintains an IPC connection to the `IFileExporterService` server.
  /// </summary>
  public class FileExporterServiceConnector : Ixvera.Proglibs.Ipc2.Connector
  {
    /// <summary>
    /// Compared with the version that the server stub sends in its connect reply.
    /// </summary>
    private const string CLIENT_VERSION = "1.2.0";
    /// <summary>
    /// Single static connector shared by every register, unregister, connect and disconnect call of
    /// this interface.
    /// </summary>
    private static FileExporterServiceConnector sInstance = new FileExporterServiceConnector();

    /// <summary>
    /// Registers the local implementation as the `IFileExporterService` server with default interface brokers on the
    /// localhost.
    /// </summary>
    /// <param name="instance">The implementation that should serve as the `IFileExporterService` server.</param>
    public static void RegisterServer(Ixvera.IFace.Fileexporteri.IFileExporterService instance)
    {
      // Defaults to local connections only and a fresh default broker set.
      RegisterServerUsingBrokers(instance, false, new Ixvera.IFace.Fileexporteri.InterfaceBrokers());
    }

    /// <summary>
    /// Registers the local implementation as the `IFileExporterService` server with default interface brokers on the
    /// localhost or on an external ip address.
    /// </summary>
    /// <param name="instance">The implementation that should serve as the `IFileExporterService` server.</param>
    /// <param name="allowRemote">If true the connection allows external connections.</param>
    public static void RegisterServer(Ixvera.IFace.Fileexporteri.IFileExporterService instance, System.Boolean allowRemote)
    {
      // Like the overload above, but the caller chooses allowRemote; brokers are still the
      // defaults.
      RegisterServerUsingBrokers(instance, allowRemote, new Ixvera.IFace.Fileexporteri.InterfaceBrokers());
    }

    /// <summary>
    /// Registers the local implementation as the `IFileExporterService` server with user defined brokers.
    /// </summary>
    /// <param name="instance">The implementation that should serve as the `IFileExporterService` server.</param>
    /// <param name="brokers">The user defined `IInterfaceBrokers` instance.</param>
    public static void RegisterServerUsingBrokers(
      Ixvera.IFace.Fileexporteri.IFileExporterService instance,
      Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers
      )
    {
      // Local-only registration with the caller's brokers.
      RegisterServerUsingBrokers(instance, false, brokers);
    }

    /// <summary>
    /// Registers the local implementation as the `IFileExporterService` server with user defined brokers on the
    /// localhost or on an external ip address.
    /// </summary>
    /// <param name="instance">The implementation that should serve as the `IFileExporterService` server.</param>
    /// <param name="allowRemote">If true the connection allows external connections.</param>
    /// <param name="brokers">The user defined `IInterfaceBrokers` instance.</param>
    public static void RegisterServerUsingBrokers(
      Ixvera.IFace.Fileexporteri.IFileExporterService instance,
      System.Boolean allowRemote,
      Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers
      )
    {
      // Sets the protocol checksum on the shared connector before the server is registered under
      // the FILEEXPORTERI name.
      sInstance.SetProtocolChksum("519B48069318E0C6175B14ABE71F2042");
      var requiredModules = new List<string>();
      // Requires the fileexporteri module, which is the same name that proxies and stubs use to
      // look up their module id.
      requiredModules.Add("fileexporteri");
      // The lambda is the root stub factory. It captures both instance and brokers, so the brokers
      // chosen here build the root stub whenever the connector asks for it.
      sInstance.RegisterServerImpl(
          "FILEEXPORTERI",
          allowRemote,
          typeof(Ixvera.IFace.Fileexporteri.IFileExporterService),
          instance,
          (key, id, ch) => { return brokers.Fileexporteri.MakeFileExporterServiceStub(key, id, ch, brokers, instance); },
          requiredModules);
    }

    /// <summary>
    /// Unregisters the server instance that was initially registered using `RegisterServer(...)`.
    /// </summary>
    public static void UnregisterServer()
    {
      // Undoes the registration made through RegisterServer or RegisterServerUsingBrokers on the
      // shared connector.
      sInstance.UnregisterServerImpl();
    }

    /// <summary>
    /// Connects this client application to the `IFileExporterService` server running on localhost.
    /// </summary>
    /// <returns>The proxy used for interface function invocation at the server.</returns>
    public static Ixvera.IFace.Fileexporteri.IFileExporterService Connect()
    {
      // Passes null as host for the localhost connection, with default brokers.
      return ConnectUsingBrokers(null, new Ixvera.IFace.Fileexporteri.InterfaceBrokers());
    }

    /// <summary>
    /// Connects this client application to the `IFileExporterService` server running at the specified host.
    /// </summary>
    /// <param name="host">The host on which the `IFileExporterService` server is running.</param>
    /// <returns>The proxy used for interface function invocation at the server.</returns>
    public static Ixvera.IFace.Fileexporteri.IFileExporterService Connect(System.String host)
    {
      return ConnectUsingBrokers(host, new Ixvera.IFace.Fileexporteri.InterfaceBrokers());
    }

    /// <summary>
    /// Connects this client application to the `IFileExporterService` server running on localhost using user defined
    /// brokers.
    /// </summary>
    /// <param name="brokers">The user defined `IInterfaceBrokers` instance.</param>
    /// <returns>The proxy used for interface function invocation at the server.</returns>
    public static Ixvera.IFace.Fileexporteri.IFileExporterService ConnectUsingBrokers(Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers)
    {
      // Localhost connection with the caller's brokers, again passing null as host.
      return ConnectUsingBrokers(null, brokers);
    }

    /// <summary>
    /// Connects this client application to the `IFileExporterService` server running at the specified host using user
    /// defined brokers.
    /// </summary>
    /// <param name="host">The host on which the `IFileExporterService` server is running.</param>
    /// <param name="brokers">The user defined `IInterfaceBrokers` instance.</param>
    /// <returns>The proxy used for interface function invocation at the server.</returns>
    public static Ixvera.IFace.Fileexporteri.IFileExporterService ConnectUsingBrokers(System.String host, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers)
    {
      var requiredModules = new List<string>();
      requiredModules.Add("fileexporteri");
      // Opens the connection under the FILEEXPORTERI name with the fileexporteri module required,
      // matching the server registration.
      ConnectionHandler ch = sInstance.ConnectImpl("FILEEXPORTERI", host, requiredModules);

      // 9-byte connect request: stub id 0, module id 0 and the CONNECT function id, with no
      // arguments. The server stub answers it with its instance reference and its version.
      var send = ch.Allocate(9);
      Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(send.Writer, 0, ch);
      Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(send.Writer, 0, ch);
      Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(send.Writer, (int)FunctionID.FILEEXPORTERSERVICE__CONNECT, ch);
      var recv = ch.Send(send, true);
      // Reads in the order the stub wrote: first the 4-byte stub id, decoded into a client proxy
      // through the given brokers, then the version string.
      Ixvera.IFace.Fileexporteri.IFileExporterService fileExporterService = Ixvera.IFace.Fileexporteri.FileExporterServiceMarshaller.Decode(recv.Reader, ch, brokers);
      System.String serverVersion = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(recv.Reader, ch);
      // Both values are taken out before the reply buffer is freed.
      ch.Free(recv);

      // On a version mismatch this assert fails after the proxy has already been created on this
      // connection.
      Dus.Assert(serverVersion == CLIENT_VERSION,
        "Server version differs from client version (" + serverVersion + " != " + CLIENT_VERSION + ")", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\fileexporteri.ifcodegen\\generated\\cs2\\fileexporteri\\csharp2\\src\\IFileExporterService.cs", 103, "ConnectUsingBrokers");
      return fileExporterService;
    }

    /// <summary>
    /// Disconnects the given `IFileExporterService`.
    /// </summary>
    /// <param name="connectorProxy">The proxy returned by `Connect(...)` or `ConnectUsingBrokers(...)` methods.</param>
    public static void Disconnect(Ixvera.IFace.Fileexporteri.IFileExporterService connectorProxy)
    {
      // Recovers the connection handler from the proxy, so only a proxy returned by Connect or
      // ConnectUsingBrokers works here. Any other implementation makes the as-cast null, and the
      // call throws a NullReferenceException.
      sInstance.DisconnectImpl((connectorProxy as Ixvera.IFace.Fileexporteri.FileExporterServiceProxy).GetConnectionHandler());
    }

  }
}
