// The rules the jobs rest on: the marshallers' flags, counts and required fields, and the stubs'
// answers to an unknown function id and to more releases than references.
using System;
using System.Collections.Generic;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Xunit;

namespace Ixvera.IFace.Fileexporteri.Tests
{
    /// <summary>
    /// Tests the rules the generated marshallers and stubs keep. Marshaller cases go through
    /// RoundTrip, which requires SizeOf, Encode and Decode to agree byte for byte. List decoders
    /// are fed a stream that holds only a count. Required fields are nulled one at a time to check
    /// that encoding refuses them. Stub cases share one connection per test: the constructor
    /// registers the server and connects through a NotingBroker, each test builds every stub
    /// against that broker's handler, and Dispose tears the connection down.
    /// </summary>
    public class MarshallerRuleTests
    {
        /// <summary>
        /// Encodes into a fresh stream and asserts the byte count equals SizeOf. It then rewinds
        /// and decodes, and asserts the decoder stopped exactly at the end. A size, encode or
        /// decode that disagrees by even one byte fails here.
        /// </summary>
        private static T RoundTrip<T>(T value, Func<T, int> sizeOf, Action<BinaryWriter, T> encode, Func<BinaryReader, T> decode)
        {
            var stream = new MemoryStream();
            encode(new BinaryWriter(stream), value);
            Assert.Equal(sizeOf(value), stream.Length);
            stream.Position = 0;
            T decoded = decode(new BinaryReader(stream));
            Assert.Equal(stream.Length, stream.Position);
            return decoded;
        }

        /// <summary>
        /// Builds a stream holding nothing but one 4-byte int. A list decoder given it can read its
        /// count and nothing more, so a count of 0 must finish without reading further.
        /// </summary>
        private static BinaryReader Count(int count)
        {
            var stream = new MemoryStream();
            new BinaryWriter(stream).Write(count);
            stream.Position = 0;
            return new BinaryReader(stream);
        }

        [Fact]
        public void EachOptionalFieldTravelsBehindItsOwnFlag()
        {
            // Each action sets just one optional field, so every presence flag is checked alone.
            // ShareDescription is set to an empty string, not left null.
            var mountFields = new Action<MountAttributes>[]
            {
                m => m.DomainName = "corp", m => m.UserName = "user", m => m.Password = "pw", m => m.Driveletter = "S", m => m.ShareDescription = "",
            };
            foreach (var set in mountFields)
            {
                // A fresh object each pass keeps the previous field from leaking into the next
                // case.
                var mount = new MountAttributes { ShareName = "scans", MountType = MountType.Webdav, Path = "/scans" };
                set(mount);
                Assert.Equal(mount, RoundTrip(mount, MountAttributesMarshaller.SizeOf, (w, v) => MountAttributesMarshaller.Encode(w, v, null, null), r => MountAttributesMarshaller.Decode(r, null, null)));
            }

            var fileFields = new Action<ForwardFileAttributes>[] { f => f.JobName = "job", f => f.Channel = "ch", f => f.UserName = "", f => f.TicketPath = "/t" };
            foreach (var set in fileFields)
            {
                var file = new ForwardFileAttributes { Fullpath = "/spool/1", Id = 1 };
                set(file);
                Assert.Equal(file, RoundTrip(file, ForwardFileAttributesMarshaller.SizeOf, (w, v) => ForwardFileAttributesMarshaller.Encode(w, v, null, null), r => ForwardFileAttributesMarshaller.Decode(r, null, null)));
            }

            // Covers both sides of the nullable ErrorDetails flag: absent, and a set enum value.
            foreach (var details in new ErrorDetails?[] { null, ErrorDetails.DestinationHostNotFound })
            {
                var result = new SessionResultValue { MainSessionResult = MainSessionResult.Error, ErrorDetails = details };
                Assert.Equal(result, RoundTrip(result, SessionResultValueMarshaller.SizeOf, (w, v) => SessionResultValueMarshaller.Encode(w, v, null, null), r => SessionResultValueMarshaller.Decode(r, null, null)));
            }

            // Attachements is tried as null and as an empty list. Destination uses a collection
            // initializer, which calls Add on the list the object already holds.
            foreach (var attachements in new[] { null, new List<string>() })
            {
                var email = new EmailContent { Destination = { "a@example.org" }, Attachements = attachements };
                Assert.Equal(email, RoundTrip(email, EmailContentMarshaller.SizeOf, (w, v) => EmailContentMarshaller.Encode(w, v, null, null), r => EmailContentMarshaller.Decode(r, null, null)));
            }
        }

        [Fact]
        public void NegativeListCountsAreRefused()
        {
            // Every list decoder named here gets the same count-only input.
            var decoders = new Func<BinaryReader, object>[]
            {
                r => SettingKeysMarshaller.Decode(r, null, null),
                r => SettingItemsMarshaller.Decode(r, null, null),
                r => SettingValuesMarshaller.Decode(r, null, null),
                r => SettingValuesListMarshaller.Decode(r, null, null),
                r => StringListMarshaller.Decode(r, null, null),
                r => DestinationsListMarshaller.Decode(r, null, null),
                r => AttachementsListMarshaller.Decode(r, null, null),
                r => FtpfilesListMarshaller.Decode(r, null, null),
                r => WebdavFilesListMarshaller.Decode(r, null, null),
            };
            foreach (var decode in decoders)
            {
                // A count of -1 must be rejected with InvalidDataException, not treated as a size.
                // A count of 0 must decode to an empty list. The cast needs each decoded value to
                // implement IList.
                Assert.Throws<InvalidDataException>(() => decode(Count(-1)));
                Assert.Empty((System.Collections.IList)decode(Count(0)));
            }
        }

