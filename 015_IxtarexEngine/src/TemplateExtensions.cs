using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public static class TemplateExtensions
	{
		/// <summary>
		/// Recursively loocks for the first parent fo the given <see cref="template"/> that has errors
		/// </summary>
		/// <param name="template">The <see cref="TObject"/> for which to get the error object</param>
		/// <returns>The <see cref="template"/> if it has an error, otherwise, if it has a parent, the fields's parent (recursively) with an error or null</returns>
		public static TObject GetLoadErrorObject(this TObject template)
		{
			var templateObject = template;
			while (templateObject != null)
			{
				if (templateObject.GetError() != TObject.Error.None) { return templateObject; }
				templateObject = templateObject.Base as TObject;
			}
			return null;
		}

		/// <summary>
		/// Whether the node was read from a scene file (.bdae, .dae, .fbx) by ColladaTemplateReader,
		/// which marks each node with its ColladaUID.
		/// </summary>
		public static bool IsColladaNode(this TObject template) => template != null && template.HasAnnotation("ColladaUID");

		public static bool HasTemplateErrors(this ITemplatable instance) => instance.GetTemplateError() != TObject.Error.None;

		public static TObject.Error GetTemplateError(this ITemplatable instance) => instance.GetTemplateErrorObject()?.GetError() ?? TObject.Error.None;

		/// <summary>
		/// Returns null both when the instance has no template and when no template in the chain
		/// has an error.
		/// </summary>
		public static TObject GetTemplateErrorObject(this ITemplatable instance)
		{
			if (instance.Template == null) {
				return null;
			}
			return instance.Template.GetLoadErrorObject();
		}
	}
}
