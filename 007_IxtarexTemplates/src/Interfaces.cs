using System;
using System.Collections.Generic;

namespace Ixtarex.Templates
{
	/// <summary>
	/// An object built from a template, that keeps its template and its named template children.
	/// </summary>
	public interface ITemplatable
	{
		/// <summary>
		/// The template that describes the type's default values, or null.
		/// </summary>
		TObject DefaultTemplate { get; }

		TObject Template { get; set; }

		ITemplateConverter TemplateConverter { get; set; }

		string TemplateLayer { get; set; }

		IEnumerable<TName> GetTemplateOverrides();

		IEnumerable<string> GetTemplateChildren();

		ITemplatable GetTemplateChild(string name);

		ITemplatable GetTemplateParent();

		/// <summary>
		/// A null child removes the child of that name.
		/// </summary>
		void SetTemplateChild(string name, ITemplatable child);

		void SetUntemplated(bool untemplated);
	}

	/// <summary>
	/// Converts instances to template nodes and back.
	/// </summary>
	public interface ITemplateConverter
	{
		bool CanConvertToTemplate(object sourceInstance);

		TNode ConvertToTemplate(object sourceInstance, TemplateContext context);

		/// <summary>
		/// Whether the converter is a candidate for creating instances of targetType.
		/// </summary>
		bool IsTypeSupported(Type targetType);

		bool CanConvertFromTemplate(Type targetType, TNode sourceNode);

		object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context);
	}

	/// <summary>
	/// Receives the errors met while reading and converting templates. A handler that returns
	/// instead of throwing lets the operation go on.
	/// </summary>
	public interface ITemplateErrorHandler
	{
		void OnNodeTypeNotFound(TNode node);

		void OnPropertyNotFound(object instance, TName name);

		/// <summary>
		/// The returned template stands for the missing file.
		/// </summary>
		TObject OnTemplateFileNotFound(string fileName);

		void OnReferenceNotFound(string referencePath);

		void OnReferenceIgnored(object instance, TName name, string path, string referee);

		void OnTemplateException(TObject tobject, string fileName, Exception e);
	}

	/// <summary>
	/// Maps the type names written in templates to types and back. Both return null for names and
	/// types the resolver does not know.
	/// </summary>
	public interface ITemplateTypeResolver
	{
		Type ResolveTypeFromName(string name);

		string ResolveNameFromType(Type type);
	}

	/// <summary>
	/// An object that is written to and read from templates as another object.
	/// </summary>
	public interface ITemplateObjectDelegate
	{
		object DelegatedObject { get; }
	}
}
