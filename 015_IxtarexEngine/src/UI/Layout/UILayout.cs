/*
 * Base class for layouts that place a container's children within reference bounds. Every setter
 * that changes spacing, auto spacing, anchors or the container calls TryUpdateLayout, which runs
 * the subclass's UpdateLayout unless layout is suspended. The base UpdateLayout clears the
 * per-object bounds cache, so subclasses call it first. Helpers pick the reference rectangle and
 * the children that take part, and pass the settings to PositionRelativeTo and the Distribute
 * extension.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Templates;

namespace Ixtarex.Engine.UI.Layout
{
	public abstract class UILayout : ILayout
	{
		private DisplayObjectContainer container;
		private float hSpacing;
		private float vSpacing;

		private bool autoHSpacing;
		private bool autoVSpacing;
		private HorizontalAnchor hAnchor = HorizontalAnchor.None;
		protected internal VerticalAnchor vAnchor = VerticalAnchor.None;

        /// <summary>
        /// Fallback used when no valid reference bounds are found: a 100 by 100 rectangle at the
        /// origin.
        /// </summary>
        internal static Rectangle DefaultAlignmentBounds = new Rectangle(0, 0, 100, 100);

		/// <summary>
		/// Each object's alignment bounds relative to the container, kept until ClearCachedBounds
		/// runs, which UpdateLayout does on every pass.
		/// </summary>
		private Dictionary<DisplayObject, Rectangle> cachedObjectsBounds = new Dictionary<DisplayObject, Rectangle>();

		public UILayout()
		{
		}

		[TemplateIgnore(true)]
		[Browsable(false)]
		public DisplayObjectContainer Container
		{
            get => container;
            // Relayouts even when the same container is assigned again, unlike the other setters,
            // which skip unchanged values.
            set 
			{ 
				container = value;
				TryUpdateLayout();
			}
		}

		protected bool IsLayoutSuspended { get; private set; }

		public virtual float HSpacing
		{
			get { return hSpacing; }
			set
			{ 
				if (value != hSpacing)
				{
					hSpacing = value;
                    TryUpdateLayout();
                }
			}
		}

		public virtual float VSpacing
		{
			get { return vSpacing; }
			set
			{ 
				if (value != vSpacing)
				{
					vSpacing = value;
					TryUpdateLayout ();
				}
			}
		}

		public virtual bool AutoHSpacing
		{
            get => autoHSpacing;
            set 
			{ 
				if (value != autoHSpacing)
				{
					autoHSpacing = value;
					TryUpdateLayout ();
				}
			}
		}

		public virtual bool AutoVSpacing
		{
            get => autoVSpacing;
            set 
			{ 
				if (value != autoVSpacing)
				{
					autoVSpacing = value;
					TryUpdateLayout ();
				}
			}
		}

		public HorizontalAnchor HAnchor
		{
			get { return hAnchor; }
			set 
			{ 
				if (hAnchor != value)
				{
					hAnchor = value;
					TryUpdateLayout ();
				}
			}
		}

		public VerticalAnchor VAnchor
		{
			get { return vAnchor; }
			set 
			{ 
				if (vAnchor != value)
				{
					vAnchor = value;
					TryUpdateLayout ();
				}
			}
		}

		protected void Align(DisplayObject obj, Rectangle refBounds, VerticalAnchor vAnchor = VerticalAnchor.None, HorizontalAnchor hAnchor = HorizontalAnchor.None)
		{
			obj.PositionRelativeTo(refBounds, vAnchor, 0, true, hAnchor, 0, true);
		}

		/// <summary>
		/// An axis's anchor is forwarded only when that axis is enabled; the other axis receives
		/// None. Spacing values are always passed for both axes.
		/// </summary>
		protected void Distribute(IEnumerable<DisplayObject> objects, Rectangle refBounds, bool vertically = false, bool horizontally = false, VerticalAnchor vAnchor = VerticalAnchor.None, HorizontalAnchor hAnchor = HorizontalAnchor.None)
		{
			objects.Distribute (refBounds, vertically ? vAnchor : VerticalAnchor.None, VSpacing, AutoVSpacing, horizontally ? hAnchor : HorizontalAnchor.None, HSpacing, AutoHSpacing);
		}

		/// <summary>
		/// Bounds are measured relative to the container field, not to any argument. ignoreCache
		/// forces a new measurement and overwrites the cached entry.
		/// </summary>
		protected Rectangle GetObjectBounds(DisplayObject displayObject, bool ignoreCache = false)
		{
			if (ignoreCache || !cachedObjectsBounds.ContainsKey(displayObject))
			{
				cachedObjectsBounds[displayObject] = displayObject.GetAlignmentBounds(container);
			}
			return cachedObjectsBounds[displayObject];
		}

		/// <summary>
		/// Priority order: an ILayoutContainer's own layout bounds, then valid AnchorBounds from an
		/// ILayoutable, then a valid LocalViewport, then the container's bounds in its own space. A
		/// null container or an invalid result falls back to DefaultAlignmentBounds. The parameter
		/// hides the container field.
		/// </summary>
		protected Rectangle GetReferenceBounds(DisplayObject container)
		{
			Rectangle referenceBounds = Rectangle.Invalid;

			if (container is ILayoutContainer)
			{
				referenceBounds = (container as ILayoutContainer).GetLayoutBounds();
			}
			else if (container is ILayoutable && (container as ILayoutable).AnchorBounds.IsValid)
			{
                referenceBounds = (container as ILayoutable).AnchorBounds;
			}
			else if (container?.LocalViewport.IsValid == true)
			{
                referenceBounds = container.LocalViewport;
			}
			else if (container != null)
			{
				referenceBounds = container.GetBounds(container);
			}

			if (!referenceBounds.IsValid)
			{
				referenceBounds = DefaultAlignmentBounds;
			}

			return referenceBounds;
		}

		protected void ClearCachedBounds()
		{
			cachedObjectsBounds.Clear();
		}

		/// <summary>
		/// Returns empty when there is no container. An ILayoutContainer chooses its own objects;
		/// otherwise only visible children are used, filtered lazily each time the result is
		/// enumerated.
		/// </summary>
		protected IEnumerable<DisplayObject> GetObjectsToAlign()
		{
			if (container == null)
			{
				return Enumerable.Empty<DisplayObject>();
			}

			if (container is ILayoutContainer)
			{
				return (container as ILayoutContainer).GetObjectsToAlign();
			}

			return container.Children.Where(x => x.Visible);
		}

		/// <summary>
		/// Returns false when suspended, meaning nothing was applied.
		/// </summary>
		protected bool TryUpdateLayout()
		{
            if (IsLayoutSuspended)
            {
                return false;
            }

            UpdateLayout();
            return true;
        }

		public virtual void SuspendLayout()
		{
            IsLayoutSuspended = true;
        }

		/// <summary>
		/// Only clears the flag; changes made while suspended stay unapplied until UpdateLayout or
		/// another setter runs.
		/// </summary>
		public virtual void ResumeLayout()
		{
            IsLayoutSuspended = false;
        }

        public virtual void UpdateLayout()
		{
			ClearCachedBounds();
		}
	}
}
