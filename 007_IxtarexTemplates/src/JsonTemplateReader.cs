/*
 * Reads a JSON, BSON or Rson stream into template objects. The whole root is loaded once into a
 * JObject, and each property starting with "$" becomes a TObject built recursively from JSON
 * objects, arrays and values. Load runs lazily on the first call to ReadDefaultTemplate or
 * GetLayerNames. It fills the default template, the list of local templates and the declared
 * layers, and reading each template depends on what was filled before it. Base references are
 * bound to templates read earlier in the same file, or through TemplateManager.Default, either at
 * once or as queued tasks that Load waits for and applies at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Bson;

using Ixtarex.Util;
using Ixtarex.Templates.Serialization;

namespace Ixtarex.Templates
{
    /// <summary>
    /// Provides the reading process of a json source as a template.
    /// </summary>
    public class JsonTemplateReader : TemplateReader
    {
        /// <summary>
        /// Holds the template whose name is "default"; Load throws when the file has none.
        /// </summary>
        TObject defaultTemplate;
        /// <summary>
        /// Holds this file's templates in property order. BindBase searches this list, so only
        /// templates read before the current one are found locally. A template cannot find itself,
        /// because it is added only after ReadTemplate returns.
        /// </summary>
        List<TObject> localTemplates;
        List<string> declaredLayers;

        /// <summary>
        /// The constructor sets exactly one of reader and binaryReader, depending on the format;
        /// LoadRoot uses whichever one is present.
        /// </summary>
        JsonReader reader;
        BinaryJsonReader binaryReader;
        string sourceName;
        Version version;

        /// <summary>
        /// Set only at the end of a Load that throws nothing, so later calls to ReadDefaultTemplate
        /// and GetLayerNames reuse the parsed result.
        /// </summary>
        bool loaded = false;

        /// <summary>
        /// Pending base lookups, each pairing a node with the base template found for it. Null
        /// means parallelization is off, and the Parallelize getter reports exactly that.
        /// </summary>
        List<Task<KeyValuePair<TNode, TObject>>> dependencies;

        /// <summary>
        /// Initializes a new instance of template reader using json as the source.
        /// </summary>
        /// <param name="stream">The stream which will be read.</param>
        /// <param name="sourceName">The name of the source in order to give context to error messages.</param>
        /// <param name="excludeLayers">Layers to be excluded when merging template layers. If null, all layers 
        /// declared in the resource will be used.</param>
        [Preserve]
        public JsonTemplateReader(Stream stream, string sourceName, List<string> excludeLayers) : this(stream, sourceName, JsonTemplateFormat.Json, excludeLayers)
        {
        }

        /// <summary>
        /// Auto is resolved by reading the stream header, so the stream must be seekable. The
        /// public constructor always passes Json.
        /// </summary>
        protected JsonTemplateReader(Stream stream, string sourceName, JsonTemplateFormat jsonFormat, List<string> excludeLayers)
        {
            if (jsonFormat == JsonTemplateFormat.Auto)
                jsonFormat = AutoDetectFormat(stream);

            // The Rson reader is created with leaveOpen false, so disposing this reader also
            // disposes the stream.
            if (jsonFormat == JsonTemplateFormat.Bson)
                reader = new BsonDataReader(stream);
            else if (jsonFormat == JsonTemplateFormat.Rson)
                this.binaryReader = new BinaryJsonReader(stream, false);
            else
                // Dates stay strings: ValueConverter writes them as ISO 8601 text and parses them back.
                reader = new JsonTextReader(new StreamReader(stream)) { DateParseHandling = DateParseHandling.None };

            this.sourceName = sourceName;
            this.localTemplates = new List<TObject>();
            // Leaves dependencies null, so base templates are resolved synchronously unless a
            // caller enables parallelization before the first read.
            this.Parallelize = false;
            ExcludedLayers = excludeLayers;
        }

        /// <summary>
        /// Rson is recognized by its four-character tag, and BSON by a leading Int32 equal to the
        /// stream length, since a BSON document begins with its own size. For example, a 120-byte
        /// stream whose first four bytes encode 120 is treated as BSON. A stream shorter than four
        /// bytes, or one matching neither test, falls back to text JSON.
        /// </summary>
        static JsonTemplateFormat AutoDetectFormat(Stream stream)
        {
            byte[] header = new byte[4];
            int read = stream.Read(header, 0, 4);
            // Rewinding lets the chosen reader read the header again as part of the document.
            stream.Seek(0, SeekOrigin.Begin);

            if (read == 4 && header[0] == 'R' && header[1] == 's' && header[2] == 'o' && header[3] == 'n')
                return JsonTemplateFormat.Rson;

            if (read == 4 && BitConverter.ToInt32(header, 0) == stream.Length)
                return JsonTemplateFormat.Bson;

            return JsonTemplateFormat.Json;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="JsonTemplateReader"/> will parallelize tasks.
        /// </summary>
        /// <value><c>true</c> if parallelize; otherwise, <c>false</c>.</value>
        public bool Parallelize
        {
            get
            {
                return dependencies != null;
            }
            set
            {
                // Enabling twice keeps the existing list. Disabling throws once a lookup is
                // queued, because Load only waits for and applies queued lookups while
                // dependencies is non-null.
                if (value && dependencies == null)
                    dependencies = new List<Task<KeyValuePair<TNode, TObject>>>();
                else if (!value && dependencies != null)
                {
                    if (dependencies.Any())
                        throw new InvalidOperationException("The current reader cannot disable parallelization while having any dependencies already set.");

                    dependencies = null;
                }
            }
        }

        /// <summary>
        /// Gets the excluded layers when reading the template.
        /// </summary>
        /// <value>The excluded layers.</value>
        public List<string> ExcludedLayers { get; protected set; }

        /// <summary>
        /// Reads the default template from the json source.
        /// </summary>
        /// <returns>The default template found or null if no default template could be found.</returns>
        public override TObject ReadDefaultTemplate()
        {
            if (!loaded)
                Load();

            return defaultTemplate;
        }

        void Load()
        {
            // The whole root is held in memory before any template is built.
            JObject root = LoadRoot();

            if (root == null || root.Type != JTokenType.Object)
            {
                throw new TemplateException(MakeExceptionMessage("File contains no root json object."));
            }

            // System.Version parses the string, so "0.1" is accepted and "1.0" is rejected below.
            // A string without a minor part, such as "1", makes the Version constructor throw.
            string version = root.Value<string>("@version");

            if (version != null)
                this.version = new Version(version);
            else
                this.version = new Version(0, 0);

            if (this.version != new Version(0, 1) && this.version != new Version(0, 0))
                throw new NotSupportedException(MakeExceptionMessage("Template file version '" + version + "' not supported"));

            // Properties are handled in document order, and that order matters. "@layers" must
            // come before the templates it should apply to, and a local base reference only sees
            // templates already read.
            foreach (JProperty property in root.Properties())
            {
                if (property.Name == "@layers")
                {
                    declaredLayers = property.Value.Values<string>().ToList();

                    if (ExcludedLayers != null)
                        declaredLayers = declaredLayers.Except(ExcludedLayers).ToList();
                }
                else if (property.Name.StartsWith("$"))
                {
                    TObject template = ReadTemplate(property);

                    localTemplates.Add(template);

                    if (template.Name.Name == "default")
                        this.defaultTemplate = template;
                }
                else if (property.Name != "@version" && property.Name != "@options")
                {
                    throw new TemplateException(MakeExceptionMessage("Template '" + property.Name + "' directive not supported."));
                }
            }

            if (this.defaultTemplate == null)
            {
                // A file without a template named default is rejected, even if it holds other
                // templates.
                throw new TemplateException();
            }

            // Queued base lookups run while the templates are being read. They are awaited here,
            // and their results are assigned to DeclaredBase only after every template exists.
            // Task.WaitAll rethrows task failures, such as an unresolved base name, wrapped in an
            // AggregateException.
            if (Parallelize && dependencies.Any())
            {
                Task[] waitable = dependencies.ToArray();
                Task.WaitAll(waitable);

                foreach (Task<KeyValuePair<TNode, TObject>> task in dependencies.Where(t => t.Status == TaskStatus.RanToCompletion))
                {
                    KeyValuePair<TNode, TObject> pair = task.Result;
                    pair.Key.DeclaredBase = pair.Value;
                }
            }

            loaded = true;
        }

        JObject LoadRoot()
        {
            // The Rson root is cast with as, so a root that is not an object becomes null and Load
            // rejects it.
            if (binaryReader != null)
                return binaryReader.ReadRoot() as JObject;

            return JObject.Load(reader);
        }

        TObject ReadTemplate(JProperty templateProperty)
        {
            TName templateName = TName.Parse(templateProperty.Name, TNameType.Template);

            if (templateProperty.Value is JObject)
            {
                TObject template = ReadObject(templateName, (JObject)templateProperty.Value);

                // SourceName falls back to the reader's source name, and that path is also used to
                // locate the layer files below.
                if (template.SourceName == null)
                    template.SourceName = sourceName;

                // Layers are merged in their declared order. For example, a source
                // "ui/button.json" with layers dark and wide merges the file button.dark.layer
                // from directory ui first, then button.wide.layer.
                if (declaredLayers != null)
                {
                    string filePath = template.SourceName;
                    string dir = Path.GetDirectoryName(filePath);
                    string nameWithoutExt = Path.GetFileNameWithoutExtension(filePath);
                    string ext = ".layer";

                    foreach (string layerPath in declaredLayers.Select(l => Path.Combine(dir, nameWithoutExt + "." + l + ext)))
                    {
                        TObject layerTemplate = TObject.FromFile(layerPath);

                        template.MergeWith(layerTemplate);
                        // Keeps the main file's path as SourceName after each merge.
                        template.SourceName = filePath;

                        // Once its content is merged, the layer template is handed back to
                        // TemplateManager.Default.
                        TemplateManager.Default.ReleaseTemplate(layerTemplate);
                    }
                }

                return template;
            }

            throw new TemplateException(MakeExceptionMessage("Invalid template format '" + templateName.Name + "'."));
        }

        /// <summary>
        /// A property name may hold a path. A name that parses to segments a, b, c with value 5
        /// gives a TValue c = 5 inside a TObject b inside a TObject a, and a is returned. Each wrap
        /// goes through BindNodes, so a base attribute as the last segment sets the wrapper's base
        /// instead of becoming a child.
        /// </summary>
        TNode ReadNode(JProperty property)
        {
            // Check if the property name contains a path.
            List<TName> path = TName.ParsePath(property.Name, TNameType.Property).ToList();

            // Read the last element
            TNode lastOne = ReadNode(path.Last(), property.Value);

            // Use the last read element to build proper path if necessary.
            for (int i = path.Count - 2; i >= 0; i--)
            {
                TObject obj = new TObject(path[i]);
                BindNodes(obj, lastOne);
                lastOne = obj;
            }

            return lastOne;
        }

        /// <summary>
        /// Handles three cases. A base attribute's string value becomes a base binding, not a
        /// child. A new name is added. A name already present is merged into the existing node, so
        /// properties whose paths share a prefix, such as a.b and a.c, end up in one object a.
        /// </summary>
        void BindNodes(TNode parent, TNode child)
        {
            if (child.Name == TName.AttributeName("base"))
            {
                string baseName = child.GetValue<string>();

                BindBase(parent, baseName);
            }
            else if(!parent.HasName(child.Name))
            {
                parent.Add(child);
            }
            else
            {
                parent.Node(child.Name).MergeWith(child);
            }
        }

        TNode ReadNode(TName name, JToken token)
        {
            if (token is JObject)
            {
                JObject jo = (JObject)token;
                // An object with "@value" is read as the node for that value. For example,
                // {"@value": 3, "x": 1} gives a value node 3 that carries a child x.
                JProperty valueProperty = jo.Property("@value");

                if (valueProperty != null)
                {
                    TNode valueNode = ReadNode(name, valueProperty.Value);

                    // Siblings of "@value" are attached with Add rather than BindNodes, so a base
                    // attribute there stays a plain child and repeated names are not merged.
                    foreach (JProperty property in jo.Properties().Where(p => p != valueProperty))
                    {
                        valueNode.Add(ReadNode(property));
                    }

                    return valueNode;
                }
                else
                {
                    return ReadObject(name, (JObject)token);
                }
            }
            else if (token is JArray)
            {
                return ReadArray(name, (JArray)token);
            }
            else if (token is JValue)
            {
                return ReadValue(name, (JValue)token);
            }
            else
            {
                // Reached for any JToken kind other than object, array or value.
                throw new TemplateException(MakeExceptionMessage(string.Format("Invalid node type for node '{0}'.", name)));
            }
        }

        /// <summary>
        /// Children are bound in property order, so a later duplicate merges into the earlier node.
        /// </summary>
        TObject ReadObject(TName name, JObject jo)
        {
            TObject obj = new TObject();
            obj.Name = name;

            foreach (var property in jo.Properties())
            {
                TNode node = ReadNode(property);
                BindNodes(obj, node);
            }

            return obj;
        }

        /// <summary>
        /// A null or empty name means no base. Lookup tries the local templates first, then
        /// TemplateManager.Default with ExcludedLayers applied.
        /// </summary>
        void BindBase(TNode node, string name)
        {
            if (string.IsNullOrEmpty(name))
                return;

            // Maybe the base template is a local template?
            if (name[0] == '$' && TName.TryParse(name, out TName reference, TNameType.Property) && reference.Type == TNameType.Template)
            {
                // Only names starting with "$" that parse as a template reference are looked up
                // locally. A local miss falls through to the manager.
                TObject baseNode = localTemplates.FirstOrDefault(t => t.Name == reference);

                if (baseNode != null)
                {
                    node.DeclaredBase = baseNode;
                    return;
                }
            }

            // In parallel mode the lookup runs through RunHandler and Load applies its result
            // later. The delegate captures node and name, and an unresolved name makes the task
            // fail.
            if (this.Parallelize)
                dependencies.Add(RunHandler(delegate
                {
		            TObject baseNode = TemplateManager.Default.GetTemplate(name, ExcludedLayers);

		            if (baseNode == null)
		                throw new TemplateException(MakeExceptionMessage("Base template '" + name + "' could not be resolved."
		                    , "binding a template from"));

                    return new KeyValuePair<TNode, TObject>(node, baseNode);
                }));
            else
            {
                // In sequential mode the base is resolved and assigned at once, and an unresolved
                // name throws here.
                TObject baseNode = TemplateManager.Default.GetTemplate(name, ExcludedLayers);

                if (baseNode == null)
                    throw new TemplateException(MakeExceptionMessage("Base template '" + name + "' could not be resolved."
                        , "binding a template from"));

                node.DeclaredBase = baseNode;
            }
        }

        TArray ReadArray(TName name, JArray ja)
        {
            TArray arr = new TArray(name);

            foreach (JToken child in ja.Children())
            {
                // Array elements get empty names. Each one goes through ReadNode, so an element
                // may itself be an object with "@value".
                arr.Add(ReadNode(TName.Empty, child));
            }

            return arr;
        }

        TValue ReadValue(TName name, JValue jv)
        {
            // JValue.Value keeps the CLR type chosen by the source reader, for example long or
            // double from text JSON and int or float from Rson. TValue classifies both as Integer
            // and Float.
            return new TValue(jv.Value) { Name = name };
        }

        /// <summary>
        /// Builds a message with the action, the quoted source name, then the reason. The action
        /// defaults to reading.
        /// </summary>
        string MakeExceptionMessage(string reason, string action = "reading")
        {
            return "An exception occured while " + action + " \"" + this.sourceName + "\" : " + reason;
        }

        /// <summary>
        /// Closes whichever reader exists and nulls it, so a second Dispose leaves both fields
        /// untouched.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            reader?.Close();
            reader = null;

            binaryReader?.Close();
            binaryReader = null;
        }

        public override IEnumerable<string> GetLayerNames()
        {
            if (!loaded)
                Load();

            // Returns the declared layers after exclusions, or an empty sequence when the file has
            // no "@layers".
            return this.declaredLayers ?? Enumerable.Empty<string>();
        }

        /// <summary>
        /// Handler which runs tasks in the background, thus allowing asynchronous operation.
        /// </summary>
        public static Func<Func<KeyValuePair<TNode, TObject>>, Task<KeyValuePair<TNode, TObject>>> RunHandler = Task.Run;
    }
}
