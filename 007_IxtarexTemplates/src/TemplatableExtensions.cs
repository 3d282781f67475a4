using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Templates
{
	/// <summary>
	/// How TObject.ApplyTo writes a template onto an existing instance.
	/// </summary>
	[System.Flags]
	public enum ApplyOptions
	{
		None = 0,
		/// <summary>Child nodes the instance does not have yet are created (otherwise only its existing children are updated).</summary>
		OverwriteNodes = 1,
		/// <summary>Members the instance overrides take the template's value too (otherwise they keep their own).</summary>
		OverwriteValues = 2,
		Auto = OverwriteNodes | OverwriteValues,
		/// <summary>The clearing of undeclared children goes down into the children that stay.</summary>
		Recursive = 4,
		All = OverwriteNodes | OverwriteValues | Recursive,
		/// <summary>Turns OverwriteNodes and OverwriteValues into their opposites.</summary>
		Invert = 8,
		/// <summary>Clearing removes only children that came from a template, not those added at run time.</summary>
		FilterTemplates = 16,
		/// <summary>The instance keeps the applied template as its Template (otherwise its own template stays).</summary>
		Inherit = 32,
		/// <summary>Only the template's own nodes are applied, not those of its bases.</summary>
		IgnoreExtended = 64,
		/// <summary>Children built from the template are marked templated.</summary>
		DisableUntemplated = 128,
		/// <summary>Exceptions thrown while building are reported to the converters and suppressed.</summary>
		HandleExceptions = 256,
		/// <summary>Children of the instance that the template does not declare are kept (otherwise removed).</summary>
		DisableClear = 512,
		/// <summary>A level's load: the root takes the level's template, and its loader then goes on from that template's base.</summary>
		Default = All | Inherit,
		DefaultIgnoreExtended = Default | IgnoreExtended,
		DefaultHandleExceptions = Default | HandleExceptions,
	}

	public static class TemplatableExtensions
	{
		/// <summary>
		/// Writes the template's nodes onto an existing instance, through the converters, instead of
		/// building a new one.
		/// </summary>
		public static void ApplyTo(this TObject template, object instance, ApplyOptions changeOptions = ApplyOptions.All, TemplateContext context = null)
		{
			if ((changeOptions & ApplyOptions.Invert) != 0)
				changeOptions ^= ApplyOptions.OverwriteNodes | ApplyOptions.OverwriteValues;
			context = context ?? new TemplateContext();
			var templatable = instance as ITemplatable;
			var previousTemplate = templatable?.Template;

			// Overridden members keep their value unless the template is to overwrite them.
			var converter = templatable?.TemplateConverter as DefaultConverter;
			var kept = converter == null || (changeOptions & ApplyOptions.OverwriteValues) != 0 ? new List<KeyValuePair<TName, object>>() :
				templatable.GetTemplateOverrides().Where(n => n.Type == TNameType.Property).Select(n => new KeyValuePair<TName, object>(n, converter.GetNodeValue(instance, n, context))).ToList();

			if (templatable != null && (changeOptions & ApplyOptions.DisableClear) == 0)
				ClearUndeclared(templatable, template, (changeOptions & ApplyOptions.FilterTemplates) != 0, (changeOptions & ApplyOptions.Recursive) != 0);

			var previousRoot = context["ExistingRoot"];
			context["ExistingRoot"] = instance;
			if ((changeOptions & ApplyOptions.OverwriteNodes) == 0)
				context["IgnoreNewNodes"] = true;
			if ((changeOptions & ApplyOptions.IgnoreExtended) != 0)
				context["ignoreExtendedNodes"] = true;
			if ((changeOptions & ApplyOptions.DisableUntemplated) != 0)
				context["disableUntemplatedNodes"] = true;
			if ((changeOptions & ApplyOptions.HandleExceptions) != 0)
				context["handleExceptions"] = true;
			try
			{
				TemplateActivator.CreateInstance(template, instance.GetType(), context);
			}
			finally
			{
				context["ExistingRoot"] = previousRoot;
				if ((changeOptions & ApplyOptions.OverwriteNodes) == 0)
					context["IgnoreNewNodes"] = null;
			}

			foreach (var value in kept)
				converter.SetNodeValue(instance, value.Key, value.Value, context);
			if (templatable != null && (changeOptions & ApplyOptions.Inherit) == 0)
				templatable.Template = previousTemplate;
		}

		private static void ClearUndeclared(ITemplatable instance, TObject template, bool templatedOnly, bool recursive)
		{
			foreach (var name in instance.GetTemplateChildren().ToList())
			{
				var child = instance.GetTemplateChild(name);
				var declared = template.ExtendedChild(name) as TObject;
				if (declared == null)
				{
					if (!templatedOnly || (child != null && child.IsTemplated()))
						instance.SetTemplateChild(name, null);
				}
				else if (recursive && child != null)
				{
					ClearUndeclared(child, declared, templatedOnly, true);
				}
			}
		}

		/// <summary>
		/// A template of what the instance changes over its own template: its overrides and the
		/// children its template does not have, based on that template.
		/// </summary>
		public static TObject CreateOverrideTemplate(this ITemplatable instance, TemplateContext context = null)
		{
			context = context ?? new TemplateContext();
			context["Override"] = true;
			context["TemplateRoot"] = instance;
			return (TObject)TemplateActivator.CreateTemplate(instance, context);
		}

		/// <summary>
		/// The whole instance as a template, with references inside it written relative to it. It is based on
		/// the instance's own template, if it has one: what the instance leaves out of its templates comes back
		/// from that template when the result is loaded.
		/// </summary>
		public static TObject CreateTemplateFromRoot(this ITemplatable root, TemplateContext context = null)
		{
			context = context ?? new TemplateContext();
			context["TemplateRoot"] = root;
			var result = (TObject)TemplateActivator.CreateTemplate(root, context);
			if (result != null && root.Template != null)
				result.DeclaredBase = root.Template;
			return result;
		}

		/// <summary>
		/// The template node that first declared the instance: the end of its template's base chain.
		/// </summary>
		public static TObject GetDeclaringTemplate(this ITemplatable instance)
		{
			return instance.Template?.LastBase() as TObject;
		}

		/// <summary>
		/// Drops the instance's own (top level) template: it goes on from that template's base.
		/// </summary>
		public static void BreakTopLevelTemplate(this ITemplatable instance)
		{
			instance.Template = instance.Template?.Base as TObject;
		}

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
