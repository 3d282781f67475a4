/*
 * Implements the template error callbacks explicitly, so they are reachable only through an
 * ITemplateErrorHandler reference, and each callback first checks SilenceLogs. A template file
 * that cannot be found is answered with a new empty TObject instead of a failure.
 */
using System;
using System.IO;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Game.Engine.Templates
{
	class GameTemplateErrorHandler: ITemplateErrorHandler
	{
        public bool SilenceLogs { get; set; } = false;
        public bool SourceNameLogs { get; set; } = true;


        public GameTemplateErrorHandler(bool silenceLogs) {
            SilenceLogs = silenceLogs;
        }

		void ITemplateErrorHandler.OnNodeTypeNotFound(TNode node)
		{
            if (!SilenceLogs) {
                // The source name comes from the root of the node's last base, not from the node
                // itself.
                string sourceName = node.LastBase().Root.SourceName;
                string msg = "Template node type is unresolvable: " + node.Path;
                // The extended type is added only for TObject nodes that have one, giving for
                // example "Template node type is unresolvable: a/b (X)".
                if (node is TObject && node.ExtendedType != null)
                {
                    msg += " (" + node.ExtendedType + ")";
                }
                if (SourceNameLogs && sourceName != null)
                {
                    msg += " [SourceName: " + sourceName + "]";
                }
            }
		}

		void ITemplateErrorHandler.OnPropertyNotFound(object instance, TName name)
		{
            if (!SilenceLogs) {
            }
		}

		void ITemplateErrorHandler.OnTemplateException(TObject tobject, string fileName, Exception e)
		{
            if (!SilenceLogs) {
            }
		}

		TObject ITemplateErrorHandler.OnTemplateFileNotFound(string fileName)
		{
            if (!SilenceLogs) {
            }
			// The returned object is named after the file without directory or extension, so
			// "ui/menu.tmpl" gives Name "menu", while SourceName keeps the full path as given.
			TObject tobject = new TObject { Name = Path.GetFileNameWithoutExtension(fileName), SourceName = fileName };
			return tobject;
		}

		void ITemplateErrorHandler.OnReferenceNotFound(string referencePath)
		{
            if (!SilenceLogs) {
            }
		}

		void ITemplateErrorHandler.OnReferenceIgnored(object instance, TName name, string path, string referee)
		{
            if (!SilenceLogs) {
            }
		}
	}
}
