/*
 * Receives requests on the server for one file exporter service instance and dispatches them by
 * function id. Receive reads the module byte and the function id, then reads the arguments and
 * frees the request buffer. It then calls the wrapped instance and marshals the result into a new
 * reply sized beforehand. A connect request is answered with a reference to the instance plus the
 * server version string. Remove-ref requests lower the reference count through the connection
 * handler.
 */
using System;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
  internal class FileExporterServiceStub : Ixvera.Proglibs.Ipc2.IStub
  {
    /// <summary>
    /// The implementation that calls are forwarded to; the broker's GetFileExporterServiceInstance
    /// reads it to map a stub back to its object.
    /// </summary>
    internal Ixvera.IFace.Fileexporteri.IFileExporterService Instance { get; }
    public System.Int32 Id { get; }
    public System.Object Key { get; }

    private readonly System.Byte mModuleId;
    /// <summary>
    /// Starts at 1 for the stub's creation, then changes through IncreaseReferenceCount and
    /// DecreaseReferenceCount.
    /// </summary>
    private System.Int32 mReferenceCount = 1;
    private readonly Ixvera.Proglibs.Ipc2.ConnectionHandler mConnection;
    private readonly Ixvera.IFace.Fileexporteri.IInterfaceBrokers mBrokers;
    /// <summary>
    /// Sent in the connect reply, where ConnectUsingBrokers asserts it equals the client's
    /// CLIENT_VERSION.
    /// </summary>
    private const string SERVER_VERSION = "1.2.0";

    internal FileExporterServiceStub(System.Object key, System.Int32 id,
        Ixvera.Proglibs.Ipc2.ConnectionHandler ch,
        Ixvera.IFace.Fileexporteri.IInterfaceBrokers brokers,
        Ixvera.IFace.Fileexporteri.IFileExporterService instance)
    {
      mModuleId = ch.GetModuleId("fileexporteri");

      Key = key;
      Id = id;
      mConnection = ch;
      mBrokers = brokers;
      Instance = instance;
    }

    public System.Boolean LogCall(System.Int32 methodId)
    {
      return true;
    }

    public Ixvera.Proglibs.Ipc2.ByteStream Receive(ByteStream data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch)
    {
      Ixvera.Proglibs.Ipc2.ByteStream toSend = null;

      // The module byte is read only to advance the reader; the stub id that precedes it in the
      // proxy's request is not read here.
      Ixvera.Proglibs.Ipc2.ByteMarshaller.Decode(data.Reader, ch);
      System.Int32 fId = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
      FunctionID functionId = (FunctionID)fId;
      switch (functionId)
      {
        case FunctionID.FILEEXPORTERSERVICE__CONNECT:
          {
            System.Int32 toSendSize = 0;
            // Reply size is the 4-byte stub id from SizeOf plus the encoded version string.
            toSendSize += Ixvera.IFace.Fileexporteri.FileExporterServiceMarshaller.SizeOf(Instance);
            toSendSize += Ixvera.Proglibs.Ipc2.StringMarshaller.SizeOf(SERVER_VERSION);
            toSend = ch.Allocate(toSendSize);

            // A connect request carries no arguments, so its buffer can be freed before the reply
            // is written.
            ch.Free(data);

            // On the server, Encode finds or creates the stub for Instance and writes its id,
            // which the client decodes into its root proxy. The version string follows in that
            // order.
            Ixvera.IFace.Fileexporteri.FileExporterServiceMarshaller.Encode(
                toSend.Writer,
                Instance, ch, mBrokers);

            Ixvera.Proglibs.Ipc2.StringMarshaller.Encode(
                toSend.Writer,
                SERVER_VERSION,
                ch);
          }
          break;

        case FunctionID.FILEEXPORTERSERVICE__REMOVE_REF:
          {
            // The amount is the client proxy's accumulated reference count.
            System.Int32 amount = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
            DecreaseReferenceCountLocked(amount);

            // An empty reply still answers the proxy's waiting Send.
            toSend = ch.Allocate(0);
            ch.Free(data);
          }
          break;

        case FunctionID.FILEEXPORTERSERVICE_REGISTER_CLIENT:
          {
            System.String name = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data.Reader, ch);
            // All arguments have been read, so the request buffer is released before the call into
            // the implementation.
            ch.Free(data);
            Ixvera.IFace.Fileexporteri.IServerSession result0 = Instance.RegisterClient(name);

            System.Int32 toSendSize = 0;
            toSendSize += Ixvera.IFace.Fileexporteri.ServerSessionMarshaller.SizeOf(result0);
            toSend = ch.Allocate(toSendSize);

            // The returned session gets a stub on this connection, and only its 4-byte id is sent.
            Ixvera.IFace.Fileexporteri.ServerSessionMarshaller.Encode(toSend.Writer, result0, ch, mBrokers);
          }
          break;

        case FunctionID.FILEEXPORTERSERVICE_GET_SETTINGS_SERVER:
          {
            System.String name = Ixvera.Proglibs.Ipc2.StringMarshaller.Decode(data.Reader, ch);
            ch.Free(data);
            Ixvera.IFace.Fileexporteri.ISettings result0 = Instance.GetSettingsServer(name);

            System.Int32 toSendSize = 0;
            toSendSize += Ixvera.IFace.Fileexporteri.SettingsMarshaller.SizeOf(result0);
            toSend = ch.Allocate(toSendSize);

            Ixvera.IFace.Fileexporteri.SettingsMarshaller.Encode(toSend.Writer, result0, ch, mBrokers);
          }
          break;

        default:
          // An unknown function id is fatal, and toSend stays null on this path.
          Dus.Fatal("Unsupported method: " + fId, "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\fileexporteri.ifcodegen\\generated\\cs2\\fileexporteri\\csharp2\\src\\FileExporterServiceStub.cs", 122, "Receive");
          break;
      }
      return toSend;
    }

    public void IncreaseReferenceCount()
    {
      mReferenceCount++;
    }

    public System.Int32 DecreaseReferenceCount(System.Int32 amount)
    {
      mReferenceCount -= amount;
      // For example, a count of 3 lowered by 2 returns 1; an amount larger than the count trips
      // this assert.
      Dus.Assert(mReferenceCount >= 0, "Negative reference count", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\fileexporteri.ifcodegen\\generated\\cs2\\fileexporteri\\csharp2\\src\\FileExporterServiceStub.cs", 140, "DecreaseReferenceCount");
      return mReferenceCount;
    }

    private void DecreaseReferenceCountLocked(System.Int32 amount)
    {
      // Passes this stub, the amount and the interface type to the connection handler.
      mConnection.DecreaseStubReferenceCount(this, amount, typeof(Ixvera.IFace.Fileexporteri.IFileExporterService));
    }
  }
}
