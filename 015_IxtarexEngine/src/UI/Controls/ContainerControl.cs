/*
 * Control that holds children, passes their arrangement to an optional ILayout, and drives show
 * and hide timeline animations. Adding or removing a child while on stage triggers
 * TryUpdateLayout, and UpdateLayout runs the base pass before the layout's own pass. The timeline
 * starts stopped, and frame scripts stop it again at "show_end" and "hide_end".
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;

namespace Ixtarex.Engine.UI.Controls
{
	/// <summary>
	/// Container control.
	/// </summary>
	public class ContainerControl: Control, ILayoutContainer
	{
		protected IEnumerable<Control> Controls => Children.Where(child => child is Control).Cast<Control>();

		ILayout layout;

		/// <summary>
		/// Gets or sets the layout.
		/// </summary>
		/// <value>The layout.</value>
		[Category("Layout")]
		public virtual ILayout Layout
		{
			get { return layout; }
			set
			{
				// The old layout is unbound before the new one is bound to this container.
				if (layout != null)
					layout.Container = null;
				layout = value;
				if (layout != null)
					layout.Container = this;
			}
		}

		public ContainerControl()
		{
			AddScriptToFrames();

			ChildAdded += OnDisplayListChange;
			ChildRemoved += OnDisplayListChange;

			Stop();
		}

		private void OnDisplayListChange(DisplayObjectContainer sender, DisplayListEventArgs eventArgs)
		{
			if (Stage != null)
				TryUpdateLayout();
		}

		/// <summary>
		/// Updates the layout.
		/// </summary>
		public override void UpdateLayout()
		{
			base.UpdateLayout();
			layout?.UpdateLayout();
		}

		IEnumerable<DisplayObject> ILayoutContainer.GetObjectsToAlign()
		{
			// Hidden children are left out of the layout.
			return Children.Where(x => x.Visible);
		}

		Rectangle ILayoutContainer.GetLayoutBounds()
		{
			// Bounds fall back from anchor bounds to the local viewport, then to the drawn bounds
			// in this control's own coordinates.
			if (AnchorBounds.IsValid)
				return AnchorBounds;
			if (LocalViewport.IsValid)
				return LocalViewport;
			return GetBounds(this);
		}

		protected virtual void AddScriptToFrames()
		{
			// Scripts are attached only for labels the timeline defines; GetFrameIndex returns -1
			// for any other label.
			if (GetFrameIndex("show") > -1)
				AddFrameScript("show", AnimShow);
			if (GetFrameIndex("show_end") > -1)
				AddFrameScript("show_end", AnimShowEnd);

			if (GetFrameIndex("hide") > -1)
				AddFrameScript("hide", AnimHide);
			if (GetFrameIndex("hide_end") > -1)
				AddFrameScript("hide_end", AnimHideEnd);
		}

		protected virtual void AnimShow(MovieClip movie)
		{
		}

		protected virtual void AnimShowEnd(MovieClip movie)
		{
			Stop();
		}

		protected virtual void AnimHide(MovieClip movie)
		{
		}

		protected virtual void AnimHideEnd(MovieClip movie)
		{
			Stop();
		}

		protected bool PlayAnim(string frameLabel, bool validate = false)
		{
			// Without validation the label is played unconditionally and true is returned; with
			// validation a missing label gives false and no jump.
			if (!validate)
			{
				GotoAndPlay(frameLabel);
				return true;
			}
			else
			{
				if (GetFrameIndex(frameLabel) > -1)
				{
					GotoAndPlay(frameLabel);
					return true;
				}
			}
			return false;
		}
	}
}
