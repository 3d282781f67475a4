/*
 * Two error handlers. The default one turns every callback into an exception: TemplateException,
 * FileNotFoundException, or AggregateException wrapping the cause. The wrapper forwards each
 * callback to an inner handler and adds bookkeeping: it marks a substitute template object
 * returned for a missing file as FileNotFound, and after an exception callback returns it marks
 * the template object Faulted. Because the default handler throws, those marks are set only when
 * the inner handler returns normally.
 */
using System;
using System.IO;
using Ixtarex.Templates;

namespace Ixtarex.Templates
{
    class DefaultTemplateErrorHandler : ITemplateErrorHandler
    {
	    void ITemplateErrorHandler.OnNodeTypeNotFound(TNode node)
        {
            throw new TemplateException("Template node type is unresolvable: " + node.Path);
        }
		
		void ITemplateErrorHandler.OnPropertyNotFound(object instance, TName name)
        {
            throw new TemplateException(string.Format("Property '{0}' not found.", name.Name));
        }

        TObject ITemplateErrorHandler.OnTemplateFileNotFound(string fileName)
        {
            throw new FileNotFoundException(fileName);
        }

        void ITemplateErrorHandler.OnReferenceNotFound(string referencePath)
        {
            throw new TemplateException("Can't resolve reference '" + referencePath + "'. Object not found.");
        }

        void ITemplateErrorHandler.OnReferenceIgnored(object instance, TName name, string path, string referee)
        {
            throw new TemplateException("Reference " + path + " ignored");
        }

        void ITemplateErrorHandler.OnTemplateException(TObject tobject, string fileName, Exception e)
        {
            throw new AggregateException("Template " + fileName + " generated an exception: ", e);
        }
    }
	
	class TemplateErrorHandler : ITemplateErrorHandler
	{
		public ITemplateErrorHandler ErrorHandler { get; set; }
		
		void ITemplateErrorHandler.OnNodeTypeNotFound(TNode node)
		{
			ErrorHandler.OnNodeTypeNotFound(node);
		}
		
		void ITemplateErrorHandler.OnPropertyNotFound(object instance, TName name)
		{
			ErrorHandler.OnPropertyNotFound(instance, name);
		}

		TObject ITemplateErrorHandler.OnTemplateFileNotFound(string fileName)
        {
            TObject tobj = ErrorHandler.OnTemplateFileNotFound(fileName);
            // The inner handler must return a template object; it is marked FileNotFound before
            // being handed back.
            tobj.SetError(TObject.Error.FileNotFound);
            return tobj;
        }

        void ITemplateErrorHandler.OnReferenceNotFound(string referencePath)
        {
            ErrorHandler.OnReferenceNotFound(referencePath);
        }

        void ITemplateErrorHandler.OnReferenceIgnored(object instance, TName name, string path, string referee)
        {
            ErrorHandler.OnReferenceIgnored(instance, name, path, referee);
        }

        void ITemplateErrorHandler.OnTemplateException(TObject tobject, string fileName, Exception e)
        {
            ErrorHandler.OnTemplateException(tobject, fileName, e);

            // Reached only if the inner handler returns instead of throwing.
            tobject.SetError(TObject.Error.Faulted);
        }
    }
}
