using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Fileexporteri
{
  // Begin_DUS_Rule_Completeness_CVerifier
  // Begin_DUS_Data_Init_CVerifier

  public static class SettingsMarshaller
  {
    /// <summary>
    /// Returns the number of bytes needed to marshal an instance.
    /// </summary>
    /// <param name="value">The instance that should be marshalled.</param>
    /// <returns>The number of bytes needed for this instance.</returns>
    public static System.Int32 SizeOf(Ixvera.IFace.Fileexporteri.ISettings value)
    {
      // Settings always cross the connection as a 4-byte stub id.
      return 4;
    }

    /// <summary>
    /// Sends to proxy or encodes the stub-id based on the IConnectionHandler.IsServer value
    /// and the given instance to the send to the client.
    /// </summary>
    /// <param name="toSend">The `BinaryWriter` that's used to send the instance.</param>
    /// <param name="settings">The `ISettings` instance to send.</param>
    public static void Encode(BinaryWriter toSend, Ixvera.IFace.Fileexporteri.ISettings settings, ConnectionHandler ch, IInterfaceBrokers brokers)
    {
      // On the client the object must be a proxy obtained from the server; otherwise the cast is
      // null and throws.
      if (!ch.IsServer)
      {
        var proxy = settings as Ixvera.Proglibs.Ipc2.IProxy;
        toSend.Write(proxy.StubId);
      }
      else
      {
        // The server creates or reuses one stub per settings instance, so repeated
        // GetSettingsServer calls for the same object give the same id.
        var stub = ch.GetOrCreateStub(
          settings, typeof(Ixvera.IFace.Fileexporteri.ISettings),
          (key, id, handler) => { return brokers.Fileexporteri.MakeSettingsStub(key, id, handler, brokers, settings); });
        toSend.Write(stub.Id);
      }
    }

    /// <summary>
    /// Creates a new proxy at the client or retrieves the instance connected to the given stub-id at the server side.
    /// </summary>
    /// <param name="data">The encoded stub-id or the encoded `ISettings` instance.</param>
    /// <param name="ch">The `IConnectionHandler` of the underlying connection.</param>
    /// <returns>The `ISettings` instance from the server that was previously passed to Encode.</returns>
    public static Ixvera.IFace.Fileexporteri.ISettings Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
    {
      Ixvera.IFace.Fileexporteri.ISettings settings =
        null;
      // Always consumes exactly 4 bytes, which matches SizeOf.
      System.Int32 stubId = data.ReadInt32();
      if (!ch.IsServer)
      {
        settings = ch.GetOrCreateProxy(stubId, (id, handler) => { return brokers.Fileexporteri.MakeSettingsProxy(id, handler, brokers); }) as Ixvera.IFace.Fileexporteri.ISettings;
      }
      else
      {
        // On the server the id must name a live SettingsStub on this connection, or
        // GetSettingsInstance throws.
        var stub = ch.GetStub(stubId);
        settings = brokers.Fileexporteri.GetSettingsInstance(stub);
      }
      return settings;
    }

  }

  // End_DUS_Data_Init_CVerifier
  // End_DUS_Rule_Completeness_CVerifier
}
