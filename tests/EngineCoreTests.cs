using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Xunit;

namespace Tests
{
    public class EngineCoreTests
    {
        public enum Quality { Low, High }

        public class Options
        {
            public string[] Args;
            public string Level;
            public bool Headless;
            public int? Port;
            public Quality Quality;
            public Dictionary<string, string> Features = new Dictionary<string, string>();
        }

        /// <summary>
        /// A templatable object whose children are named by their Title, as game objects are by name.
        /// </summary>
        public class Piece : ITemplatable
        {
            private readonly List<Piece> children = new List<Piece>();
            private Piece parent;

            public string Title { get; set; }
            public int Speed { get; set; }

            [TemplateIgnore]
            public TObject Template { get; set; }
            TObject ITemplatable.DefaultTemplate => null;
            ITemplateConverter ITemplatable.TemplateConverter { get; set; }
            string ITemplatable.TemplateLayer { get; set; }

            public Piece Add(string title, int speed)
            {
                var child = new Piece { Title = title, Speed = speed, parent = this };
                children.Add(child);
                return child;
            }

            public Piece Child(string title) => children.FirstOrDefault(c => c.Title == title);

            public IEnumerable<TName> GetTemplateOverrides() => Enumerable.Empty<TName>();
            IEnumerable<string> ITemplatable.GetTemplateChildren() => children.Select(c => c.Title);
            ITemplatable ITemplatable.GetTemplateChild(string name) => Child(name);
            ITemplatable ITemplatable.GetTemplateParent() => parent;
            void ITemplatable.SetTemplateChild(string name, ITemplatable child)
            {
                children.RemoveAll(c => c.Title == name);
                if (child != null)
                {
                    ((Piece)child).parent = this;
                    children.Add((Piece)child);
                }
            }
            void ITemplatable.SetUntemplated(bool untemplated) { }
        }

        private static TemplateContext PieceContext()
        {
            var context = new TemplateContext();
            context.AddTypeResolver(new DefaultTemplateTypeResolver(typeof(Piece).Assembly, "Tests"));
            return context;
        }

        private static BitStream.BitStreamContext Context()
        {
            TypeID.EnableAssembly(typeof(int).Assembly);
            TypeID.EnableType(typeof(Vector3));
            return new BitStream.BitStreamContext(null, null, true);
        }

        [Fact]
        public void CommandLineBecomesTheApplicationArguments()
        {
            var args = GameApplication.Arguments.FromString("/games/grease\n-Headless\n-level\nlevels/city.tx\n-Port\n4000\n-Unknown\n");

            Assert.Equal("/games/grease", args.Path);
            Assert.True(args.Headless);
            Assert.False(args.Server);
            Assert.Equal("levels/city.tx", args.Level);
            Assert.Equal(4000, args.Port);
        }

        [Fact]
        public void ArgumentValuesAreParsedByTheFieldTypeAndBadOnesAreRejected()
        {
            var options = ApplicationArguments.Parse<Options>("-Quality\nHigh\n-Features\nfog\non\n-Features\nfog\noff");

            Assert.Equal(Quality.High, options.Quality);
            Assert.Equal("off", options.Features["fog"]);
            Assert.Null(options.Port);
            Assert.Throws<ArgumentException>(() => ApplicationArguments.Parse<Options>("-Level"));
            Assert.Throws<ArgumentException>(() => ApplicationArguments.Parse<Options>("-Quality\nUltra"));
            Assert.Throws<ArgumentException>(() => ApplicationArguments.Parse<Options>("-Features\nfog"));
            Assert.Throws<FormatException>(() => ApplicationArguments.Parse<Options>("-Port\neighty"));
        }

