using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Ixtarex.Templates
{
	public abstract class TemplateWriter : IDisposable
	{
		public abstract void WriteDefaultTemplate (TObject template, IEnumerable<string> declaredLayers = null);

		/// <summary>
		/// Returns an instance of <see cref="TemplateWriter"/> initialized with the sample file.
		/// Returns null on fail.
		/// </summary> 
		public static TemplateWriter FromFile (string fileName)
		{
			Type writerType = GetWriterType(fileName);
			if(writerType == null)
			{
				return null;
			}
			// A writer with a (string) constructor opens the file itself. Otherwise the file is
			// created through FileOpenWrite, and the writer needs a (Stream, string) constructor.
			if(writerType.GetConstructor(new[] {typeof(string)}) != null)
			{
				// Use custom file Open function
				return (TemplateWriter) Activator.CreateInstance(writerType, new object[]{fileName});
			}
			// Use default file Open function (can't use 2 defaults!)
			Stream stream = FileOpenWrite(fileName);
			return (TemplateWriter) Activator.CreateInstance(writerType, new object[] {stream, fileName});
		}

		/// <summary>
		/// Returns an instance of <see cref="TemplateWriter"/> initialized with the sample file.
		/// Returns null on fail.
		/// </summary> 
		public static TemplateWriter FromStream (Stream stream, string fileName)
		{
			Type writerType = GetWriterType(fileName);
			if(writerType == null)
			{
				return null;
			}
			return (TemplateWriter) Activator.CreateInstance(writerType, new object[] {stream, fileName});
		}

		/// <summary>
		/// Function used for converting a relative file path to an absolute file path.
		/// </summary>
		public static Func<string, string> AbsoluteFilePath = str => Path.GetFullPath(str);

		/// <summary>
		/// Function used for deleting files, using the same origin as the writer.
		/// </summary>
		public static void DeleteFile(string filename)
		{
			// Deletes at the resolved absolute path, which matches FileOpenWrite only if both use
			// the same origin.
			File.Delete(AbsoluteFilePath(filename));
		}

		/// <summary>
		/// Function used for writing on files. 
		/// </summary>
		public static Func<string, Stream> FileOpenWrite = File.Create;

		// Contains the default writer when extension is unknown.
		private static Type defaultWriter;

		// Contains known names and types of writers.
		private static Dictionary<string, Type> writers = new Dictionary<string, Type> ();

		/// <summary>
		/// Sets the file writing writer, to be used when writing files where the extension is not found.
		/// </summary>
		public static void RegisterDefaultWriter (Type type)
		{
			// Throws on null type, since type.Name is then read in the message.
			if(!typeof(TemplateWriter).IsAssignableFrom(type))
			{
				throw new InvalidOperationException(string.Format("Invalid template writer type '{0}': Must inherit from Ixtarex.Template.TemplateWriter", type.Name));
			}
			defaultWriter = type;
		}

		/// <summary>
		/// Adds or changes a writer used for writing files.
		/// </summary>
		public static void RegisterWriter (Type type, string extension)
		{
			// Passing a null type removes the mapping for the extension.
			if(type != null && !typeof(TemplateWriter).IsAssignableFrom(type))
			{
				throw new InvalidOperationException(string.Format("Invalid template writer type '{0}': Must inherit from Ixtarex.Template.TemplateWriter", type.Name));
			}
			if(type == null)
			{
				writers.Remove(extension.ToLower());
			}
			else
			{
				writers[extension.ToLower()] = type;
			}
		}

		/// <summary>
		/// Gets the writer that should be used when writing a file.
		/// </summary>
		private static Type GetWriterType (string fileName)
		{
			// The extension is lowercased to match the keys stored by RegisterWriter.
			string extension = Path.GetExtension(fileName ?? "").ToLower();
			Type type;
			if(!writers.TryGetValue(extension, out type))
			{
				type = defaultWriter;
			}
			if(type == null)
			{
				return null;
			}
			return type;
		}

		static TemplateWriter ()
		{
			// .tx and unknown extensions are written as indented JSON; .txb is written as BSON.
			RegisterDefaultWriter(typeof(JsonTemplateWriter));
			RegisterWriter(typeof(JsonTemplateWriter), ".tx");
			RegisterWriter(typeof(BsonTemplateWriter), ".txb");
		}

		public virtual void Dispose ()
		{
		}
	}
}
