using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
  // Begin_DUS_Rule_Completeness_CVerifier
  // Begin_DUS_Data_Init_CVerifier

  public static class FileExporterServiceMarshaller
  {
    /// <summary>
    /// Returns the number of bytes needed to marshal an instance.
    /// </summary>
    /// <param name="value">The instance that should be marshalled.</param>
    /// <returns>The number of bytes needed for this instance.</returns>
    public static System.Int32 SizeOf(Ixvera.IFace.Fileexporteri.IFileExporterService value)
    {
      // The reference always travels as a 4-byte stub id, whatever the instance.
      return 4;
    }

    /// <summary>
    /// Sends to proxy or encodes the stub-id based on the IConnectionHandler.IsServer value
    /// and the given instance to the send to the client.
    /// </summary>
    /// <param name="toSend">The `BinaryWriter` that's used to send the instance.</param>
    /// <param name="fileExporterService">The `IFileExporterService` instance to send.</param>
    public static void Encode(BinaryWriter toSend, Ixvera.IFace.Fileexporteri.IFileExporterService fileExporterService, ConnectionHandler ch, IInterfaceBrokers brokers)
    {
      // Clients send back the stub id their proxy already holds; passing a local object that is
      // not a proxy makes proxy null and throws here.
      if (!ch.IsServer)
      {
        var proxy = fileExporterService as Ixvera.Proglibs.Ipc2.IProxy;
        toSend.Write(proxy.StubId);
      }
      else
      {
        // On the server the same instance reuses one stub per connection, so the id stays stable
        // across calls.
        var stub = ch.GetOrCreateStub(
          fileExporterService, typeof(Ixvera.IFace.Fileexporteri.IFileExporterService),
          (key, id, handler) => { return brokers.Fileexporteri.MakeFileExporterServiceStub(key, id, handler, brokers, fileExporterService); });
        toSend.Write(stub.Id);
      }
    }

    /// <summary>
    /// Creates a new proxy at the client or retrieves the instance connected to the given stub-id at the server side.
    /// </summary>
    /// <param name="data">The encoded stub-id or the encoded `IFileExporterService` instance.</param>
    /// <param name="ch">The `IConnectionHandler` of the underlying connection.</param>
    /// <returns>The `IFileExporterService` instance from the server that was previously passed to Encode.</returns>
    public static Ixvera.IFace.Fileexporteri.IFileExporterService Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
    {
      Ixvera.IFace.Fileexporteri.IFileExporterService fileExporterService =
        null;
      // The stub id is read unconditionally, so the reader advances 4 bytes on either side.
      System.Int32 stubId = data.ReadInt32();
      if (!ch.IsServer)
      {
        // An existing proxy for this id is reused rather than duplicated, which is why proxies
        // keep a reference count.
        fileExporterService = ch.GetOrCreateProxy(stubId, (id, handler) => { return brokers.Fileexporteri.MakeFileExporterServiceProxy(id, handler, brokers); }) as Ixvera.IFace.Fileexporteri.IFileExporterService;
      }
      else
      {
        // On the server an id from the client refers to one of its own stubs, so the local
        // instance is returned instead of a proxy.
        var stub = ch.GetStub(stubId);
        fileExporterService = brokers.Fileexporteri.GetFileExporterServiceInstance(stub);
      }
      return fileExporterService;
    }

  }

  // End_DUS_Data_Init_CVerifier
  // End_DUS_Rule_Completeness_CVerifier
}