        [Fact]
        public void RequiredFieldsMustNotBeNull()
        {
            // All encoders share one writer. Each is expected to throw, so its output is never
            // read.
            var writer = new BinaryWriter(new MemoryStream());
            var encoders = new Dictionary<string, Action>
            {
                ["item.SubKeys"] = () => PossibleValuesMarshaller.Encode(writer, new PossibleValues { SubKeys = null }, null, null),
                ["item.Values"] = () => PossibleValuesMarshaller.Encode(writer, new PossibleValues { Values = null }, null, null),
                ["item.Destination"] = () => EmailContentMarshaller.Encode(writer, new EmailContent { Destination = null }, null, null),
                ["item.Ftpfiles"] = () => FtpContentMarshaller.Encode(writer, new FtpContent { Ftpfiles = null }, null, null),
                ["item.WebdavFiles"] = () => WebdavContentMarshaller.Encode(writer, new WebdavContent { WebdavFiles = null }, null, null),
            };
            foreach (var (field, encode) in encoders)
            {
                // The message must name the field as 'item.' followed by the property, for example
                // "Non-optional element 'item.Ftpfiles'".
                Assert.Contains("Non-optional element '" + field + "'", Assert.Throws<InvalidOperationException>(encode).Message);
            }
        }
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own registration and
    /// connection, and Dispose undoes them.
    /// </summary>
    public class StubRuleTests : IDisposable
    {
        private readonly NotingBroker mBroker = new NotingBroker();
        private readonly IFileExporterService mClient;

        public StubRuleTests()
        {
            // The server is registered before the client connects through the broker.
            FileExporterServiceConnector.RegisterServer(new Service());
            mClient = FileExporterServiceConnector.ConnectUsingBrokers(mBroker);
        }

        public void Dispose()
        {
            // Teardown runs in reverse order: the client disconnects, then the server is
            // unregistered.
            FileExporterServiceConnector.Disconnect(mClient);
            FileExporterServiceConnector.UnregisterServer();
        }

        /// <summary>
        /// Lazily yields one stub per interface, 13 in all. Each is built with the same id of 1 and
        /// the same broker handler, and a new InterfaceBroker is made each time the sequence is
        /// enumerated.
        /// </summary>
        private IEnumerable<IStub> EveryStub()
        {
            var broker = new InterfaceBroker();
            var brokers = new InterfaceBrokers();
            ConnectionHandler ch = mBroker.Handler;
            yield return broker.MakeFileExporterServiceStub(null, 1, ch, brokers, null);
            yield return broker.MakeSettingsStub(null, 1, ch, brokers, null);
            yield return broker.MakeServerSessionStub(null, 1, ch, brokers, null);
            yield return broker.MakeSessionResultStub(null, 1, ch, brokers, null);
            yield return broker.MakeEmailReplyHandlerStub(null, 1, ch, brokers, null);
            yield return broker.MakeFtpReplyHandlerStub(null, 1, ch, brokers, null);
            yield return broker.MakeWebdavReplyHandlerStub(null, 1, ch, brokers, null);
            yield return broker.MakeSessionNotifyStub(null, 1, ch, brokers, null);
            yield return broker.MakeForwardSessionStub(null, 1, ch, brokers, null);
            yield return broker.MakeSourceAccessSessionStub(null, 1, ch, brokers, null);
            yield return broker.MakeMountNotificationsStub(null, 1, ch, brokers, null);
            yield return broker.MakeMountOperationMonitorStub(null, 1, ch, brokers, null);
            yield return broker.MakeMountManagementStub(null, 1, ch, brokers, null);
        }

        [Fact]
        public void UnknownFunctionIdIsFatal()
        {
            foreach (IStub stub in EveryStub())
            {
                // Five bytes are allocated: one zero byte, then the 4-byte function id 99. The
                // reader's stream is rewound so Receive sees them from the start.
                ByteStream data = mBroker.Handler.Allocate(5);
                data.Writer.Write((byte)0);
                data.Writer.Write(99);
                data.Reader.BaseStream.Position = 0;
                // Every stub must answer an id it does not know by throwing, with this exact
                // message.
                var fatal = Assert.Throws<InvalidOperationException>(() => stub.Receive(data, mBroker.Handler));
                Assert.Equal("Unsupported method: 99", fatal.Message);
            }
        }

        [Fact]
        public void ReleasingMoreThanWasHandedOutIsAsserted()
        {
            foreach (IStub stub in EveryStub())
            {
                // After one increase, releasing two returns 0. Going by that return value, a new
                // stub starts out holding one reference. Releasing one more would take the count
                // below zero, and that must throw.
                stub.IncreaseReferenceCount();
                Assert.Equal(0, stub.DecreaseReferenceCount(2));
                Assert.Equal("Negative reference count", Assert.Throws<InvalidOperationException>(() => stub.DecreaseReferenceCount(1)).Message);
            }
        }
    }
}