        [Fact]
        public void ValuesWrittenToABitStreamReadBackFromItsBytes()
        {
            var context = Context();
            var writer = new BitStream(context, BitStream.AccessMode.Write);
            writer.WriteInt(5, 3);
            writer.WriteBool(true);
            writer.Write("grüße");
            writer.Write((string)null, typeof(string));
            writer.Write(new List<uint> { 7, 8 });
            writer.Write(new Vector3(1, 2, 3));
            writer.Write(typeof(Vector3));
            writer.Write((object)42, typeof(object));
            writer.Write(new[] { 1.5f, -2f });
            writer.WriteLong(-3);

            var reader = new BitStream(writer.Pack(), context);

            Assert.Equal(5, reader.ReadInt(3));
            Assert.True(reader.ReadBool());
            Assert.Equal("grüße", reader.Read<string>());
            Assert.Null(reader.Read<string>());
            Assert.Equal(new List<uint> { 7, 8 }, reader.Read<List<uint>>());
            Assert.Equal(new Vector3(1, 2, 3), reader.Read<Vector3>());
            Assert.Equal(typeof(Vector3), reader.Read<Type>());
            Assert.Equal(42, reader.Read(typeof(object)));
            Assert.Equal(new[] { 1.5f, -2f }, reader.Read<float[]>());
            Assert.Equal(-3L, reader.ReadLong());
            // What is left is the padding of the last byte.
            Assert.False(reader.CanRead<int>());
            Assert.Throws<EndOfStreamException>(() => reader.ReadInt());
        }

        [Fact]
        public void SeekingBackWhileWritingDropsWhatFollowsAndOpenStreamLeavesOutThePadding()
        {
            var context = Context();
            var packet = new BitStream(context, BitStream.AccessMode.Write);
            packet.WriteInt(1);
            int start = packet.Tell();
            packet.Write("half written");
            packet.Seek(start);
            packet.WriteBool(true);

            Assert.Equal(33, packet.Length);

            var bytes = packet.Pack().ToArray();
            var copy = new BitStream(context, BitStream.AccessMode.Write);
            copy.OpenStream(bytes, (8 - packet.Length % 8) % 8, BitStream.AccessMode.Read);

            Assert.Equal(1, copy.ReadInt());
            Assert.True(copy.ReadBool());
            Assert.False(copy.CanRead<bool>());
        }

        [Fact]
        public void ASynchronizedSetIsSentWholeThenAsItsChanges()
        {
            var context = Context();
            var type = typeof(SynchronizationFriendlyHashSet<int>);
            var sent = new SynchronizationFriendlyHashSet<int> { 1, 2 };

            var first = new BitStream(context, BitStream.AccessMode.Write);
            first.Write(sent, type);
            var senderCache = first.MakeSerializationContext(type);
            senderCache.Initialize(sent, type);

            var received = (SynchronizationFriendlyHashSet<int>)new BitStream(first.Pack(), context).Read(type);
            var receiverCache = first.MakeSerializationContext(type);
            receiverCache.Initialize(received, type);

            Assert.True(first.SupportsDeltaSynchronization(type));
            Assert.False(senderCache.DidValueChange(sent));

            sent.Remove(1);
            sent.Add(3);
            Assert.True(senderCache.DidValueChange(sent));
            var delta = new BitStream(context, BitStream.AccessMode.Write);
            delta.WriteDelta(sent, type, senderCache);
            new BitStream(delta.Pack(), context).ReadDelta(type, receiverCache, null);

            Assert.Equal(new[] { 2, 3 }, received.OrderBy(x => x));
            Assert.False(senderCache.DidValueChange(sent));
        }

        [Fact]
        public void AnAppliedTemplateUpdatesTheObjectInPlace()
        {
            var source = new Piece { Title = "car", Speed = 5 };
            source.Add("Wheel", 2);
            source.Add("Spoiler", 7);
            TObject template = source.CreateTemplateFromRoot(PieceContext());

            var target = new Piece { Title = "car", Speed = 1 };
            Piece wheel = target.Add("Wheel", 0);
            target.Add("Sticker", 0);
            template.ApplyTo(target, ApplyOptions.All, PieceContext());

            Assert.Equal(5, target.Speed);
            Assert.Same(wheel, target.Child("Wheel"));
            Assert.Equal(2, wheel.Speed);
            Assert.Equal(7, target.Child("Spoiler").Speed);
            Assert.Null(target.Child("Sticker"));
            Assert.Null(target.Template);

            // Without OverwriteNodes nothing new is built; DisableClear keeps what the template lacks;
            // Inherit leaves the object on the template, and breaking it goes back to its base.
            var kept = new Piece { Title = "car", Speed = 1 };
            kept.Add("Sticker", 0);
            template.ApplyTo(kept, ApplyOptions.OverwriteValues | ApplyOptions.DisableClear | ApplyOptions.Inherit, PieceContext());

            Assert.Equal(5, kept.Speed);
            Assert.Null(kept.Child("Spoiler"));
            Assert.NotNull(kept.Child("Sticker"));
            Assert.Same(template, kept.Template);
            kept.BreakTopLevelTemplate();
            Assert.Null(kept.Template);
        }

