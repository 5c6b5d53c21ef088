// Stand-in for the maker's Ixvera.Proglibs.Ipc2 runtime: one TCP connection with its stub and
// proxy tables. Both sides send requests over it, so a reader thread hands each answer to its
// waiting caller and runs each incoming request on a thread of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ixvera.Proglibs.Ipc2
{
    public class ConnectionHandler
    {
        // A frame is its payload length, the call number and one of these kinds, then the payload.
        private const byte ONE_WAY = 0;
        private const byte REQUEST = 1;
        private const byte ANSWER = 2;

        private readonly TcpClient mClient;
        private readonly NetworkStream mStream;
        private readonly List<string> mModules;
        private readonly object mWriteLock = new object();
        private readonly Dictionary<int, TaskCompletionSource<byte[]>> mPending = new Dictionary<int, TaskCompletionSource<byte[]>>();
        private readonly Dictionary<int, (IStub Stub, Type Type)> mStubs = new Dictionary<int, (IStub, Type)>();
        private readonly Dictionary<int, WeakReference<IProxy>> mProxies = new Dictionary<int, WeakReference<IProxy>>();
        private int mNextStubId = 1;
        private int mNextCall;
        private volatile bool mConnected = true;

        internal ConnectionHandler(TcpClient client, List<string> modules, bool isServer)
        {
            mClient = client;
            mStream = client.GetStream();
            mModules = modules;
            IsServer = isServer;
        }

        internal event Action Closed;

        public bool IsServer { get; }

        public bool IsConnected => mConnected;

        public byte GetModuleId(string module)
        {
            return (byte)mModules.IndexOf(module);
        }

        public ByteStream Allocate(int size)
        {
            return new ByteStream(new byte[size]);
        }

        public void Free(ByteStream stream)
        {
            stream?.Reader.Dispose();
        }

        /// <summary>
        /// Returns the answer, or null when no answer is awaited or the connection is lost.
        /// </summary>
        public ByteStream Send(ByteStream request, bool waitAnswer = true)
        {
            int call = Interlocked.Increment(ref mNextCall);
            var answer = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (mPending)
            {
                if (!mConnected)
                {
                    return null;
                }
                if (waitAnswer)
                {
                    mPending.Add(call, answer);
                }
            }
            Write(call, waitAnswer ? REQUEST : ONE_WAY, request.Written());
            if (!waitAnswer)
            {
                return null;
            }
            byte[] data = answer.Task.Result;
            return data == null ? null : new ByteStream(data);
        }

        public IStub GetOrCreateStub(object key, Type type, Func<object, int, ConnectionHandler, IStub> factory)
        {
            lock (mStubs)
            {
                var known = mStubs.Values.FirstOrDefault(s => ReferenceEquals(s.Stub.Key, key) && s.Type == type).Stub;
                if (known != null)
                {
                    known.IncreaseReferenceCount();
                    return known;
                }
                return AddStub(factory(key, mNextStubId++, this), type);
            }
        }

        public IStub GetStub(int id)
        {
            lock (mStubs)
            {
                return mStubs[id].Stub;
            }
        }

        public void DecreaseStubReferenceCount(IStub stub, int amount, Type type)
        {
            lock (mStubs)
            {
                if (stub.DecreaseReferenceCount(amount) == 0)
                {
                    mStubs.Remove(stub.Id);
                }
            }
        }

        public IProxy GetOrCreateProxy(int id, Func<int, ConnectionHandler, IProxy> factory)
        {
            lock (mProxies)
            {
                if (mProxies.TryGetValue(id, out var weak) && weak.TryGetTarget(out var proxy))
                {
                    proxy.IncreaseReferenceCount();
                    return proxy;
                }
                proxy = factory(id, this);
                mProxies[id] = new WeakReference<IProxy>(proxy);
                return proxy;
            }
        }

        public void RemoveProxy(int id)
        {
            lock (mProxies)
            {
                mProxies.Remove(id);
            }
        }

        internal IStub AddStub(IStub stub, Type type)
        {
            lock (mStubs)
            {
                mStubs.Add(stub.Id, (stub, type));
                return stub;
            }
        }

        internal void Start()
        {
            new Thread(Read) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Ends the connection: waiting sends get null and this side's stubs are dropped.
        /// </summary>
        internal void Close()
        {
            lock (mPending)
            {
                if (!mConnected)
                {
                    return;
                }
                mConnected = false;
                foreach (var answer in mPending.Values)
                {
                    answer.SetResult(null);
                }
                mPending.Clear();
            }
            lock (mStubs)
            {
                mStubs.Clear();
            }
            mClient.Close();
            Closed?.Invoke();
        }

        private void Write(int call, byte kind, byte[] payload)
        {
            try
            {
                var frame = new MemoryStream();
                var writer = new BinaryWriter(frame);
                writer.Write(payload.Length);
                writer.Write(call);
                writer.Write(kind);
                writer.Write(payload);
                lock (mWriteLock)
                {
                    mStream.Write(frame.ToArray());
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        private void Read()
        {
            try
            {
                var reader = new BinaryReader(mStream);
                while (true)
                {
                    int length = reader.ReadInt32();
                    int call = reader.ReadInt32();
                    byte kind = reader.ReadByte();
                    byte[] payload = reader.ReadBytes(length);
                    if (payload.Length < length)
                    {
                        break;
                    }
                    if (kind == ANSWER)
                    {
                        TaskCompletionSource<byte[]> answer;
                        lock (mPending)
                        {
                            mPending.Remove(call, out answer);
                        }
                        answer?.SetResult(payload);
                    }
                    else
                    {
                        new Thread(() => Dispatch(call, kind == REQUEST, payload)) { IsBackground = true }.Start();
                    }
                }
            }
            catch (Exception)
            {
                // The peer closed the connection or this side did.
            }
            Close();
        }

        /// <summary>
        /// An exception out of the stub ends the connection.
        /// </summary>
        private void Dispatch(int call, bool answerAwaited, byte[] payload)
        {
            try
            {
                byte[] answer = Run(payload);
                if (answerAwaited)
                {
                    Write(call, ANSWER, answer);
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// The message starts with the stub id; the stub reads the rest. Nothing of the call is
        /// held once its answer is out.
        /// </summary>
        private byte[] Run(byte[] payload)
        {
            var data = new ByteStream(payload);
            IStub stub = GetStub(IntMarshaller.Decode(data.Reader, this));
            ByteStream result = stub.Receive(data, this);
            byte[] answer = result.Written();
            Free(result);
            return answer;
        }
    }
}
