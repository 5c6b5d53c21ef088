// Stand-in for the maker's Ixvera.Proglibs.Ipc2 runtime: buffers, the stub and proxy contracts
// and the primitive marshallers, with only the members the binding calls.
using System.IO;
using System.Text;

namespace Ixvera.Proglibs.Ipc2
{
    /// <summary>
    /// One message buffer: Allocate gives one of the requested size to write, a received message
    /// comes as one to read. Free closes it, so a read after Free throws.
    /// </summary>
    public class ByteStream
    {
        private readonly byte[] mData;

        internal ByteStream(byte[] data)
        {
            mData = data;
            var stream = new MemoryStream(data);
            Reader = new BinaryReader(stream);
            Writer = new BinaryWriter(stream);
        }

        public BinaryReader Reader { get; }
        public BinaryWriter Writer { get; }

        internal byte[] Written()
        {
            return mData[..(int)Writer.BaseStream.Position];
        }
    }

    /// <summary>
    /// The receiving end of a remote object; Receive reads the module and function ids itself.
    /// </summary>
    public interface IStub
    {
        int Id { get; }
        object Key { get; }
        ByteStream Receive(ByteStream data, ConnectionHandler ch);
        void IncreaseReferenceCount();
        int DecreaseReferenceCount(int amount);
    }

    public interface IProxy
    {
        int StubId { get; }
        void ReleaseReferences();
        void IncreaseReferenceCount();
    }

    /// <summary>
    /// The same four bytes as BinaryWriter.Write(int).
    /// </summary>
    public static class IntMarshaller
    {
        public static int SizeOf(int value)
        {
            return sizeof(int);
        }

        public static void Encode(BinaryWriter toSend, int value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static int Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadInt32();
        }
    }

    public static class ByteMarshaller
    {
        public static void Encode(BinaryWriter toSend, byte value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static byte Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadByte();
        }
    }

    /// <summary>
    /// The same single byte as BinaryWriter.Write(bool).
    /// </summary>
    public static class BoolMarshaller
    {
        public static int SizeOf(bool value)
        {
            return 1;
        }

        public static void Encode(BinaryWriter toSend, bool value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static bool Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadBoolean();
        }
    }

    /// <summary>
    /// The UTF-8 byte length as an int, then the bytes.
    /// </summary>
    public static class StringMarshaller
    {
        public static int SizeOf(string value)
        {
            return sizeof(int) + Encoding.UTF8.GetByteCount(value);
        }

        public static void Encode(BinaryWriter toSend, string value, ConnectionHandler ch)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            toSend.Write(bytes.Length);
            toSend.Write(bytes);
        }

        public static string Decode(BinaryReader data, ConnectionHandler ch)
        {
            int length = data.ReadInt32();
            return Encoding.UTF8.GetString(data.ReadBytes(length));
        }
    }
}
