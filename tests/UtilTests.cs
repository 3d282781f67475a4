/*
 * Exercises the engine's utility layer with small private fixture types: property references over
 * nested paths, property providers and fast-access tokens; routed events across a three-node tree;
 * the reflection lookup that picks token accessors or plain reflection; volatile references;
 * string conversion; vertex byte packing; type IDs; and the race timer text. Car, Point and Engine
 * give nested data, Vehicle and Truck a two-level token chain, Material a provider, and Node a
 * routed-event node. The culture test restores the thread's culture in a finally block so later
 * tests see the original one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Ixtarex.Aspects;
using Ixtarex.Util;
using Xunit;

namespace Tests
{
    public class UtilTests
    {
        /// <summary>
        /// A struct, so a path through Position reads and writes a copy that must be stored back
        /// into the Car.
        /// </summary>
        private struct Point
        {
            public float X;
            public float Y;
        }

        private class Engine
        {
            public int Power { get; set; }
        }

        /// <summary>
        /// Engine is created up front so the Engine.Power path has an instance to write into.
        /// </summary>
        private class Car
        {
            public Point Position;
            public Engine Engine { get; set; } = new Engine();
            /// <summary>
            /// Private, reachable only through PropertyReference's local value accessors in the
            /// tests.
            /// </summary>
            private bool parked;
        }

        // A fast-access class in the shape the build's classes have: a static token lookup that
        // hands unknown members to the base one level up, and switches over the tokens.
        private class Vehicle : IFastAccess
        {
            public int Speed;
            public string Name { get; set; }
            /// <summary>
            /// Counts every call into the fast accessors, so a test can prove values went through
            /// tokens rather than reflection.
            /// </summary>
            public int FastCalls;

            /// <summary>
            /// Keys are "[module]Tests.UtilTests/Vehicle" plus the member name; a known member's
            /// token gets the caller's level in its top byte, and an unknown one gives 0. Asked
            /// from Truck with level 1, Speed yields 1 | 1 &lt;&lt; 24 = 16777217.
            /// </summary>
            protected static int GetFastToken(FastTokenKey key, int level)
            {
                string type = "[" + typeof(Vehicle).Module.Name + "]Tests.UtilTests/Vehicle";
                var map = new Dictionary<FastTokenKey, int> { [new FastTokenKey(type, "Speed")] = 1, [new FastTokenKey(type, "Name")] = 2 };
                return map.TryGetValue(key, out int token) ? token | level << 24 : 0;
            }

            /// <summary>
            /// Switches on the token alone; the level is ignored because Vehicle is the bottom of
            /// the chain. A token it does not own throws FastAccessException.
            /// </summary>
            public virtual void SetFastValue(int token, int level, object value)
            {
                FastCalls++;
                switch (token)
                {
                    case 1: Speed = (int)value; break;
                    case 2: Name = (string)value; break;
                    default: throw new FastAccessException(token);
                }
            }

            public virtual object GetFastValue(int token, int level)
            {
                FastCalls++;
                // Name is cast to object so both branches of the conditional share a type with the
                // boxed Speed.
                return token == 1 ? Speed : token == 2 ? (object)Name : throw new FastAccessException(token);
            }
        }

        private class Truck : Vehicle
        {
            public float Load;

            /// <summary>
            /// Hides Vehicle's static lookup: Load is claimed at level 0, and any other key is
            /// passed to Vehicle one level higher.
            /// </summary>
            protected static new int GetFastToken(FastTokenKey key, int level)
            {
                if (key.Equals(new FastTokenKey("[" + typeof(Truck).Module.Name + "]Tests.UtilTests/Truck", "Load")))
                    return 1 | level << 24;
                return Vehicle.GetFastToken(key, level + 1);
            }

            public override void SetFastValue(int token, int level, object value)
            {
                // A nonzero level means the token belongs to a base class, so token 1 here can be
                // Vehicle's Speed rather than Load.
                if (level != 0) { base.SetFastValue(token, level - 1, value); return; }
                FastCalls++;
                // Unboxes to float exactly, so the value must already be a float; the type check
                // at the PropertyReference level rejects others first.
                Load = (float)value;
            }

            public override object GetFastValue(int token, int level)
            {
                if (level != 0) return base.GetFastValue(token, level - 1);
                FastCalls++;
                return Load;
            }
        }

        /// <summary>
        /// Only names in the values dictionary are provided; Shader is a real field and stays an
        /// ordinary member. Every provided property reports type string.
        /// </summary>
        private class Material : IPropertyProvider
        {
            private readonly Dictionary<string, object> values = new Dictionary<string, object> { ["Tint"] = "red" };
            public string Shader = "lit";
            public IEnumerable<string> GetPropertyNames() { return values.Keys; }
            public bool ProvidesAllUnknownProperties() { return false; }
            public bool HasProperty(string name) { return values.ContainsKey(name); }
            public Type GetPropertyType(string name) { return typeof(string); }
            public object GetPropertyValue(string name) { return values[name]; }
            public IEnumerable<Attribute> GetPropertyAttributes(string name) { return new Attribute[0]; }
            public void SetPropertyValue(string name, object value) { values[name] = value; }
            public event EventHandler PropertyProviderChanged;
        }

        [Fact]
        public void PropertyReferenceReadsAndWritesANestedPath()
        {
            var car = new Car();
            // Bound to the car instance, so GetValue and SetValue need no target.
            var power = PropertyReference.FromNames(car, new[] { "Engine", "Power" });
            power.SetValue(250);
            Assert.Equal(250, car.Engine.Power);
            Assert.Equal(250, power.GetValue());

            // A path through a struct writes the changed copy back into its owner.
            var x = PropertyReference.FromNames(typeof(Car), new[] { "Position", "X" });
            x.SetValue(car, 3f);
            Assert.Equal(3f, car.Position.X);
            Assert.Equal(3f, x.GetValue(car));
            Assert.Equal(typeof(float), x.PropertyType);
        }

        [Fact]
        public void PropertyReferenceRulesAndErrors()
        {
            var car = new Car();
            // A missing name inside a path makes FromNames return null, while a direct reference
            // to a missing member fails only when read.
            Assert.Null(PropertyReference.FromNames(typeof(Car), new[] { "Position", "Z" }));
            Assert.Throws<InvalidOperationException>(() => new PropertyReference(typeof(Car), "Missing").GetValue(car));

            // Private members are reached by name, as the EnabledIf/VisibleIf attributes do.
            PropertyReference.SetLocalValue(car, "parked", true);
            Assert.Equal(true, PropertyReference.GetLocalValue(car, "parked"));

            // A provider's own names go to the provider; its real members stay members.
            var material = new Material();
            var tint = new PropertyReference(material, "Tint");
            Assert.True(tint.IsProvided);
            tint.SetValue("blue");
            Assert.Equal("blue", material.GetPropertyValue("Tint"));
            Assert.False(new PropertyReference(material, "Shader").IsProvided);

            // Writes through a fast accessor are checked against the member's type first.
            var load = new PropertyReference(new Truck(), "Load");
            Assert.True(load.IsFast);
            // Null and a string are refused before the accessor runs; only a float reaches
            // Truck.SetFastValue.
            Assert.Throws<ArgumentNullException>(() => load.SetValue(null));
            Assert.Throws<InvalidOperationException>(() => load.SetValue("heavy"));
            load.SetValue(2.5f);
            Assert.Equal(2.5f, load.GetValue());
        }

        private class Node : IRoutedEventNode
        {
            /// <summary>
            /// Created lazily: a node never given a handler answers null when asked with create
            /// false, as the lone node at the end of the strategy test is.
            /// </summary>
            private RoutedEventNodeHandlers handlers;

            public Node(string name, Node parent) { Name = name; Parent = parent; }

            public string Name { get; }
            public IRoutedEventNode Parent { get; }

            public IRoutedEventNodeHandlers GetRoutedEventNodeHandlers(bool create)
            {
                if (handlers == null && create)
                    handlers = new RoutedEventNodeHandlers();
                return handlers;
            }
        }

        /// <summary>
        /// Each handler records "receiver&lt;source" and writes Handled outright, true only on the
        /// node named stopAt; passing "none" matches no node, so the route runs to its end.
        /// </summary>
        private static List<string> Listen(RoutedEvent<RoutedEventArgs> routedEvent, string stopAt, params Node[] nodes)
        {
            var calls = new List<string>();
            foreach (var node in nodes)
                node.AddHandler(routedEvent, (sender, e) =>
                {
                    calls.Add(((Node)sender).Name + "<" + ((Node)e.Source).Name);
                    e.Handled = ((Node)sender).Name == stopAt;
                });
            return calls;
        }

        [Fact]
        public void RoutedEventBubblesFromTheSourceToTheRootUntilHandled()
        {
            var world = new Node("world", null);
            var car = new Node("car", world);
            var wheel = new Node("wheel", car);
            var hit = new RoutedEvent<RoutedEventArgs>();

            var calls = Listen(hit, "none", world, car, wheel);
            wheel.RaiseEvent(hit, new RoutedEventArgs());
            Assert.Equal(new[] { "wheel<wheel", "car<wheel", "world<wheel" }, calls);

            // A second handler on car marks the event handled, so world is not reached.
            Listen(hit, "car", car);
            calls.Clear();
            wheel.RaiseEvent(hit, new RoutedEventArgs());
            Assert.Equal(new[] { "wheel<wheel", "car<wheel" }, calls);
        }

        [Fact]
        public void RoutedEventStrategiesAndHandlerTables()
        {
            var world = new Node("world", null);
            var car = new Node("car", world);
            var wheel = new Node("wheel", car);

            // A tunnel runs from the root down to the source: world, then car, which stops it
            // before wheel.
            var tunnel = new RoutedEvent<RoutedEventArgs>(RoutingStrategy.Tunnel);
            var calls = Listen(tunnel, "car", world, car, wheel);
            wheel.RaiseEvent(tunnel, new RoutedEventArgs());
            Assert.Equal(new[] { "world<wheel", "car<wheel" }, calls);

            var direct = new RoutedEvent<RoutedEventArgs>(RoutingStrategy.Direct);
            calls = Listen(direct, "none", world, car, wheel);
            // A direct event reaches only the node that raised it, so world and wheel handlers
            // stay silent.
            car.RaiseEvent(direct, new RoutedEventArgs());
            Assert.Equal(new[] { "car<car" }, calls);

            // Handlers are kept per event, a second add of one delegate is ignored, and removal
            // stops it.
            var other = new RoutedEvent<RoutedEventArgs>();
            int count = 0;
            RoutedEventHandler<RoutedEventArgs> handler = (s, e) => count++;
            car.AddHandler(other, handler);
            // The same delegate added twice is kept once, so one raise gives count 1.
            car.AddHandler(other, handler);
            car.RaiseEvent(other, new RoutedEventArgs());
            Assert.Equal(1, count);
            car.RemoveHandler(other, handler);
            car.RaiseEvent(other, new RoutedEventArgs());
            // Removing from a node with no handler table does not throw.
            new Node("lone", null).RemoveHandler(other, handler);
            Assert.Equal(1, count);
        }

        [Fact]
        public void FieldsAndPropertiesAreReadAndWrittenThroughFastAccessTokens()
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static;
            var truck = new Truck();
            var speed = MoreReflection.GetFieldOrProperty(typeof(Truck), "Speed", flags);
            var name = MoreReflection.GetFieldOrProperty(typeof(Truck), "Name", flags);
            var load = MoreReflection.GetFieldOrProperty(typeof(Truck), "Load", flags);
            // A public field and a property of an IFastAccess type come back as token-based infos.
            Assert.IsType<FieldOrPropertyInfo_FastField>(speed);
            Assert.IsType<FieldOrPropertyInfo_FastProperty>(name);

            speed.SetValue(truck, 90);
            name.SetValue(truck, "hauler");
            load.SetValue(truck, 4f);
            Assert.Equal((90, "hauler", 4f), (truck.Speed, truck.Name, truck.Load));
            Assert.Equal(new object[] { 90, "hauler", 4f }, new[] { speed.GetValue(truck), name.GetValue(truck), load.GetValue(truck) });
            // Three writes and three reads, each counted once: Load by Truck at level 0, Speed and
            // Name by Vehicle after Truck passes them down.
            Assert.Equal(6, truck.FastCalls);
        }

        /// <summary>
        /// Not IFastAccess, so its members are reached by ordinary reflection.
        /// </summary>
        private class Trailer
        {
            public int Length { get; private set; }
        }

        [Fact]
        public void TypesWithoutTokensGoThroughReflection()
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static;
            var trailer = new Trailer();
            var length = MoreReflection.GetFieldOrProperty(typeof(Trailer), "Length", flags);
            Assert.IsType<FieldOrPropertyInfo_Property>(length);
            // The private setter is still used by the reflection info.
            length.SetValue(trailer, 12);
            Assert.Equal(12, length.GetValue(trailer));
            // An unknown member name gives null rather than throwing.
            Assert.Null(MoreReflection.GetFieldOrProperty(typeof(Trailer), "Width", flags));
        }

        private class Part : IVolatileObject
        {
            public event ValueChangedEventHandler<object> ReferenceChanged;
            /// <summary>
            /// Announces a replacement object to whatever wrapper follows this one.
            /// </summary>
            public void OnReferenceChanged(object newReference) { ReferenceChanged?.Invoke(this, new ValueChangedEventArgs<object>(this, newReference)); }
        }

        [Fact]
        public void VolatileReferenceFollowsTheAnnouncedReplacementOnly()
        {
            Part first = new Part(), second = new Part(), third = new Part();
            var reference = VolatileReference.Create(first);
            // Moves the wrapper from first to second; from now on it follows second's
            // announcements.
            VolatileReference.ChangeReference(first, second);
            Assert.Same(second, reference.Reference);

            // The replaced object no longer redirects the wrapper; the current one does.
            first.OnReferenceChanged(third);
            Assert.Same(second, reference.Reference);
            second.OnReferenceChanged(third);
            Assert.Same(third, reference.Reference);
        }

        private enum Cell { Empty, Road, House }

        [Fact]
        public void StringConvertParsesAndFormatsValues()
        {
            int number = 0;
            Assert.True(StringConvert.TryParseString("42", ref number));
            Assert.Equal(42, number);
            var cell = Cell.Empty;
            Assert.True(StringConvert.TryParseString("House", ref cell));
            Assert.Equal(Cell.House, cell);
            var when = default(Guid);
            // Only the parse result is checked; the parsed Guid itself is not compared.
            Assert.True(StringConvert.TryParseString("0f8fad5b-d9cb-469f-a165-70867728950e", ref when));
            Assert.Equal("Road", StringConvert.ToString(Cell.Road));

            // A failed parse answers false and leaves the value as it was.
            Assert.False(StringConvert.TryParseString("lots", ref number));
            Assert.Equal(42, number);
            Assert.False(StringConvert.TryParseString("Tower", ref cell));

            // A number is written as it is read, whatever the machine's culture.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // Under French culture formatting 1.5 would read as "1,5"; the round trip shows
                // ToString and TryParseString agree whatever the current culture.
                CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
                float fraction = 0;
                Assert.True(StringConvert.TryParseString(StringConvert.ToString(1.5f), ref fraction));
                Assert.Equal(1.5f, fraction);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void VertexValuesOfIntTypeAreWrittenAsIntegers()
        {
            var v = new Ixtarex.Engine.Vector4(3f, -2f, 0f, 0f);
            // The first two components come out as 32-bit integers at byte offsets 0 and 4, not as
            // floats.
            byte[] bytes = Game.Utils.ByteArrayUtils.Vector4ToByteArray(v, Ixtarex.Engine.VertexAttributeTypes.Int, 4, 2);
            Assert.Equal(new[] { 3, -2 }, new[] { BitConverter.ToInt32(bytes, 0), BitConverter.ToInt32(bytes, 4) });
        }

        [Fact]
        public void TypeIDsMapEnabledTypesBothWays()
        {
            // Both the generic definition and its argument are enabled, which lets the constructed
            // List<Car> get an ID.
            TypeID.EnableType(typeof(Car));
            TypeID.EnableType(typeof(List<>));
            var id = TypeID.FromType(typeof(List<Car>));
            Assert.True(id.IsConstructedGenericType);
            Assert.Equal(typeof(List<Car>), TypeID.GetType(id));
            Assert.Equal(id, typeof(List<Car>).GetTypeID());

            // Trailer was never enabled: the default throws, and throwOnFail false gives
            // TypeID.Null instead.
            Assert.Throws<InvalidOperationException>(() => TypeID.FromType(typeof(Trailer)));
            Assert.Equal(TypeID.Null, TypeID.FromType(typeof(Trailer), throwOnFail: false));
            // A raw ID with no enabled type maps back to null when throwOnFail is false.
            Assert.Null(TypeID.GetType(TypeID.FromValue(12345), throwOnFail: false));
        }

        [Fact]
        public void TheMachineTimerPadsMillisecondsOnTheLeft()
        {
            // A race time of one minute, two seconds and 5, 50 or 500 milliseconds, as the event's
            // end-of-race popup shows it.
            foreach (var (ms, shown) in new[] { (62005, "01:02:005"), (62050, "01:02:050"), (62500, "01:02:500") })
                Assert.Equal(shown, UserInterface.Utilities.TextUtilities.GetMachineTimer(Ixtarex.Engine.Time.FromMilliseconds(ms), UserInterface.Utilities.TextUtilities.TimeType.Minutes));
        }
    }
}
