/*
 * Stands in for the file exporter service on the client. Each call becomes a request whose 9-byte
 * header holds the stub id, the module id and a function id, followed by the arguments. The
 * request goes through the shared ConnectionHandler to the matching server stub, and interface
 * results come back as stub ids that a marshaller's Decode turns into proxies. The proxy counts
 * how often it was handed out, and on ReleaseReferences or finalization it tells the server to
 * drop that many references, then removes itself from the connection's proxy table.
 */
using System;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
  internal class FileExporterServiceProxy : Ixvera.IFace.Fileexporteri.IFileExporterService, Ixvera.Proglibs.Ipc2.IProxy
  {
    /// <summary>
    /// Id of the server-side stub this proxy talks to. It is written first in every request, and it
    /// is what the marshaller's Encode writes when the client passes this proxy as an argument.
    /// </summary>
    public System.Int32 StubId { get; }

    /// <summary>
    /// Starts at 1 for the proxy's creation. ReleaseReferences sends the whole count in one
    /// message, so a proxy handed out three times makes the stub drop 3 references.
    /// </summary>
    private System.Int32 mReferenceCount = 1;
    /// <summary>
    /// Set by ReleaseReferences so that the finalizer does not release a second time.
    /// </summary>
    private System.Boolean mDisposed = false;
    private Ixvera.Proglibs.Ipc2.ConnectionHandler mConnectionHandler;
    private readonly Ixvera.IFace.Fileexporteri.IInterfaceBrokers mBrokers;
    private System.Byte mModuleId;

    internal FileExporterServiceProxy(System.Int32 stubId, Ixvera.Proglibs.Ipc2.ConnectionHandler connectionHandler, Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers)
    {
      StubId = stubId;
      mConnectionHandler = connectionHandler;
      mBrokers = brokers;
      // Looked up once by name and written as the one-byte field after the stub id in every
      // request.
      mModuleId = mConnectionHandler.GetModuleId("fileexporteri");
    }

    /// <summary>
    /// Releases the remote references if ReleaseReferences was never called. Exceptions are
    /// swallowed because one escaping a finalizer would end the process.
    /// </summary>
    ~FileExporterServiceProxy()
    {
      try
      {
        if (!mDisposed)
        {
          ReleaseReferences();
        }
      }
      catch (System.Exception)
      {
        // exception raising destructor....
      }
    }

    public void ReleaseReferences()
    {
      // Set before sending, so a send that throws still keeps the finalizer from repeating the
      // release.
      mDisposed = true;
      // Without a live connection the remove-ref message is skipped, but the local proxy entry is
      // still removed below.
      if (mConnectionHandler.IsConnected)
      {
        // 13 bytes: 4 for the stub id, 1 for the module id, 4 for the function id and 4 for the
        // reference count.
        var send = mConnectionHandler.Allocate(13);

        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(send.Writer, StubId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(send.Writer, mModuleId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(send.Writer, (int)FunctionID.FILEEXPORTERSERVICE__REMOVE_REF, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(send.Writer, mReferenceCount, mConnectionHandler);

        var data = mConnectionHandler.Send(send, true);
        mConnectionHandler.Free(data);
      }

      mConnectionHandler.RemoveProxy(StubId);
    }

    public void IncreaseReferenceCount()
    {
      lock (this)
      {
        mReferenceCount++;
      }
    }

    public Ixvera.Proglibs.Ipc2.ConnectionHandler GetConnectionHandler()
    {
      return mConnectionHandler;
    }

    public Ixvera.IFace.Fileexporteri.IServerSession RegisterClient(System.String name)
    {
      // 9 header bytes (4 stub id, 1 module id, 4 function id); the size of the marshalled name is
      // added next.
      System.Int32 toSend = 9;

      toSend += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(name);

      var send = mConnectionHandler.Allocate(toSend);
      Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(send.Writer, StubId, mConnectionHandler);
      Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(send.Writer, mModuleId, mConnectionHandler);
      Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(send.Writer, (int)FunctionID.FILEEXPORTERSERVICE_REGISTER_CLIENT, mConnectionHandler);
      Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(send.Writer, name, mConnectionHandler);

      // Begin_DUS_CS_2_Call_CVerifier
      var recv = mConnectionHandler.Send(send, true);

      // End_DUS_CS_2_Call_CVerifier
      Ixvera.Proglibs.Dus.Dus.Assert(recv != null, "The connection was lost unexpectedly during method call but 'FileExporterService.RegisterClient' has a return value or out params!", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\fileexporteri.ifcodegen\\generated\\cs2\\fileexporteri\\csharp2\\src\\FileExporterServiceProxy.cs", 100, "RegisterClient");
      // The reply holds one stub id, which becomes an IServerSession proxy. It must be decoded
      // before recv is freed.
      var result0 = Ixvera.IFace.Fileexporteri.ServerSessionMarshaller.Decode(recv.Reader, mConnectionHandler, mBrokers);

      mConnectionHandler.Free(recv);
      // Keeps the proxy reachable until the reply is handled, so its finalizer cannot send
      // remove-ref while the call is in flight.
      GC.KeepAlive(this);
      return result0;
    }

    public Ixvera.IFace.Fileexporteri.ISettings GetSettingsServer(System.String name)
    {
      // Same request layout as RegisterClient; only the function id and the decoded result type
      // differ.
      System.Int32 toSend = 9;

      toSend += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(name);

      var send = mConnectionHandler.Allocate(toSend);
      Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(send.Writer, StubId, mConnectionHandler);
      Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(send.Writer, mModuleId, mConnectionHandler);
      Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(send.Writer, (int)FunctionID.FILEEXPORTERSERVICE_GET_SETTINGS_SERVER, mConnectionHandler);
      Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(send.Writer, name, mConnectionHandler);

      // Begin_DUS_CS_2_Call_CVerifier
      var recv = mConnectionHandler.Send(send, true);

      // End_DUS_CS_2_Call_CVerifier
      Ixvera.Proglibs.Dus.Dus.Assert(recv != null, "The connection was lost unexpectedly during method call but 'FileExporterService.GetSettingsServer' has a return value or out params!", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\fileexporteri.ifcodegen\\generated\\cs2\\fileexporteri\\csharp2\\src\\FileExporterServiceProxy.cs", 121, "GetSettingsServer");
      var result0 = Ixvera.IFace.Fileexporteri.SettingsMarshaller.Decode(recv.Reader, mConnectionHandler, mBrokers);

      mConnectionHandler.Free(recv);
      GC.KeepAlive(this);
      return result0;
    }
  }
}
