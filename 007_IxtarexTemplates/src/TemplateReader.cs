using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Ixtarex.Templates
{
	public abstract class TemplateReader : IDisposable
	{
		/// <summary>
		/// Returns the default template of a Template Object as a Template Object, or null on failure.
		/// </summary>
		public abstract TObject ReadDefaultTemplate();

		/// <summary>
		/// Lists all potential layer names and identifies those that are actually used (the only ones that are useful).
		/// Return null for no layers.
		/// </summary>
		public abstract IEnumerable<string> GetLayerNames();

		/// <summary>
		/// Returns an instance of <see cref="TemplateReader"/> initialized with the sample string.
		/// Returns null on fail.
		/// </summary>
		/// <param name="str">
		/// String from which to initialize the TemplateReader.
		/// </param>
		/// <param name="fileName">
		/// The name of the file to be used in case the reader encounters an error.
		/// </param>
		public static TemplateReader FromString (string str, string fileName)
		{
			return FromStream(new MemoryStream(Encoding.UTF8.GetBytes(str)), fileName);
		}

		/// <summary>
		/// Returns an instance of <see cref="TemplateReader"/> initialized with the sample file.
		/// Returns null on fail.
		/// </summary> 
		public static TemplateReader FromFile (string fileName, List<string> excludeLayers = null)
		{
			// Matched by lowercased extension, so ".TX" and ".tx" pick the same reader. Unknown
			// extensions use the default reader.
			Type readerType = GetReaderType(fileName);
			if(readerType == null)
			{
				return null;
			}
			// A reader with a (string, List<string>) constructor opens the file itself. Otherwise
			// it must have a (Stream, string, List<string>) constructor, or Activator throws.
			if(readerType.GetConstructor(new[] {typeof(string), typeof(List<string>) }) != null)
			{
				// Use custom file Open function
				return (TemplateReader) Activator.CreateInstance(readerType, new object[]{fileName, excludeLayers});
			}
			// Use default file Open function (can't use 2 defaults!)
			Stream stream = FileOpenRead(fileName);
			return (TemplateReader) Activator.CreateInstance(readerType, new object[] {stream, fileName, excludeLayers});
		}

		/// <summary>
		/// Returns an instance of <see cref="TemplateReader"/> initialized with the sample file.
		/// Returns null on fail.
		/// </summary> 
		public static TemplateReader FromStream (Stream stream, string fileName, List<string> excludeLayers = null)
		{
			Type readerType = GetReaderType(fileName);
			if(readerType == null)
			{
				return null;
			}
			// The reader type must have a (Stream, string, List<string>) constructor.
			return (TemplateReader) Activator.CreateInstance(readerType, new object[] {stream, fileName, excludeLayers});
		}

		/// <summary>
		/// Function used for reading files.
		/// </summary>
		public static Func<string, Stream> FileOpenRead = File.OpenRead;

		/// <summary>
		/// Function used for checking if a file exists, using the same origin as the reader.
		/// </summary>
		public static Func<string, bool> FileExists = File.Exists;

		// Contains the default reader when extension is unknown.
		private static Type defaultReader;

		// Contains known names and types of readers.
		private static Dictionary<string, Type> readers = new Dictionary<string, Type> ();

		/// <summary>
		/// Sets the file reading reader, to be used when reading files where the extension is not found.
		/// </summary>
		public static void RegisterDefaultReader (Type type)
		{
			// Throws on null type, since type.Name is then read in the message.
			if(!typeof(TemplateReader).IsAssignableFrom(type))
			{
				throw new InvalidOperationException(string.Format("Invalid template reader type '{0}': Must inherit from Ixtarex.Template.TemplateReader", type.Name));
			}
			defaultReader = type;
		}

		/// <summary>
		/// Adds or changes a reader used for reading files.
		/// </summary>
		public static void RegisterReader (Type type, string extension)
		{
			// Passing a null type removes the mapping for the extension.
			if(type != null && !typeof(TemplateReader).IsAssignableFrom(type))
			{
				throw new InvalidOperationException(string.Format("Invalid template writer type '{0}': Must inherit from Ixtarex.Template.TemplateReader", type.Name));
			}
			if(type == null)
			{
				readers.Remove(extension.ToLower());
			}
			else
			{
				readers[extension.ToLower()] = type;
			}
		}

		/// <summary>
		/// Gets the reader that should be used when reading a file.
		/// </summary>
		private static Type GetReaderType (string fileName)
		{
			string extension = Path.GetExtension(fileName ?? "").ToLower();
			Type type;
			if(!readers.TryGetValue(extension, out type))
			{
				type = defaultReader;
			}
			if(type == null) 
			{
				return null;
			}
			return type;
		}

		static TemplateReader ()
		{
			// .tx and unknown extensions are read as JSON; .txb is read as BSON.
			RegisterDefaultReader(typeof(JsonTemplateReader));
			RegisterReader(typeof(JsonTemplateReader), ".tx");
			RegisterReader(typeof(BsonTemplateReader), ".txb");
		}

		public virtual void Dispose ()
		{
		}
	}
}
