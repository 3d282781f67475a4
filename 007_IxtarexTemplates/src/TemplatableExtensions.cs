using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Templates
{
	public static class TemplatableExtensions
	{
		/// <summary>
		/// Whether the instance was built from, or bound to, a template.
		/// </summary>
		public static bool IsTemplated(this ITemplatable instance)
		{
			return instance.Template != null;
		}

		/// <summary>
		/// Whether the instance's template is a root template rather than a node inside another
		/// template.
		/// </summary>
		public static bool IsTemplateRoot(this ITemplatable instance)
		{
			return instance.Template != null && instance.Template.IsRoot;
		}

		/// <summary>
		/// The path of child names that leads from root down to the instance, as resolved by
		/// TemplateContext.ResolveReference. For example, child B of child A of root gives "/A/B",
		/// and root itself gives "". Returns null when the instance is not under root.
		/// </summary>
		public static string GetPathFromRoot(this ITemplatable instance, ITemplatable root)
		{
			if (root == null)
				return null;

			var names = new List<TName>();
			for (ITemplatable curr = instance; curr != null; )
			{
				if (ReferenceEquals(curr, root))
				{
					names.Reverse();
					return TName.BuildPath(names);
				}

				ITemplatable parent = curr.GetTemplateParent();
				string name = parent?.GetTemplateChildren().FirstOrDefault(n => ReferenceEquals(parent.GetTemplateChild(n), curr));
				if (name == null)
					return null;

				names.Add(TName.ChildName(name));
				curr = parent;
			}

			return null;
		}
	}
}
