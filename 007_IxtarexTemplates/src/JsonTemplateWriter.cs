using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using Ixtarex.Templates.Serialization;

namespace Ixtarex.Templates
{
	/// <summary>
	/// Used for writing Ixtarex Templates in Json format.
	/// </summary>
	public class JsonTemplateWriter : TemplateWriter
	{
		/// <summary>
		/// Built in full in memory and written out once at the end.
		/// </summary>
		private JObject root;
		private JsonWriter writer;
		/// <summary>
		/// Set only for Rson. In that case writer stays null, so every use of writer is guarded.
		/// </summary>
		private BinaryJsonWriter binaryWriter;
		private string targetName, sourceName;

		/// <param name="targetName">
		/// Name of the the writer type the writer will be used with.
		/// This value is actually used only in debugging, so the same type of writer can be used for multiple file types.
		/// Actual writer types are <see cref="JsonTemplateWriter"/> and <see cref="BsonTemplateWriter"/>.
		/// </param>
		public JsonTemplateWriter (Stream stream, string targetName) : this(stream, targetName, JsonTemplateFormat.Json)
		{

		}

		/// <param name="targetName">
		/// Name of the the writer type the writer will be used with.
		/// This value is actually used only in debugging, so the same type of writer can be used for multiple file types.
		/// Actual writer types are <see cref="JsonTemplateWriter"/> and <see cref="BsonTemplateWriter"/>.
		/// </param>
		/// <param name="jsonFormat">
		/// The format used for writing: Bson, Rson or actual JSON.
		/// </param>
		protected JsonTemplateWriter (Stream stream, string targetName, JsonTemplateFormat jsonFormat)
		{
			this.targetName = targetName;
			if(jsonFormat == JsonTemplateFormat.Bson)
			{
				writer = new BsonDataWriter(stream);
			}
			else if(jsonFormat == JsonTemplateFormat.Rson)
			{
				binaryWriter = new BinaryJsonWriter(stream, false);
			}
			else
			{
				// Plain JSON: indented by four spaces with double quotes. Array elements are kept
				// on one line by CustomJsonTextWriter.
				var textWriter = new CustomJsonTextWriter(new StreamWriter(stream));
				textWriter.Indentation = 4;
				textWriter.IndentChar = ' ';
				textWriter.Formatting = Formatting.Indented;
				textWriter.QuoteChar = '"';
				writer = textWriter;
			}
		}

