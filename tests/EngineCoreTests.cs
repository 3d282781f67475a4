/*
 * Tests engine parts that need no online service: parsing launch arguments into
 * GameApplication.Arguments and into any options class, applying templates to objects that already
 * exist, UTF-8 string marshaling, relative object paths, log settings, and whether locks are
 * released when a step throws. Each test that creates a GameApplication destroys any earlier one
 * first and destroys its own in finally, so it starts and ends with no application. The
 * "GameApplication" collection turns off parallel runs, so these tests never overlap with other
 * tests that create the application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Xunit;

namespace Tests
{
    [Collection("GameApplication")]
    public class EngineCoreTests
    {
        public enum Quality { Low, High }

        /// <summary>
        /// Target type for ApplicationArguments.Parse&lt;Options&gt;. Each field's type decides how
        /// its value is read: an enum by member name, an int? that stays null when the option is
        /// absent, and a dictionary that takes a key and then a value.
        /// </summary>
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
            /// <summary>
            /// Kept in the order children are added, and Child returns the first match. Titles act
            /// as child names when templates are built and applied.
            /// </summary>
            private readonly List<Piece> children = new List<Piece>();
            private Piece parent;

            public string Title { get; set; }
            public int Speed { get; set; }

            /// <summary>
            /// Keeps the Template property itself out of any template made from a Piece.
            /// </summary>
            [TemplateIgnore]
            public TObject Template { get; set; }
            TObject ITemplatable.DefaultTemplate => null;
            ITemplateConverter ITemplatable.TemplateConverter { get; set; }
            string ITemplatable.TemplateLayer { get; set; }

            public Piece Add(string title, int speed)
            {
                // The parent is set here so that GetTemplateParent works for children built
                // through Add.
                var child = new Piece { Title = title, Speed = speed, parent = this };
                children.Add(child);
                return child;
            }

            public Piece Child(string title) => children.FirstOrDefault(c => c.Title == title);

            public IEnumerable<TName> GetTemplateOverrides() => Enumerable.Empty<TName>();
            IEnumerable<string> ITemplatable.GetTemplateChildren() => children.Select(c => c.Title);
            ITemplatable ITemplatable.GetTemplateChild(string name) => Child(name);
            ITemplatable ITemplatable.GetTemplateParent() => parent;
            /// <summary>
            /// Removes every child with this name, then adds the new child if there is one. Passing
            /// null therefore deletes the child, which is how Sticker disappears below. A child
            /// that is not a Piece throws InvalidCastException.
            /// </summary>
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
            // Makes a new context on each call, with a resolver over this assembly's "Tests"
            // namespace, so that Piece type names in a template resolve to Piece.
            context.AddTypeResolver(new DefaultTemplateTypeResolver(typeof(Piece).Assembly, "Tests"));
            return context;
        }

        [Fact]
        public void CommandLineBecomesTheApplicationArguments()
        {
            // Arguments are separated by newlines, and the first one is the path. "-level" sets
            // Level, so option names match regardless of case. A flag with no value sets its bool,
            // and "-Unknown" is skipped without an error.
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
            // Features is given twice with the key fog, and the later value "off" replaces "on".
            var options = ApplicationArguments.Parse<Options>("-Quality\nHigh\n-Features\nfog\non\n-Features\nfog\noff");

            Assert.Equal(Quality.High, options.Quality);
            Assert.Equal("off", options.Features["fog"]);
            Assert.Null(options.Port);
            // A missing value, an unknown enum member or a dictionary key with no value each throw
            // ArgumentException. A number that fails to parse instead throws FormatException.
            Assert.Throws<ArgumentException>(() => ApplicationArguments.Parse<Options>("-Level"));
            Assert.Throws<ArgumentException>(() => ApplicationArguments.Parse<Options>("-Quality\nUltra"));
            Assert.Throws<ArgumentException>(() => ApplicationArguments.Parse<Options>("-Features\nfog"));
            Assert.Throws<FormatException>(() => ApplicationArguments.Parse<Options>("-Port\neighty"));
        }

        [Fact]
        public void AnAppliedTemplateUpdatesTheObjectInPlace()
        {
            var source = new Piece { Title = "car", Speed = 5 };
            source.Add("Wheel", 2);
            source.Add("Spoiler", 7);
            // The template records Speed and both children by title.
            TObject template = source.CreateTemplateFromRoot(PieceContext());

            var target = new Piece { Title = "car", Speed = 1 };
            Piece wheel = target.Add("Wheel", 0);
            target.Add("Sticker", 0);
            // With All, values are overwritten and the missing Spoiler is built. Sticker, which
            // the template lacks, is removed. Wheel matches by title, so the same instance is
            // updated rather than replaced.
            template.ApplyTo(target, ApplyOptions.All, PieceContext());

            Assert.Equal(5, target.Speed);
            Assert.Same(wheel, target.Child("Wheel"));
            Assert.Equal(2, wheel.Speed);
            Assert.Equal(7, target.Child("Spoiler").Speed);
            Assert.Null(target.Child("Sticker"));
            Assert.Null(target.Template);

            // Without OverwriteNodes nothing new is built; DisableClear keeps what the template lacks;
            // Inherit leaves the object on the template.
            var kept = new Piece { Title = "car", Speed = 1 };
            kept.Add("Sticker", 0);
            template.ApplyTo(kept, ApplyOptions.OverwriteValues | ApplyOptions.DisableClear | ApplyOptions.Inherit, PieceContext());

            Assert.Equal(5, kept.Speed);
            Assert.Null(kept.Child("Spoiler"));
            Assert.NotNull(kept.Child("Sticker"));
            Assert.Same(template, kept.Template);
        }

        [Fact]
        public void StringsCrossToNativeMemoryAsUtf8()
        {
            var marshaler = UTF8StringMarshaler.GetInstance("empty");
            // In UTF-8, "Grüße" is G and r at bytes 0–1, ü as C3 BC at 2–3, ß as C3 9F at 4–5, e
            // at 6, and the terminator at byte 7.
            IntPtr native = marshaler.MarshalManagedToNative("Grüße");
            try
            {
                Assert.Equal(0xC3, System.Runtime.InteropServices.Marshal.ReadByte(native, 2));
                Assert.Equal(0, System.Runtime.InteropServices.Marshal.ReadByte(native, 7));
            }
            finally
            {
                // Runs in finally so the native buffer is freed even when an assertion fails.
                marshaler.CleanUpNativeData(native);
            }
            Assert.Equal(IntPtr.Zero, marshaler.MarshalManagedToNative(null));
        }

        [Fact]
        public void AParentPathFindsTheParentObject()
        {
            GameApplication.Destroy();
            GameApplication.Create(new GameApplication.Arguments { Headless = true });
            try
            {
                var garage = new World(headless: true).Root.AddGameObject(name: "Garage");
                var car = garage.AddGameObject(name: "Car");

                // ".." resolves to the parent and "." to the object itself.
                Assert.Same(garage, car.FindObject(".."));
                Assert.Same(car, car.FindObject("."));
            }
            finally
            {
                GameApplication.Destroy();
            }
        }

        [Fact]
        public void LogSettingsApplyTheirLevelsToTheLog()
        {
            GameApplication.Destroy();
            GameApplication.Create(new GameApplication.Arguments { Headless = true });
            // The Debug category is shared by the whole process. Its starting state is recorded
            // here so the test can flip it and restore it in finally.
            bool debug = Ixtarex.Log.TestLogCategory(Ixtarex.Logs.LogLevel.Debug);
            try
            {
                var settings = new World(headless: true).Root.AddComponent<Ixtarex.LogSettingsComponent>();
                settings.Debug = !debug;
                settings.Apply();
                Assert.Equal(!debug, Ixtarex.Log.TestLogCategory(Ixtarex.Logs.LogLevel.Debug));
            }
            finally
            {
                if (debug) Ixtarex.Log.EnableLogCategory(Ixtarex.Logs.LogLevel.Debug); else Ixtarex.Log.DisableLogCategory(Ixtarex.Logs.LogLevel.Debug);
                GameApplication.Destroy();
            }
        }

        /// <summary>A component whose step before each render fails.</summary>
        public class BrokenBeforeRender : Component
        {
            /// <summary>
            /// Throws on every call, so any render that reaches the before-render step fails.
            /// </summary>
            public override void OnBeforeRender(RenderInfo renderInfo) => throw new InvalidOperationException("broken step");
        }

        [Fact]
        public void ARenderWhoseBeforeRenderThrowsReleasesTheRenderMutex()
        {
            GameApplication.Destroy();
            var world = GameApplication.Create(new GameApplication.Arguments { Headless = false }).World;
            try
            {
                world.Root.AddComponent<BrokenBeforeRender>();
                Assert.Throws<InvalidOperationException>(() => world.Render());
                // A count back at one shows the exception did not leave the mutex held. A held
                // mutex would block the next Render.
                Assert.Equal(1, world.RenderMutex.CurrentCount);
            }
            finally
            {
                GameApplication.Destroy();
            }
        }

        [Fact]
        public void ASendWhoseCallbackThrowsStillReleasesTheSender()
        {
            using (var context = new GameSynchronizationContext())
            using (var queued = new System.Threading.ManualResetEventSlim())
            {
                // Signals once Send has queued its item, so ExecuteItems runs only after there is
                // work to do.
                context.WorkItemAdded += () => queued.Set();
                // Send runs on another thread because it blocks until its item has run.
                var send = System.Threading.Tasks.Task.Run(() => context.Send(_ => throw new InvalidOperationException("broken step"), null));
                Assert.True(queued.Wait(TimeSpan.FromSeconds(5)));

                // The callback's exception comes out on the thread that pumps the context.
                Assert.Throws<InvalidOperationException>(() => context.ExecuteItems());
                // The sending thread must still return; the five-second limit stops a stuck sender
                // from hanging the test.
                Assert.True(send.Wait(TimeSpan.FromSeconds(5)));
            }
        }

        [Fact]
        public void ScopesPushedOnSeveralThreadsWhilePrintingAreAllKept()
        {
            var tracker = new LoadingTracker();
            var failures = new System.Collections.Concurrent.ConcurrentQueue<Exception>();
            // Four threads each push and pop 3000 scopes while this thread prints them at the same
            // time. Exceptions from any thread are collected rather than lost.
            var workers = Enumerable.Range(0, 4).Select(_ => new System.Threading.Thread(() =>
            {
                try
                {
                    for (int i = 0; i < 3000; i++)
                    {
                        tracker.PushScope("step" + i, true);
                        tracker.PopScope("step" + i);
                    }
                }
                catch (Exception e)
                {
                    failures.Enqueue(e);
                }
            })).ToList();
            workers.ForEach(w => w.Start());
            try
            {
                // Keeps printing for as long as any worker is still pushing.
                while (workers.Any(w => w.IsAlive))
                {
                    tracker.PrintScopes();
                }
            }
            catch (Exception e)
            {
                failures.Enqueue(e);
            }
            workers.ForEach(w => w.Join());

            Assert.Empty(failures);
            tracker.UpdateTracked();
            // The expected 3000 is the number of distinct names, step0 to step2999, not the 12000
            // pushes. Scopes with the same name therefore share one tracked timing.
            Assert.Equal(3000, tracker.TrackedTiming.Count);
        }
    }
}
