using System;
using System.IO;
using Ixtarex.Templates;

namespace Ixtarex.Engine.Templates
{
	/// <summary>
	/// The engine's template error handler: a template error is logged and loading goes on (a
	/// missing file stands as an empty template), so one bad file does not stop a level. Headless
	/// (server) runs log nothing.
	/// </summary>
	internal class ErrorHandler : ITemplateErrorHandler
	{
		public ErrorHandler(bool silenceLogs)
		{
			SilenceLogs = silenceLogs;
		}

		public bool SilenceLogs { get; set; }

		void ITemplateErrorHandler.OnNodeTypeNotFound(TNode node)
		{
			if (!SilenceLogs)
			{
				string sourceName = node.LastBase().Root.SourceName;
				Log.Warning("Template node type is unresolvable: " + node.Path + (node is TObject && node.ExtendedType != null ? " (" + node.ExtendedType + ")" : "") + (sourceName != null ? " [SourceName: " + sourceName + "]" : ""), "Templates");
			}
		}

		void ITemplateErrorHandler.OnPropertyNotFound(object instance, TName name)
		{
			if (!SilenceLogs)
				Log.Warning(string.Format("Property '{0}' not found on {1}.", name.Name, instance?.GetType().Name), "Templates");
		}

		void ITemplateErrorHandler.OnTemplateException(TObject tobject, string fileName, Exception e)
		{
			if (!SilenceLogs)
				Log.Error("Template " + fileName + " generated an exception: " + e.Message, "Templates", exception: e);
		}

		TObject ITemplateErrorHandler.OnTemplateFileNotFound(string fileName)
		{
			if (!SilenceLogs)
				Log.Warning("Template file not found: " + fileName, "Templates");
			return new TObject { Name = Path.GetFileNameWithoutExtension(fileName), SourceName = fileName };
		}

		void ITemplateErrorHandler.OnReferenceNotFound(string referencePath)
		{
			if (!SilenceLogs)
				Log.Warning("Can't resolve reference '" + referencePath + "'. Object not found.", "Templates");
		}

		void ITemplateErrorHandler.OnReferenceIgnored(object instance, TName name, string path, string referee)
		{
			if (!SilenceLogs)
				Log.Warning("Reference " + path + " to " + referee + " ignored", "Templates");
		}
	}
}