		/// <summary>
		/// Gets or sets how many IndentChars to write for each level in the hierarchy when <see cref="Formatting"/> is set to <see cref="Formatting.Indented"/>.
		/// </summary>
		public int Indentation
		{
			get
			{
				// BSON and Rson have no indentation, so this reports 0 and ignores sets.
				if(writer is JsonTextWriter)
				{
					return (writer as JsonTextWriter).Indentation;
				}
				return 0;
			}
			set
			{
				if(writer is JsonTextWriter)
				{
					(writer as JsonTextWriter).Indentation = value;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets whether the output is written with <see cref="Formatting.Indented"/> instead of <see cref="Formatting.None"/>.
		/// </summary>
		public bool NewLines
		{
			get
			{
				return writer is JsonTextWriter && (writer as JsonTextWriter).Formatting == Formatting.Indented;
			}
			set
			{
				if(writer is JsonTextWriter)
				{
					((JsonTextWriter) writer).Formatting = value ? Formatting.Indented : Formatting.None;
				}
			}
		}

		// Indicates whether single-child objects and properties should be collapsed to only one property.
		private bool collapse = true;
		/// <summary>
		/// Only a template with an empty name or the name "default" is accepted, and it is renamed
		/// to "default". Its SourceName decides which base templates are written inline.
		/// </summary>
		public override void WriteDefaultTemplate (TObject defaultTemplate, System.Collections.Generic.IEnumerable<string> declaredLayers = null)
		{
			if(!defaultTemplate.Name.IsEmpty && defaultTemplate.Name != TName.TemplateName("default"))
			{
				throw new TemplateException();
			}
			defaultTemplate.Name = TName.TemplateName("default");
			sourceName = defaultTemplate.SourceName;

			root = new JObject ();
			// The version is added first and the layers second, so both precede any template in
			// the output.
			root.Add("@version", new JValue("0.1"));
			if(declaredLayers != null && declaredLayers.Any())
			{
				JArray layerArray = new JArray();
				JProperty layerProperty = new JProperty("@layers", layerArray);
				foreach(string layer in declaredLayers)
				{
					layerArray.Add(new JValue(layer));
				}
				root.Add(layerProperty);
			}
			JProperty mainTemplate = WriteTemplate(defaultTemplate);
			// Null means the template belongs to another source and is left out.
			if(mainTemplate != null)
			{
				root.Add(mainTemplate);
			}
			WriteRoot(root);
			// Both writers are closed here, so this instance cannot write a second template.
			writer?.Close();
			binaryWriter?.Close();
		}

		private void WriteRoot(JObject root)
		{
			if(binaryWriter != null)
			{
				binaryWriter.WriteRoot(root);
			}
			else
			{
				root.WriteTo(writer);
			}
		}

		private JProperty WriteTemplate(TObject template)
		{
			// Only root templates can be written, meaning parentless nodes with a Template-type
			// name.
			if(template.Parent != null || template.Name.Type != TNameType.Template)
			{
				throw new TemplateException();
			}
			if(template.SourceName != null && template.SourceName != sourceName)
			{
				return null;
			}
			return new JProperty(template.Name.ToString(false, false), WriteObject(template));
		}
		
		private JProperty WriteNamedNode(TNode node)
		{
			var property = new JProperty(node.Name.ToString(false, false), WriteNode(node));
			// Example: a child object holding only one property, b, is written as a single
			// property named this node's name plus the path built from b, holding b's value.
			if(collapse && property.Value != null && property.Value is JObject)
			{
				var jo = (JObject) property.Value;
				if(jo.Count == 1)
				{
					var collapsedProp = jo.Properties().First();
					var newName = TName.BuildPath(TName.ParsePath(collapsedProp.Name, TNameType.Property));
					// Collapse object chain
					return new JProperty(property.Name + newName, collapsedProp.Value);
				}
			}
			return property;
		}

		private JToken WriteNode(TNode node)
		{
			if(node is TObject)
			{
				return WriteObject((TObject) node);
			}
			else if(node is TArray)
			{
				return WriteArray((TArray) node);
			}
			else if(node is TValue)
			{
				return WriteValue((TValue) node);
			}
			throw new TemplateException();

		}

		private JObject WriteObject(TObject to)
		{
			JObject jo = new JObject ();
			var declaredBase = to.DeclaredBase;

			if(declaredBase != null)
			{
				if(declaredBase is TObject)
				{
					// Get the name of the type of this base
					// Reference to the type need to be either in the current Source or already added to the target file
					string bName;

					// A base from the same source, or with no source, is written into this file
					// once, the first time it is referenced.
					if(declaredBase.SourceName == null || declaredBase.SourceName == sourceName) // source is same as current, must reference by name
					{
						bName = declaredBase.Name.ToString(false, false);
						if(root.Property(bName) == null)
						{
							// If type is not found in the target, need to be written
							root.Add(WriteTemplate((TObject) declaredBase));
						}
					}
					else // source is not the same as current the file, reference is by source
					{
						bName = declaredBase.SourceName;
					}
					jo["@base"] = new JValue(bName);
				}
				else
				{
					// A base that is not an object cannot be written.
					throw new TemplateException();
				}
			}

			foreach(TNode node in to.Nodes())
			{
				jo.Add(WriteNamedNode(node));
			}
			return jo;
		}

		private JArray WriteArray(TArray ta)
		{
			JArray ja = new JArray ();
			// In JSON text, arrays directly under an "Events" property are framed by marker comments.
			// The text writer consumes these markers to stop indenting inside the array.
			bool supressIndent = writer is CustomJsonTextWriter && ta?.Parent?.Name == TName.PropertyName("Events");
			if(supressIndent)
			{
				ja.Add(JValue.CreateComment("@noindent=true"));
			}
			foreach(TNode node in ta.Nodes())
			{
				var jtoken = WriteNode(node);
				ja.Add(jtoken);
			}
			if(supressIndent)
			{
				ja.Add(JValue.CreateComment("@noindent=false"));
			}
			return ja;
		}

		private JToken WriteValue(TValue tv)
		{
			// A value with attributes becomes an object: "@value" holds the value, and each
			// attribute follows by name.
			if(tv.Attributes().Any())
			{
				var jo = new JObject();
				jo.Add("@value", new JValue(tv.Value));
				foreach(var attribute in tv.Attributes())
				{
					jo.Add(attribute.Name.ToString(false, false), WriteNode(attribute));
				}
				return jo;
			}
			return new JValue(tv.Value);
		}

		/// <summary>
		/// Safe after WriteDefaultTemplate, since the writers are closed with ?. and then nulled.
		/// </summary>
		public override void Dispose ()
		{
			base.Dispose ();
			writer?.Close();
			writer = null;
			binaryWriter?.Close();
			binaryWriter = null;
		}
	}

	/// <summary>
	/// Writes array elements on one line using spaces instead of newlines. Objects nested in an
	/// array go back to normal indentation.
	/// </summary>
	public class CustomJsonTextWriter : JsonTextWriter
	{
		bool supressIdent, importantSupressIdent;

		public CustomJsonTextWriter (TextWriter stream) : base(stream)
		{

		}

		protected override void WriteIndent ()
		{
			if(supressIdent || importantSupressIdent)
			{
				WriteIndentSpace();
			}
			else
			{
				base.WriteIndent();
			}
		}

		/// <summary>
		/// The two marker comments toggle the forced single-line mode and are never written out.
		/// Other comments pass through unchanged.
		/// </summary>
		public override void WriteComment (string text)
		{
			if(text == "@noindent=true")
			{
				importantSupressIdent = true;
			}
			else if(text == "@noindent=false")
			{
				importantSupressIdent = false;
			}
			else
			{
				base.WriteComment(text);
			}
		}

		public override void WriteStartArray ()
		{
			// Set before the base call so the indent written for the first element is already
			// suppressed.
			supressIdent = true;
			base.WriteStartArray();
		}

		public override void WriteEndArray ()
		{
			base.WriteEndArray();
			supressIdent = false;
		}

		public override void WriteStartObject ()
		{
			// Cleared when an object starts, so that object's properties get line breaks even
			// inside an array.
			supressIdent = false;
			base.WriteStartObject();
		}
	}
}
