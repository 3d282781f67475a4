/*
 * Gives a sprite anchored layout: anchor reference, horizontal and vertical anchors, padding and
 * anchor bounds, with each setter re-running layout unless layout is suspended. On being added to
 * the stage it listens to the nearest ILayoutable ancestor's LayoutEnd, or to stage resizes when
 * there is none, so it lays itself out after its parent does. UpdateLayout raises LayoutBegin,
 * hands the work to LayoutExtensions, then raises LayoutEnd, which in turn drives any children
 * listening. SuspendLayout and ResumeLayout only toggle a flag that TryUpdateLayout checks.
 */
using System;
using System.ComponentModel;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;

namespace Ixtarex.Engine.UI.Sprites
{
	public class BaseSprite : Sprite, ILayoutable
	{
		#region Layout

		public event LayoutBeginDelegate LayoutBegin;
		public event LayoutEndDelegate LayoutEnd;

		private AnchorReference			anchorReference		    = AnchorReference.Viewport;
		private HorizontalAnchor	    hAnchor;
		private VerticalAnchor		    vAnchor;
		private float					hPadding;
		private float					vPadding;
		private Borders					padding;
		private Rectangle				anchorBounds			= Rectangle.Invalid;

        /// <summary>
        /// When false, layout still runs but neither event is raised, so children waiting on
        /// LayoutEnd are not re-laid out.
        /// </summary>
        protected bool                  CanDispatchLayoutEvents { get; set; }   = true;
        protected bool                 	IsLayoutSuspended		{ get; private set; }

        #region Anchor references

        [Category("Anchor")]
        public AnchorReference			AnchorReference
        {
            get { return anchorReference; }
            set
            {
                if( anchorReference != value )
                {
                    anchorReference = value;
                    TryUpdateLayout();
                }
            }
        }
        [Category("Anchor")]
		public HorizontalAnchor			HAnchor
		{
			get { return hAnchor; }
			set
			{
				if( hAnchor != value )
				{
					hAnchor = value;
					TryUpdateLayout();
				}
			}
		}
        [Category("Anchor")]
		public VerticalAnchor			VAnchor
		{
			get { return vAnchor; }
			set
			{
				if( vAnchor != value )
				{
					vAnchor = value;
					TryUpdateLayout();
				}
			}
		}
		[Category("Anchor")]
		[Browsable(false)]
		[Obsolete("Use Padding")]
		public float					HPadding
		{
			// A zero stored value falls back to the average of Padding's sides, e.g. Left 10 and
			// Right 20 read as 15.
			get { return hPadding != 0 ? hPadding : (Padding.Left + Padding.Right) / 2; }
			set
			{
				// There is no equality check here, so every assignment re-runs layout.
				hPadding = value;
				TryUpdateLayout();
			}
		}
		[Category("Anchor")]
		[Browsable(false)]
		[Obsolete("Use Padding")]
		public float					VPadding
		{
			get { return vPadding != 0 ? vPadding : (Padding.Top + Padding.Bottom) / 2; }
			set
			{
				vPadding = value;
				TryUpdateLayout();
			}
		}
		[Category("Anchor")]
		public Borders					Padding
		{
			get { return padding; }
			set
			{
				padding = value;
				TryUpdateLayout();
			}
		}
        [Category("Anchor")]
        public Rectangle                AnchorBounds
        {
            get { return anchorBounds; }
            set
            {
                if( anchorBounds != value )
                {
                    anchorBounds = value;
                    TryUpdateLayout();
                }
            }
        }

        #endregion

        public BaseSprite()
		{
			AddedToStage		+= AddedToStageHandler;
			RemovedFromStage	+= RemovedFromStageHandler;

		}

        #region Event handlers

        private void AddedToStageHandler( object sender, EventArgs e )
		{
			var parentLayout = GetParentOfType( typeof( ILayoutable ) ) as ILayoutable;
			if( parentLayout != null )
			{
				// Removing before adding keeps a repeated add-to-stage from subscribing the
				// handler twice.
				parentLayout.LayoutEnd -= OnNeedUpdateLayout;
				parentLayout.LayoutEnd += OnNeedUpdateLayout;
			}
			else
			{
                Stage.StageResized -= OnNeedUpdateLayout;
				Stage.StageResized += OnNeedUpdateLayout;
			}

            TryUpdateLayout();
		}
		private void RemovedFromStageHandler( object sender, EventArgs e )
		{
			var parentLayout = GetParentOfType( typeof( ILayoutable ) ) as ILayoutable;
			if( parentLayout != null )
			{
				parentLayout.LayoutEnd -= OnNeedUpdateLayout;
			}
            // Removed in both cases, so a sprite that listened to the stage is detached even when
            // a layout parent is now found.
            Stage.StageResized -= OnNeedUpdateLayout;
		}
		private void OnNeedUpdateLayout( object sender, EventArgs e )
		{
			TryUpdateLayout();
        }        

        #endregion
        #region Layout methods

        public virtual void UpdateLayout()
        {
            // Off the stage there is nothing to lay out against, so the call returns without
            // raising events.
            if( Stage == null ) return;

            // Legacy per-axis padding is converted into Padding once and then cleared, and only
            // for an axis with an anchor; the field is set directly to avoid the setter starting
            // another layout pass.
            if( vPadding != 0 && VAnchor != VerticalAnchor.None ) { padding = LayoutExtensions.ConvertPadding( this, 0, vPadding ); vPadding = 0; }
            if( hPadding != 0 && HAnchor != HorizontalAnchor.None ) { padding = LayoutExtensions.ConvertPadding( this, hPadding, 0 ); hPadding = 0; }

            if( CanDispatchLayoutEvents ) LayoutBegin?.Invoke( this, EventArgs.Empty );

            LayoutExtensions.UpdateLayout( this );

            if( CanDispatchLayoutEvents ) LayoutEnd?.Invoke( this, EventArgs.Empty );
        }

        public bool TryUpdateLayout()
        {
            // Returns false so callers can tell the layout was skipped.
            if( IsLayoutSuspended ) return false;

            UpdateLayout();

            return true;
        }
        public void SuspendLayout()
        {
            IsLayoutSuspended = true;
        }
        public void ResumeLayout()
        {
            // Resuming does not lay out by itself; call TryUpdateLayout afterwards to apply
            // changes made while suspended.
            IsLayoutSuspended = false;
        }

        #endregion

        #endregion
    }
}