        [Fact]
        public void AnOrderedSetEnumeratesInComparerOrderAndRemovesByIdentity()
        {
            var keys = new Dictionary<string, int> { ["a"] = 3, ["b"] = 1, ["c"] = 2 };
            var set = new OrderedSet<string>(Comparer<string>.Create((x, y) => keys[x].CompareTo(keys[y])));

            Assert.True(set.Add("a") && set.Add("b") && set.Add("c"));
            Assert.False(set.Add("b"));
            Assert.Equal(new[] { "b", "c", "a" }, set);

            // An item whose sort key changed after it was added is still found.
            keys["a"] = 0;
            Assert.True(set.Remove("a"));
            Assert.False(set.Remove("a"));
            Assert.Equal(new[] { "b", "c" }, set);

            var unordered = new UnorderedSet<int>();
            Assert.True(unordered.Add(1) && unordered.Add(2) && unordered.Add(3));
            Assert.True(unordered.Remove(1));
            Assert.False(unordered.Remove(1));
            Assert.Equal(new[] { 2, 3 }, unordered.OrderBy(x => x));
            Assert.Equal(2, unordered.Count);
        }

        [Fact]
        public void GameMathRoundsHalvesAwayFromZeroAndClamps()
        {
            Assert.Equal(3f, GameMath.Round(2.5f));
            Assert.Equal(-3, GameMath.RoundInt(-2.5f));
            Assert.Equal(-3, GameMath.FloorInt(-2.1f));
            Assert.Equal(3, GameMath.CeilInt(2.1f));
            Assert.Equal(10, GameMath.Clamp(12, 0, 10));
            Assert.Equal(0f, GameMath.Clamp01(-0.5f));
            Assert.Equal(0.5f, GameMath.SmoothStep(0.5f));
            Assert.Equal(1f, GameMath.SmootherStep(4f));
            Assert.Equal(12300.0, GameMath.RoundToSignificant(12345, 3, 10), 6);
            Assert.Equal(0.0123, GameMath.RoundToSignificant(0.012345, 3, 10), 6);
        }

        [Fact]
        public void FastRandomRepeatsItsSequenceForASeed()
        {
            var a = new FastRandom(17);
            var b = new FastRandom(17);
            var draws = Enumerable.Range(0, 50).Select(_ => a.Next(6)).ToList();

            Assert.Equal(draws, Enumerable.Range(0, 50).Select(_ => b.Next(6)));
            Assert.All(draws, x => Assert.InRange(x, 0, 5));
            Assert.Equal(0, a.Next(0));
            double fraction = a.NextDouble();
            Assert.True(fraction >= 0 && fraction < 1);
            Assert.Throws<ArgumentOutOfRangeException>(() => a.Next(-1));
        }

        [Fact]
        public void StringsCrossToNativeMemoryAsUtf8()
        {
            var marshaler = UTF8StringMarshaler.GetInstance("empty");
            IntPtr native = marshaler.MarshalManagedToNative("Grüße");
            try
            {
                Assert.Equal(0xC3, System.Runtime.InteropServices.Marshal.ReadByte(native, 2));
                Assert.Equal(0, System.Runtime.InteropServices.Marshal.ReadByte(native, 7));
                Assert.Equal("Grüße", marshaler.MarshalNativeToManaged(native));
            }
            finally
            {
                marshaler.CleanUpNativeData(native);
            }
            Assert.Equal(IntPtr.Zero, marshaler.MarshalManagedToNative(null));
            Assert.Null(marshaler.MarshalNativeToManaged(IntPtr.Zero));
        }
    }
}
