/*
 * Tests the engine's TCP messaging and online helpers. A message travels either as a frame (the
 * byte 0xBB, a type byte, a four-byte body length from BitConverter, then the body) or as a
 * newline-ended JSON line, and MessageReader turns received bytes back into typed messages. Frame,
 * ReadExactly and UpdateUntil are shared helpers; ScriptedSocket feeds MessageReader bytes in
 * chosen pieces, and ThrottledSocket caps what each send puts on its Wire. The last tests cover
 * network packets, synchronized collections, CRM override tables and overlapping social login
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class EngineSocialTests
    {
        /// <summary>
        /// Builds the frame a sender is expected to write: for "hello" that is 2 header bytes, 4
        /// length bytes and 5 body bytes, 11 in all, which is what the TCP test reads back.
        /// </summary>
        private static byte[] Frame(MessageReader.FormattedMessageType type, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            return new byte[] { 0xBB, (byte)type }.Concat(BitConverter.GetBytes(bytes.Length)).Concat(bytes).ToArray();
        }

        /// <summary>
        /// NetworkStream.Read may return fewer bytes than asked, so this loops until count bytes
        /// have arrived; a return of 0 means the peer closed, which fails the test instead of
        /// looping forever.
        /// </summary>
        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            var data = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(data, read, count - read);
                Assert.True(n > 0, "the socket closed early");
            }
            return data;
        }

        /// <summary>
        /// Calls the socket's Update every 5 ms until done returns true, failing after 10 seconds;
        /// the tests rely on Update to deliver received messages and to notice a close.
        /// </summary>
        private static void UpdateUntil(ISocket socket, Func<bool> done)
        {
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!done() && DateTime.UtcNow < end)
            {
                socket.Update();
                Thread.Sleep(5);
            }
            Assert.True(done(), "timed out");
        }

        [Fact]
        public async Task TcpSocketExchangesMessagesWithAListener()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint for
            // the connect.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var socket = new TcpSocket())
                {
                    var received = new List<string>();
                    bool disconnected = false;
                    socket.DataReceived += (s, e) => received.Add("data:" + Encoding.UTF8.GetString(e.Item.ToArray()));
                    socket.ControlMessageReceived += (s, e) => received.Add("control:" + Encoding.UTF8.GetString(e.Item.ToArray()));
                    socket.AnubisMessageReceived += (s, e) => received.Add("anubis:" + Encoding.UTF8.GetString(e.Item.ToArray()));
                    socket.Disconnected += (s, e) => disconnected = true;

                    await socket.ConnectAsync(IPAddress.Loopback.ToString(), ((IPEndPoint)listener.LocalEndpoint).Port, CancellationToken.None);
                    Assert.True(socket.IsConnected);
                    using (var peer = await listener.AcceptTcpClientAsync())
                    {
                        var stream = peer.GetStream();

                        // Outgoing: a framed data message, a framed control message, a JSON line.
                        Assert.Equal(5, socket.Send(new ArraySegment<byte>(Encoding.UTF8.GetBytes("hello"))));
                        // Send above returned 5, the payload length, not the 11 bytes of its
                        // frame.
                        socket.SendControlMessage(Encoding.UTF8.GetBytes("ping"));
                        socket.SendAnubisMessage(new JObject { ["id"] = 7 });
                        // BytesToSend of 0 means all three messages were written at once, leaving
                        // nothing queued for Update.
                        Assert.Equal(0, socket.BytesToSend);
                        Assert.Equal(Frame(MessageReader.FormattedMessageType.Default, "hello"), ReadExactly(stream, 11));
                        Assert.Equal(Frame(MessageReader.FormattedMessageType.Control, "ping"), ReadExactly(stream, 10));
                        // The JSON message goes out as compact text plus a newline, 9 bytes, with
                        // no frame header.
                        Assert.Equal("{\"id\":7}\n", Encoding.UTF8.GetString(ReadExactly(stream, 9)));

                        // Incoming: each kind reaches its own event, one message per update.
                        var reply = Frame(MessageReader.FormattedMessageType.Control, "pong")
                            .Concat(Frame(MessageReader.FormattedMessageType.Default, "world"))
                            .Concat(Encoding.UTF8.GetBytes("{\"ok\":true}\n")).ToArray();
                        // All three replies arrive in one write, so the reader must split them by
                        // frame length and by newline.
                        stream.Write(reply, 0, reply.Length);
                        UpdateUntil(socket, () => received.Count == 3);
                        // Each kind reaches its own event in arrival order, and the JSON line
                        // keeps its trailing newline.
                        Assert.Equal(new[] { "control:pong", "data:world", "anubis:{\"ok\":true}\n" }, received);
                    }

                    // The peer's close is seen on the next updates.
                    UpdateUntil(socket, () => disconnected);
                    // Disposing peer at the end of its using block is the close observed here;
                    // once Disconnected has fired, IsConnected is false.
                    Assert.False(socket.IsConnected);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task AnubisServerSocketDropsItsClientWhenTheSocketCloses()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var socket = new TcpSocket();
                await socket.ConnectAsync(IPAddress.Loopback.ToString(), ((IPEndPoint)listener.LocalEndpoint).Port, CancellationToken.None);
                // The Anubis socket wraps the connected TcpSocket and counts as connected only
                // once the peer's connect game JSON line has been read, which UpdateUntil waits
                // for.
                var anubis = new EngineOnline.Engine.AnubisServerSocket(socket);
                try
                {
                    bool disconnected = false;
                    anubis.Disconnected += (s, e) => disconnected = true;
                    using (var peer = await listener.AcceptTcpClientAsync())
                    {
                        var connect = Encoding.UTF8.GetBytes("{\"action\":\"connect game\"}\n");
                        peer.GetStream().Write(connect, 0, connect.Length);
                        UpdateUntil(anubis, () => anubis.IsConnected);
                    }

                    // The peer's close ends the client's connection.
                    UpdateUntil(anubis, () => disconnected);
                    Assert.False(anubis.IsConnected);
                }
                finally
                {
                    anubis.Dispose();
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        // Hands out scripted bytes, at most the given number per Receive call.
#pragma warning disable 0067
        private class ScriptedSocket : ITcpSocket
        {
            /// <summary>
            /// Bytes pushed by the test, handed out in order; Available reports how many remain.
            /// </summary>
            private readonly Queue<byte> pending = new Queue<byte>();
            public int MaxPerReceive = int.MaxValue;

            public void Push(byte[] bytes) { foreach (var b in bytes) pending.Enqueue(b); }

            public int Receive(byte[] buffer, int offset, int size)
            {
                // Returns the smallest of the space offered, MaxPerReceive and what is pending, so
                // 0 when nothing is queued; with MaxPerReceive 1 a frame arrives one byte per
                // call.
                int n = Math.Min(Math.Min(size, MaxPerReceive), pending.Count);
                for (int i = 0; i < n; i++) buffer[offset + i] = pending.Dequeue();
                return n;
            }

            /// <summary>
            /// These events are never raised, which warning 0067 would report; every send returns 0
            /// and the socket always reports connected.
            /// </summary>
            public event ItemEventHandler<ArraySegment<byte>> ControlMessageReceived;
            public event ItemEventHandler<ArraySegment<byte>> AnubisMessageReceived;
            public event EventHandler SendBufferEmpty;
            public event EventHandler Connected;
            public event EventHandler Disconnected;
            public event EventHandler DisconnectionDetected;
            public event ItemEventHandler<ArraySegment<byte>> DataReceived;
            public int SendAnubisMessage(JObject message) => 0;
            public int SendControlMessage(byte[] buffer) => 0;
            public int Available => pending.Count;
            public int BytesToSend => 0;
            public EndPoint LocalEndPoint => null;
            public EndPoint RemoteEndPoint => null;
            public bool PollWrite(int microseconds) => true;
            public int Send(ArraySegment<byte> segment) => 0;
            public int Send(List<ArraySegment<byte>> segments) => 0;
            public void Close() { }
            public Task CloseAsync(CancellationToken ct) => Task.CompletedTask;
            public void Update() { }
            public bool IsConnected => true;
            public TransportProtocol TransportProtocol => TransportProtocol.Reliable;
        }
#pragma warning restore 0067

        /// <summary>
        /// Drains one enumeration of reader.Messages, which must yield at most one message, and
        /// returns its text and type, or null and the default type when no message is whole yet.
        /// </summary>
        private static string Next(MessageReader reader, out MessageReader.FormattedMessageType type)
        {
            var messages = reader.Messages.ToList();
            Assert.True(messages.Count <= 1);
            type = messages.Count == 1 ? messages[0].MessageType : default(MessageReader.FormattedMessageType);
            return messages.Count == 1 ? Encoding.UTF8.GetString(messages[0].Data.ToArray()) : null;
        }

        [Fact]
        public void MessageReaderAssemblesMessagesThatArriveInPieces()
        {
            var socket = new ScriptedSocket { MaxPerReceive = 1 };
            var reader = new MessageReader(socket);
            MessageReader.FormattedMessageType type;

            // A frame read one byte at a time, header included, comes out once it is whole.
            socket.Push(Frame(MessageReader.FormattedMessageType.Control, "abc"));
            // The frame for "abc" is 9 bytes, so nine calls each receive one byte, and exactly one
            // call yields the message.
            var results = Enumerable.Range(0, 9).Select(i => Next(reader, out type)).ToList();
            Assert.Equal("abc", results.Single(r => r != null));
            Assert.Null(Next(reader, out type));

            // A JSON line is a message with its newline; the bytes after it wait for the next one.
            socket.MaxPerReceive = int.MaxValue;
            socket.Push(Encoding.UTF8.GetBytes("{\"a\":1}\n{\"b\":2}\n"));
            // Both lines arrive in one Receive, yet one enumeration yields only the first, newline
            // included and typed Anubis; the second comes on the next call.
            Assert.Equal("{\"a\":1}\n", Next(reader, out type));
            Assert.Equal(MessageReader.FormattedMessageType.Anubis, type);
            Assert.Equal("{\"b\":2}\n", Next(reader, out type));

            // A frame longer than the first buffer.
            var big = new string('x', 100);
            socket.Push(Frame(MessageReader.FormattedMessageType.Default, big));
            Assert.Equal(big, Next(reader, out type));
            Assert.Equal(MessageReader.FormattedMessageType.Default, type);

            // An empty line is no message, and the line after it still comes out.
            socket.Push(Encoding.UTF8.GetBytes("\n{\"c\":3}\n"));
            // The lone newline yields nothing, so over two calls exactly one returns the JSON
            // line.
            Assert.Equal("{\"c\":3}\n", Enumerable.Range(0, 2).Select(i => Next(reader, out type)).Single(r => r != null));
        }

        [Fact]
        public void MessageReaderRejectsBadFrames()
        {
            var socket = new ScriptedSocket();
            var reader = new MessageReader(socket);
            // A complete frame of length 1 whose type byte is 9 is refused.
            socket.Push(new byte[] { 0xBB, 9, 1, 0, 0, 0, 0 });
            Assert.Throws<ControlRequestFailedException>(() => reader.Messages.ToList());

            socket = new ScriptedSocket();
            reader = new MessageReader(socket) { MaxMessageSize = 16 };
            // A 17-byte body is one over MaxMessageSize 16 and is refused.
            socket.Push(Frame(MessageReader.FormattedMessageType.Default, new string('x', 17)));
            Assert.Throws<ControlRequestFailedException>(() => reader.Messages.ToList());

            socket = new ScriptedSocket();
            reader = new MessageReader(socket);
            // Four 0xFF length bytes read as -1 for a signed 32-bit length, which is refused.
            socket.Push(new byte[] { 0xBB, 0, 0xFF, 0xFF, 0xFF, 0xFF });
            Assert.Throws<ControlRequestFailedException>(() => reader.Messages.ToList());

            // The limit holds for a line too; shorter lines read together still come out.
            socket = new ScriptedSocket();
            reader = new MessageReader(socket) { MaxMessageSize = 16 };
            // The three lines are 8 bytes each, 24 together, which is over the limit of 16, yet
            // each line alone fits, so the first still comes out.
            socket.Push(Encoding.UTF8.GetBytes("{\"a\":1}\n{\"b\":2}\n{\"c\":3}\n"));
            Assert.Equal("{\"a\":1}\n", Next(reader, out _));
            socket = new ScriptedSocket();
            reader = new MessageReader(socket) { MaxMessageSize = 16 };
            // Forty bytes with no newline pass the 16-byte limit without ending a line, which
            // fails with AnubisRequestFailedException rather than the frame exception.
            socket.Push(Encoding.UTF8.GetBytes(new string('x', 40)));
            Assert.Throws<EngineOnline.Engine.AnubisRequestFailedException>(() => reader.Messages.ToList());
        }

        // A connected socket whose wire takes at most the given number of bytes per send.
        private class ThrottledSocket : TcpSocketBase
        {
            public readonly List<byte> Wire = new List<byte>();
            public int MaxPerSend;

            /// <summary>
            /// messageReader is inherited from TcpSocketBase and is set here to read from this
            /// socket.
            /// </summary>
            public ThrottledSocket() { messageReader = new MessageReader(this); }

            protected override int _Send(List<ArraySegment<byte>> buffers)
            {
                // Takes at most MaxPerSend bytes across the queued buffers in order, appends them
                // to Wire and reports how many went out.
                var bytes = buffers.SelectMany(b => b).Take(MaxPerSend).ToArray();
                Wire.AddRange(bytes);
                return bytes.Length;
            }

            public override int Available => 0;
            public override EndPoint LocalEndPoint => null;
            public override EndPoint RemoteEndPoint => null;
            public override Task CloseAsync(CancellationToken ct) => Task.CompletedTask;
            public override bool PollWrite(int microseconds) => true;
            public override bool HasSocket => true;
            public override bool IsConnected => true;
            public override int Receive(byte[] buffer, int offset, int size) => 0;
        }

        [Fact]
        public void UnsentBytesStayQueuedAndGoOutOnLaterUpdates()
        {
            var socket = new ThrottledSocket { MaxPerSend = 4 };
            int emptied = 0;
            socket.SendBufferEmpty += (s, e) => emptied++;

            var payload = Encoding.UTF8.GetBytes("0123456789");
            Assert.Equal(10, socket.Send(new ArraySegment<byte>(payload)));
            // The 10-byte payload makes a 16-byte frame; Send puts 4 bytes on the wire at once and
            // queues 12, while still returning 10, the payload length.
            Assert.Equal(12, socket.BytesToSend);
            Assert.Equal(0, emptied);

            // The queued rest is a copy: the caller may reuse its buffer.
            Array.Clear(payload, 0, payload.Length);
            // Each Update sends 4 more, so the 12 queued bytes fall to 8, 4, then 0, and
            // SendBufferEmpty fires once, when the queue empties.
            for (int i = 0; i < 3; i++)
                socket.Update();

            Assert.Equal(0, socket.BytesToSend);
            Assert.Equal(1, emptied);
            Assert.Equal(Frame(MessageReader.FormattedMessageType.Default, "0123456789"), socket.Wire.ToArray());
        }

        [Fact]
        public void NetworkPacketIsWrittenAndReadBack()
        {
            var written = NetworkPacket.CreatePacket(new BitStream(null, BitStream.AccessMode.Write), NetworkPacketType.Custom, 637000000000000000L);
            // IsEmpty is true after creation and false once the int 42 is written, so the header
            // of type and timestamp does not count as content.
            Assert.True(written.IsEmpty);
            written.BitStream.WriteInt(42);
            Assert.False(written.IsEmpty);

            // The reader takes the type from the header it peeks.
            var read = NetworkPacket.CreatePacket(new BitStream(written.BitStream.Pack(), null));
            Assert.Equal(NetworkPacketType.Custom, read.PacketType);
            Assert.Equal(637000000000000000L, read.Timestamp);
            // On the read side IsEmpty is true before the int is read and false after it.
            Assert.True(read.IsEmpty);
            Assert.Equal(42, read.BitStream.ReadInt());
            Assert.False(read.IsEmpty);
        }

        private class Seat : System.ComponentModel.INotifyPropertyChanged
        {
            private string name;
            /// <summary>
            /// The setter raises PropertyChanged on every assignment, even when the value is
            /// unchanged.
            /// </summary>
            public string Name { get => name; set { name = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Name))); } }
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        }

        [Fact]
        public void AnItemChangedAndThenRemovedIsSentAsRemoved()
        {
            var seat = new Seat { Name = "A" };
            var list = new SynchronizationFriendlyList<Seat> { seat };
            var context = list.MakeCollectionSerializationContext();
            // The context takes its starting state from the list holding one seat; the Name change
            // and the removal both come after it.
            context.Initialize(list, list.GetType());

            seat.Name = "B";
            list.Remove(seat);
            var written = new BitStream(null, BitStream.AccessMode.Write);
            context.SynchronizeTo(written);

            var read = new BitStream(written.Pack(), null);
            // Read back, the stream starts with the uint list { 0 } and then the int 0; the test
            // pins this sequence for an item that was changed and then removed.
            Assert.Equal(new uint[] { 0 }, read.Read<List<uint>>());
            Assert.Equal(0, read.ReadInt());
        }

        [Fact]
        public void AValueChangedInADictionaryIsForwarded()
        {
            var seat = new Seat { Name = "A" };
            var dictionary = new SynchronizationFriendlyDictionary<int, Seat> { { 1, seat } };
            var changed = new List<string>();
            // The dictionary passes on a value's PropertyChanged under that value's own property
            // name.
            dictionary.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            seat.Name = "B";
            Assert.Equal(new[] { "Name" }, changed);
        }

        [Fact]
        public void CrmOverrideTablesAreReadIntoFieldChangers()
        {
            var changer = new CRMDatabaseChanger(JObject.Parse(@"{
                ""Cars"": {
                    ""Level@Price"": { ""1"": ""+10"", ""2"": ""-2.5"", ""3"": ""*2"", ""4"": ""350"", ""5"": ""gold"", ""6"": null, ""7"": 8 }
                }
            }"));

            var table = changer.TableChangers.Single();
            Assert.Equal("Cars", table.TableName);
            var field = table.FieldChangers.Single();
            Assert.Equal("Level", field.IndexField);
            Assert.Equal("Price", field.FieldToChange);

            var cells = field.TableCells.ToDictionary(c => c.CellRefValue);
            // "Level@Price" splits into the index field and the field to change, and each cell key
            // is an index value. Traced: "+10" is ADD 10, "-2.5" is ADD -2.5, "*2" is MUL 2, "350"
            // and the number 8 are SET as doubles, the non-numeric "gold" is SET as text, and the
            // null cell 6 is left out.
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "7" }, cells.Keys);
            Assert.Equal((CRMTableCell.CellValueOperator.ADD, (object)10.0), (cells["1"].Operator, cells["1"].CellNewValue));
            Assert.Equal((CRMTableCell.CellValueOperator.ADD, (object)(-2.5)), (cells["2"].Operator, cells["2"].CellNewValue));
            Assert.Equal((CRMTableCell.CellValueOperator.MUL, (object)2.0), (cells["3"].Operator, cells["3"].CellNewValue));
            Assert.Equal((CRMTableCell.CellValueOperator.SET, (object)350.0), (cells["4"].Operator, cells["4"].CellNewValue));
            Assert.Equal((CRMTableCell.CellValueOperator.SET, (object)"gold"), (cells["5"].Operator, cells["5"].CellNewValue));
            Assert.Equal((CRMTableCell.CellValueOperator.SET, (object)8.0), (cells["7"].Operator, cells["7"].CellNewValue));

            // A field changer must be named index@field; parsing again replaces the tables.
            Assert.Throws<GameParameterSelectorNotFoundException>(() => changer.ParseTableChangers(JObject.Parse(@"{ ""Cars"": { ""Price"": {} } }")));
            changer.ParseTableChangers(JObject.Parse(@"{ ""Boats"": {} }"));
            Assert.Equal("Boats", changer.TableChangers.Single().TableName);
        }

        [Fact]
        public async Task OverlappingSocialRequestsWaitEachForItsOwnEnd()
        {
            // The type is found by name in the assembly holding CallbackManager and used only
            // through reflection: static GetInstance is called with no target, and
            // TriggerAutoLogin takes a bridge and a token and returns Task<SnsResult>.
            var type = typeof(EngineOnline.CallbackManager).Assembly.GetType("EngineOnline.Engine.SocialLib_private");
            var social = type.GetMethod("GetInstance").Invoke(null, null);
            var autoLogin = type.GetMethod("TriggerAutoLogin");
            using var first = new CancellationTokenSource();
            using var second = new CancellationTokenSource();
            var firstLogin = (Task<EngineOnline.Engine.SnsResult>)autoLogin.Invoke(social, new object[] { EngineOnline.Engine.SnsBridge.GameAPI, first.Token });
            var secondLogin = (Task<EngineOnline.Engine.SnsResult>)autoLogin.Invoke(social, new object[] { EngineOnline.Engine.SnsBridge.GameAPI, second.Token });

            // The second request waits beside the first, and ending the first leaves it waiting.
            Assert.False(secondLogin.IsCompleted);
            // Cancelling a request's own token ends it with SnsResult.Cancelled, while the request
            // holding the other token is still pending afterwards.
            first.Cancel();
            Assert.Equal(EngineOnline.Engine.SnsResult.Cancelled, await firstLogin);
            Assert.False(secondLogin.IsCompleted);
            second.Cancel();
            Assert.Equal(EngineOnline.Engine.SnsResult.Cancelled, await secondLogin);
        }
    }
}
