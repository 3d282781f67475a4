/*
 * Tests of the template library: templates are written by the JSON, BSON and Rson writers and read
 * back, template paths are selected, binary JSON is round-tripped, plain objects and ITemplatable
 * trees go through templates and back, and load and type errors reach an error handler. Sample
 * builds a fresh template on each call, so the expected text and the written template are separate
 * instances. TemplateActivator.DefaultErrorHandler and TemplateManager.Default are process-wide.
 * The tests that change them either restore them in a finally block or load under a unique name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ixtarex.Templates;
using Ixtarex.Templates.Serialization;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class TemplatesTests
    {
        public enum Shade { Red, Blue }

        public class Part
        {
            public string Label { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// Holds one member of each kind the object converter is tested on: float, enum, DateTime,
        /// string, array, a list that holds a null, a dictionary and a nested object.
        /// </summary>
        public class Car
        {
            public string Name { get; set; }
            public float Ratio { get; set; }
            public Shade Shade { get; set; }
            public DateTime Built { get; set; }
            public string Note { get; set; }
            public int[] Gears { get; set; }
            public List<Part> Parts { get; set; }
            public Dictionary<string, int> Stock { get; set; }
            public Part Spare { get; set; }
        }

        /// <summary>
        /// A templatable object with named children, as the engine's objects are.
        /// </summary>
        public class Unit : ITemplatable
        {
            /// <summary>
            /// Child names are the titles, kept in insertion order; lookups take the first child
            /// with a matching title.
            /// </summary>
            private readonly List<Unit> children = new List<Unit>();
            /// <summary>
            /// Set by Add and SetTemplateChild and left null on a root, so GetTemplateParent
            /// returns null only for the top of a tree.
            /// </summary>
            private Unit parent;

            public string Title { get; set; }
            public Unit Target { get; set; }
            public List<Unit> Links { get; set; }

            /// <summary>
            /// Kept out of serialization, so the template is not written as a property of itself;
            /// the reader sets it, which the reference test checks with Assert.Same.
            /// </summary>
            [TemplateIgnore]
            public TObject Template { get; set; }
            TObject ITemplatable.DefaultTemplate => null;
            ITemplateConverter ITemplatable.TemplateConverter { get; set; }
            string ITemplatable.TemplateLayer { get; set; }

            /// <summary>
            /// Links the child back to this unit, so a path can be built from the root down to it.
            /// </summary>
            public Unit Add(string title)
            {
                var child = new Unit { Title = title, parent = this };
                children.Add(child);
                return child;
            }

            public IEnumerable<TName> GetTemplateOverrides() => Enumerable.Empty<TName>();
            IEnumerable<string> ITemplatable.GetTemplateChildren() => children.Select(c => c.Title);
            ITemplatable ITemplatable.GetTemplateChild(string name) => children.FirstOrDefault(c => c.Title == name);
            ITemplatable ITemplatable.GetTemplateParent() => parent;
            void ITemplatable.SetTemplateChild(string name, ITemplatable child)
            {
                // Removes every child with that name before adding, so a replaced child moves to
                // the end of the list; a null child only removes.
                children.RemoveAll(c => c.Title == name);
                if (child != null)
                {
                    ((Unit)child).parent = this;
                    children.Add((Unit)child);
                }
            }
            /// <summary>
            /// Nothing is tracked here; the tests do not check the untemplated state.
            /// </summary>
            void ITemplatable.SetUntemplated(bool untemplated) { }
        }

        /// <summary>
        /// Records each callback as a short "kind detail" string, so a test can compare the whole
        /// call sequence with one assertion.
        /// </summary>
        private class RecordingHandler : ITemplateErrorHandler
        {
            public readonly List<string> Calls = new List<string>();
            public void OnNodeTypeNotFound(TNode node) { Calls.Add("type " + node.Path); }
            public void OnPropertyNotFound(object instance, TName name) { Calls.Add("property " + name); }
            /// <summary>
            /// Only the file name is kept, so expectations don't depend on the temporary folder;
            /// returning an empty TObject lets loading go on instead of throwing.
            /// </summary>
            public TObject OnTemplateFileNotFound(string fileName) { Calls.Add("file " + Path.GetFileName(fileName)); return new TObject(); }
            public void OnReferenceNotFound(string referencePath) { Calls.Add("reference " + referencePath); }
            public void OnReferenceIgnored(object instance, TName name, string path, string referee) { Calls.Add("ignored " + path); }
            public void OnTemplateException(TObject tobject, string fileName, Exception e) { Calls.Add("exception " + Path.GetFileName(fileName) + " " + e.GetType().Name); }
        }

        /// <summary>
        /// A template over a local base, with a child object, arrays (one in "Events"), a value
        /// with an attribute and each kind of value.
        /// </summary>
        private static TObject Sample()
        {
            // Speed exists only in the base and Name is overridden by the template, so reading
            // Speed back proves that the base was kept.
            var baseTemplate = new TObject(TName.TemplateName("base"), new TValue("Speed", 3), new TValue("Name", "base"));
            var template = new TObject(TName.Empty,
                new TValue("Name", "car"),
                new TValue("Ratio", 1.5),
                new TValue("Enabled", true),
                new TValue("Nothing", null),
                new TValue("Empty", ""),
                new TArray("Gears", new TValue(1), new TValue(2), new TObject(new TValue("Tag", "car"))),
                new TObject("Events", new TArray("OnStart", new TValue("go"), new TValue("stop"))),
                new TObject(TName.ChildName("Wheel"), new TValue("Size", 17), new TValue("Brand", "car")));
            // The attribute is added after construction, under the Ratio value itself.
            template.Property("Ratio").Add(new TValue(TName.AttributeName("unit"), "m"));
            // The base has no source name, so the writer has to keep it inside the same stream.
            template.DeclaredBase = baseTemplate;
            return template;
        }

        private static void AssertReadsBackTheSample(TemplateWriter writer, MemoryStream stream, Func<Stream, TemplateReader> reader)
        {
            // The expected text comes from a separate Sample, so nothing the writer does to its
            // template can change the expectation.
            string expected = Sample().ToString("j");
            writer.WriteDefaultTemplate(Sample());
            // Copying the bytes into a new stream makes the reader start at position zero,
            // wherever the writer left the original stream.
            TObject read = reader(new MemoryStream(stream.ToArray())).ReadDefaultTemplate();

            Assert.Equal(expected, read.ToString("j"));
            Assert.Equal(3, read.ExtendedProperty("Speed").GetValue<int>());
            Assert.Equal("m", read.Property("Ratio").Attribute("unit").GetValue<string>());
        }

        [Fact]
        public void JsonTemplateIsWrittenAndReadBack()
        {
            var stream = new MemoryStream();
            AssertReadsBackTheSample(TemplateWriter.FromStream(stream, "sample.tx"), stream, s => TemplateReader.FromStream(s, "sample.tx"));
            // The local base is written as a reference, with "$" before the base's name.
            Assert.Contains("\"@base\": \"$base\"", Encoding.UTF8.GetString(stream.ToArray()));

            // A base with no source is written inline also when the template names its source.
            TObject named = Sample();
            // Even with its own source name set, the template still has a base without one, so the
            // base must be written inline for Speed to read back as 3.
            named.SourceName = "sample.tx";
            stream = new MemoryStream();
            TemplateWriter.FromStream(stream, "sample.tx").WriteDefaultTemplate(named);
            Assert.Equal(3, TemplateReader.FromStream(new MemoryStream(stream.ToArray()), "sample.tx").ReadDefaultTemplate().ExtendedProperty("Speed").GetValue<int>());
        }

        [Fact]
        public void BsonTemplateIsWrittenAndReadBack()
        {
            var stream = new MemoryStream();
            AssertReadsBackTheSample(TemplateWriter.FromStream(stream, "sample.txb"), stream, s => TemplateReader.FromStream(s, "sample.txb"));
        }

        [Fact]
        public void RsonTemplateIsWrittenAndReadBack()
        {
            var stream = new MemoryStream();
            AssertReadsBackTheSample(new RsonTemplateWriter(stream, "sample.rson"), stream, s => new RsonTemplateReader(s, "sample.rson", null));
            // The Rson format starts with these four ASCII bytes.
            Assert.Equal("Rson", Encoding.ASCII.GetString(stream.ToArray(), 0, 4));
        }

        [Fact]
        public void SelectNodesWithTheRootStartsAtTheRoot()
        {
            TObject template = Sample();

            // With true the root comes first, so "Events.OnStart" yields three nodes: the root,
            // Events and OnStart. They are compared by reference, so they must be the very
            // instances in the template.
            Assert.Equal<TNode>(new[] { template, template.Select("Events"), template.Select("Events.OnStart") },
                TemplatePath.SelectNodes(template, "Events.OnStart", true), ReferenceEqualityComparer.Instance);
        }

        [Fact]
        public void BinaryJsonIsReadBackAndOtherDataRejected()
        {
            // Covers a repeated string, an empty string, an integer, a float, a boolean, a null, a
            // nested object and an empty object.
            var token = JObject.Parse("{\"key\":\"word\",\"list\":[\"word\",\"\",1,2.5,true,null,{\"key\":\"word\"}],\"x\":{}}");
            var stream = new MemoryStream();
            using (var writer = new BinaryJsonWriter(stream, true))
            {
                writer.WriteRoot(token);
            }

            // The writer has moved the position to the end, so reading starts again from the
            // beginning.
            stream.Position = 0;
            Assert.True(JToken.DeepEquals(token, BinaryJsonReader.ReadFromStream(stream)));
            // Plain JSON text is not accepted as binary JSON.
            Assert.Throws<FileLoadException>(() => BinaryJsonReader.ReadFromStream(new MemoryStream(Encoding.UTF8.GetBytes("{\"key\":1}"))));
        }

        [Fact]
        public void ObjectBecomesATemplateAndComesBackThroughJson()
        {
            // The kind is Utc, so the value can be compared exactly after the round trip.
            var built = new DateTime(2020, 5, 17, 10, 30, 0, DateTimeKind.Utc);
            var car = new Car
            {
                Name = "car", Ratio = 0.75f, Shade = Shade.Blue, Built = built, Note = "2021-01-02T03:04:05Z",
                Gears = new[] { 1, 2, 3 },
                Parts = new List<Part> { new Part { Label = "door", Count = 2 }, null },
                Stock = new Dictionary<string, int> { { "bolt", 10 }, { "1 nut", 20 } },
                Spare = new Part { Label = "tyre", Count = 1 },
            };

            string json = TObject.FromObject(car).ToString("J");
            Car read = TemplateReader.FromString(json, "car.tx").ReadDefaultTemplate().ToObject<Car>();

            // The enum is written by name rather than by number.
            Assert.Contains("\"Blue\"", json);
            // Note is a string in timestamp form; it has to come back as the same string.
            Assert.Equal(("car", 0.75f, Shade.Blue, built, "2021-01-02T03:04:05Z"), (read.Name, read.Ratio, read.Shade, read.Built, read.Note));
            Assert.Equal(new[] { 1, 2, 3 }, read.Gears);
            Assert.Equal(2, read.Parts.Count);
            Assert.Equal(("door", 2), (read.Parts[0].Label, read.Parts[0].Count));
            // The null list element is kept in its place, so the list still holds two items.
            Assert.Null(read.Parts[1]);
            // Keys that start with a digit or contain a space come back unchanged.
            Assert.Equal(car.Stock, read.Stock);
            Assert.Equal("tyre", read.Spare.Label);
        }

        [Fact]
        public void ReferencesBetweenTemplatedObjectsAreWrittenAsPathsAndResolvedOnLoad()
        {
            var root = new Unit { Title = "root" };
            Unit a = root.Add("A");
            Unit b = root.Add("B");
            Unit c = b.Add("C");
            a.Target = c;
            a.Links = new List<Unit> { b, root };

            // With TemplateRoot set, references to objects under the root are written as paths
            // from it; for example c, B's child C, becomes "/B/C".
            var writeContext = new TemplateContext();
            writeContext.AddTypeResolver(new DefaultTemplateTypeResolver(typeof(Unit).Assembly, "Tests"));
            writeContext["TemplateRoot"] = root;
            string json = ((TObject)TemplateActivator.CreateTemplate(root, writeContext)).ToString("j");

            // The read context has only the type resolver; references are resolved against the
            // tree that is being built.
            var readContext = new TemplateContext();
            readContext.AddTypeResolver(new DefaultTemplateTypeResolver(typeof(Unit).Assembly, "Tests"));
            TObject template = TemplateReader.FromString(json, "units.tx").ReadDefaultTemplate();
            // With a null type, the type written in the template decides what is created.
            var read = (Unit)template.ToObject(null, readContext);

            Assert.Contains("\"Target\":\"/B/C\"", json);
            var readA = (Unit)((ITemplatable)read).GetTemplateChild("A");
            var readB = (Unit)((ITemplatable)read).GetTemplateChild("B");
            Assert.Same(((ITemplatable)readB).GetTemplateChild("C"), readA.Target);
            // Links resolve to the new instances in their written order: B, then the root.
            Assert.Equal(new[] { readB, read }, readA.Links);
            Assert.Same(template, read.Template);
            // The root is the only unit that counts as a template root.
            Assert.True(readA.IsTemplated() && !readA.IsTemplateRoot() && read.IsTemplateRoot());

            // An object outside the root cannot be written unless an external root is given.
            a.Target = new Unit { Title = "elsewhere" };
            Assert.Throws<TemplateException>(() => TemplateActivator.CreateTemplate(root, writeContext));
        }

        [Fact]
        public void MalformedOrMissingFilesAreReportedThroughTheErrorHandler()
        {
            string dir = Path.Combine(Path.GetTempPath(), "templates-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "cut.tx"), "{ \"$default\": { \"Name\": ");
            File.WriteAllText(Path.Combine(dir, "nodefault.tx"), "{ \"$other\": { \"Name\": 1 } }");
            File.WriteAllText(Path.Combine(dir, "version.tx"), "{ \"@version\": \"2.0\", \"$default\": {} }");
            var handler = new RecordingHandler();
            ITemplateErrorHandler previous = TemplateActivator.DefaultErrorHandler;
            try
            {
                // With the default handler still in place, the truncated file raises an exception
                // instead of returning a faulted template.
                Assert.Throws<AggregateException>(() => TObject.FromFile(Path.Combine(dir, "cut.tx")));

                TemplateActivator.DefaultErrorHandler = handler;
                // Templates the default manager already holds are dropped, so each file below is
                // loaded again and its errors reach the recording handler.
                TemplateManager.Default.ReleaseAll();
                // Truncated JSON, a file without $default, an unsupported version and a file that
                // does not exist.
                var results = new[] { "cut.tx", "nodefault.tx", "version.tx", "missing.tx" }
                    .Select(n => TObject.FromFile(Path.Combine(dir, n)).GetError()).ToArray();

                // The three unreadable files are Faulted and only the absent one is FileNotFound.
                Assert.Equal(new[] { TObject.Error.Faulted, TObject.Error.Faulted, TObject.Error.Faulted, TObject.Error.FileNotFound }, results);
                Assert.Equal(new[] { "exception cut.tx JsonReaderException", "exception nodefault.tx TemplateException",
                    "exception version.tx NotSupportedException", "file missing.tx" }, handler.Calls);
            }
            finally
            {
                // Restores the process-wide handler and empties the cache so the other tests see
                // neither this handler nor these templates.
                TemplateActivator.DefaultErrorHandler = previous;
                TemplateManager.Default.ReleaseAll();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AStreamThatFailsToLoadIsNotKeptUnderItsName()
        {
            // A fresh stream on each call, so the second load does not read a stream that was
            // already used.
            Stream Text(string json) => new MemoryStream(Encoding.UTF8.GetBytes(json));
            // A unique name keeps this test clear of templates that other tests hold under the
            // same manager.
            string name = "stream-" + Guid.NewGuid().ToString("N") + ".tx";

            Assert.ThrowsAny<Exception>(() => TemplateManager.Default.LoadTemplate(Text("{ \"$default\": { \"Name\": "), name));
            // Loading under the same name after a failure reads the new stream, so the failed load
            // was not kept.
            TObject loaded = TemplateManager.Default.LoadTemplate(Text("{ \"$default\": { \"Name\": \"car\" } }"), name);

            Assert.Equal("car", loaded.Property("Name").GetValue<string>());
            // Releases the template so the name isn't left held in the shared manager.
            TemplateManager.Default.ReleaseTemplate(loaded);
        }

        [Fact]
        public void TypeNamesResolveThroughTheContextAndUnknownOnesReachTheErrorHandler()
        {
            var context = new TemplateContext();
            // Resolves names within the Tests namespace, which includes the nested name
            // "TemplatesTests+Part".
            context.AddTypeResolver(new DefaultTemplateTypeResolver(typeof(Part).Assembly, "Tests"));
            TObject known = TemplateReader.FromString("{ \"$default\": { \"@type\": \"TemplatesTests+Part\", \"Label\": \"door\" } }", "known.tx").ReadDefaultTemplate();
            TObject unknown = TemplateReader.FromString("{ \"$default\": { \"@type\": \"NoSuchType\", \"Label\": \"door\" } }", "unknown.tx").ReadDefaultTemplate();

            Assert.Equal("door", ((Part)known.ToObject(null, context)).Label);
            // Asking for Car when the template names Part fails instead of converting.
            Assert.Throws<TemplateException>(() => known.ToObject(typeof(Car), context));
            // Without a handler on the context, an unknown type throws.
            Assert.Throws<TemplateException>(() => unknown.ToObject(null, context));

            var handler = new RecordingHandler();
            context.ErrorHandler = handler;
            // With a handler the conversion returns null, and the handler gets the path of the
            // unresolved node.
            Assert.Null(unknown.ToObject(null, context));
            Assert.Equal(new[] { "type $default" }, handler.Calls);
        }
    }
}
