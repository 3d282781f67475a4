/*
 * A context that shows one of two templates as named children of an owner object. Activate loads
 * TemplatePath, or re-enables the child already loaded under that name, and hides the alternate.
 * Deactivate hides the main template and shows the one from TemplatePathIfFalse. Templates are
 * only disabled, never unloaded, so later switches reuse the children that already exist.
 */
using Ixtarex.Engine;
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Ixtarex.Util;
using Game.Components.Gameplay.Conditions.Contexts;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using LogLevel = Ixtarex.Logs.LogLevel;
using Game.Attributes;

namespace Game.Components.Gameplay.Contexts
{
	[Ixtarex.Engine.Component("Contexts/", false)]
	public class TemplateLoaderContextComponent : BaseContextComponent
	{
		#region Template

		/// <summary>
		/// Example: Name "Door" with TemplateName "Object" gives "Door__Object", and the alternate
		/// is "Door__Object__Alt".
		/// </summary>
		private string _TemplateName { get { return Name + "__" + TemplateName; } }
		private string _TemplateNameAlt { get { return Name + "__" + TemplateName + "__Alt"; } }

		[Category("200.Template Loader")]
		[Browsable(true)]
		public string TemplateName { get; set; } = "Object";
		[Category("200.Template Loader")]
		[FileName("All", "*.tx", MustExist = true)]
		[Browsable(true)]
		public string TemplatePath { get; set; } = string.Empty;

		[Category("200.Template Loader")]
		[Browsable(true)]
		public GameObject TemplateOwner { get; set; }
		/// <summary>
		/// Without an explicit TemplateOwner, templates are attached under this component's own
		/// GameObject.
		/// </summary>
		private GameObject _GetOwner() => TemplateOwner ?? GameObject;
		private GameObject _GetTemplateObject(string name) => _GetOwner()?.GetChildByName(name, false);

		[Category("200.Template Loader")]
		[FileName("All", "*.tx", MustExist = true)]
		[Browsable(true)]
		public string TemplatePathIfFalse { get; set; } = string.Empty;

		private void _Activate(string path, string name)
		{
			// An empty path skips loading. If TemplatePathIfFalse is empty, Deactivate only hides
			// the main template.
			if (string.IsNullOrWhiteSpace(path) == false &&
				string.IsNullOrWhiteSpace(name) == false)
			{
				var existingTemplate = _GetTemplateObject(name);
				if (existingTemplate == null)
				{
					var owner = _GetOwner();
					if (owner == null)
					{
						// With no owner, nothing is loaded and the call ends quietly.
						return;
					}
					// The template is loaded under this name, so the next activation finds it by
					// name and only sets Enabled.
					owner.LoadTemplate(path, name);
				}
				else
				{
					existingTemplate.Enabled = true;
				}
			}
		}

		private void _Deactivate(string name)
		{
			if (string.IsNullOrWhiteSpace(name) == false)
			{
				var existingTemplate = _GetTemplateObject(name);
				if (existingTemplate != null)
				{
					existingTemplate.Enabled = false;
				}
			}
		}

		protected override void Activate()
		{
			_Activate(this.TemplatePath, _TemplateName);
			_Deactivate(_TemplateNameAlt);
		}

		protected override void Deactivate()
		{
			_Deactivate(_TemplateName);
			_Activate(this.TemplatePathIfFalse, _TemplateNameAlt);
		}

		#endregion Template
	}
}
