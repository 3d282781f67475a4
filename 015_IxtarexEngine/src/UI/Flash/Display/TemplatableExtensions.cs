using System.Linq;
using Ixtarex.Templates;

namespace Ixtarex.Engine.UI.Flash.Display
{
    internal static class TemplatableExtensions
    {
        /// <summary>
        /// Drops the template and converter that conversion bound to the instance and to its
        /// template children, so the tree no longer follows its template.
        /// </summary>
        internal static void UnbindTemplate(this ITemplatable instance)
        {
            instance.Template = null;
            instance.TemplateConverter = null;
            foreach (var name in instance.GetTemplateChildren().ToList())
            {
                instance.GetTemplateChild(name)?.UnbindTemplate();
            }
        }
    }
}
