// Stand-in for the maker's Ixvera.Proglibs.Ipc2 runtime: serves and connects over TCP on the port
// that the environment setting IPC2_PORT names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Ixvera.Proglibs.Ipc2
{
    public class Connector
    {
        private const int DEFAULT_PORT = 47311;

        private string mProtocolChksum;
        private TcpListener mListener;
        private readonly List<ConnectionHandler> mServerConnections = new List<ConnectionHandler>();

        private static int Port
        {
            get { return int.TryParse(Environment.GetEnvironmentVariable("IPC2_PORT"), out int port) ? port : DEFAULT_PORT; }
        }

        public void SetProtocolChksum(string chksum)
        {
            mProtocolChksum = chksum;
        }

        /// <summary>
        /// Listens on the loopback, or on every address when allowRemote is set. Each accepted
        /// connection gets its root stub, id 0, from the factory.
        /// </summary>
        public void RegisterServerImpl(string serviceName, bool allowRemote, Type type, object instance,
                                       Func<object, int, ConnectionHandler, IStub> factory, List<string> requiredModules)
        {
            var listener = new TcpListener(allowRemote ? IPAddress.Any : IPAddress.Loopback, Port);
            listener.Start();
            mListener = listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Accept(client, serviceName, type, instance, factory, requiredModules)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true }.Start();
        }

        public void UnregisterServerImpl()
        {
            mListener?.Stop();
            mListener = null;
            List<ConnectionHandler> connections;
            lock (mServerConnections)
            {
                connections = new List<ConnectionHandler>(mServerConnections);
            }
            connections.ForEach(ch => ch.Close());
        }

        /// <summary>
        /// The handshake names the service and the modules; the server answers whether it serves
        /// them, with its protocol checksum.
        /// </summary>
        public ConnectionHandler ConnectImpl(string serviceName, string host, List<string> requiredModules)
        {
            var client = new TcpClient(host ?? "localhost", Port);
            var writer = new BinaryWriter(client.GetStream());
            writer.Write(serviceName);
            writer.Write(requiredModules.Count);
            requiredModules.ForEach(writer.Write);
            writer.Flush();
            var reader = new BinaryReader(client.GetStream());
            bool served = reader.ReadBoolean();
            string chksum = served ? reader.ReadString() : null;
            if (!served || (mProtocolChksum != null && chksum != mProtocolChksum))
            {
                client.Close();
                throw new IOException("The server refused the connection to " + serviceName);
            }
            var ch = new ConnectionHandler(client, requiredModules, false);
            ch.Start();
            return ch;
        }

        public void DisconnectImpl(ConnectionHandler ch)
        {
            ch.Close();
        }

        private void Accept(TcpClient client, string serviceName, Type type, object instance,
                            Func<object, int, ConnectionHandler, IStub> factory, List<string> requiredModules)
        {
            try
            {
                var reader = new BinaryReader(client.GetStream());
                string requested = reader.ReadString();
                var modules = new List<string>();
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    modules.Add(reader.ReadString());
                }
                var writer = new BinaryWriter(client.GetStream());
                bool served = requested == serviceName && modules.TrueForAll(requiredModules.Contains);
                writer.Write(served);
                if (served)
                {
                    writer.Write(mProtocolChksum ?? "");
                }
                writer.Flush();
                if (!served)
                {
                    client.Close();
                    return;
                }
                var ch = new ConnectionHandler(client, requiredModules, true);
                ch.AddStub(factory(instance, 0, ch), type);
                lock (mServerConnections)
                {
                    mServerConnections.Add(ch);
                }
                ch.Closed += () => { lock (mServerConnections) { mServerConnections.Remove(ch); } };
                ch.Start();
            }
            catch (Exception)
            {
                // The client left during the handshake.
                client.Close();
            }
        }
    }
}
