/*
 * Builds a horizontal progress bar from four children: a background, a mask, a fill clipped by
 * that mask, and a label. The background is the geometry source: RefreshFill, RefreshLabel and
 * RefreshMask copy its position and size, minus the horizontal padding, onto the other children.
 * They rerun whenever the background, fill or size changes. Percent is shown in one of two ways:
 * by scaling the mask horizontally, or, when IsFillMoving is set, by sliding the fill left behind
 * the fixed mask.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using Sprite = Ixtarex.Engine.UI.Flash.Display.Sprite;
using Newtonsoft.Json.Linq;
using UserInterface.Utilities;
using UserInterface.Managers;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Game.Online;

namespace UserInterface.Controls {
	public class ProgressBar : Control {
		public string Label {
			get { return tf_label.Text; }
			set { tf_label.Text = value; }
		}

		private float _padding;
		public float Padding {
			get { return _padding; }
			set {
				_padding = value;
				RefreshMask ();
			}
		}

		private float _percent;
		public float Percent {
			get { return _percent; }
			set {
				_percent = value;
				RefreshPercentDisplay ();
			}
		}

		public bool IsFillMoving { get; set; }
		public bool IsAnimated   { get; set; }

		protected TextBase  tf_label;
		protected Sprite    mc_mask;
		protected Sprite    mc_fill;
		protected Sprite    mc_background;

		public TextBase    TextfieldLabel { get { return tf_label; } }
		public Sprite      AssetMask      { get { return mc_mask; } }
		public Sprite      AssetFill      { get { return mc_fill; } }
		public Sprite      AssetBackground{ get { return mc_background; } }

		/// <summary>
		/// The fill image also serves as the background, then the background is hidden, so it only
		/// supplies size and position for the fill and mask.
		/// </summary>
		public ProgressBar(string fillPath) : this(fillPath, fillPath, 0) {
			mc_background.Visible = false;
		}

		public ProgressBar(string backgroundPath = "", string fillPath = "", float padding = 0) {
			mc_background   = new BitmapBase();
			mc_background.Name = "mc_background";
			base.AddChild(mc_background);

			mc_mask         = new Sprite();
			mc_mask.Name = "mc_mask";
			base.AddChild(mc_mask);

			mc_fill         = new BitmapBase();
			mc_fill.Name = "mc_fill";
			mc_fill.Mask    = mc_mask;
			base.AddChild(mc_fill);

			tf_label        = new TextBase();
			tf_label.Name = "tf_label";
			tf_label.FontName = "Roboto-Bold";
			tf_label.FontSize = 50;
			tf_label.TextColor = 0xeaecf6U;
			tf_label.UseDefaultShadow = true;
			base.AddChild(tf_label);

			// Assigning the field rather than Padding skips RefreshMask, so the mask is first
			// drawn by the AddBackground call below or by a later Padding or size change.
			Percent = 1f;
			_padding = padding;

			if (!string.IsNullOrEmpty(backgroundPath)) {
				AddBackground(backgroundPath);
			}

			if (!string.IsNullOrEmpty(fillPath)) {
				AddFill(fillPath);
			}
		}

		public void AddFill(string fillPath) {
			if (mc_fill is BitmapBase) {
				var fill = mc_fill as BitmapBase;
				fill.Img = fillPath;
			}

			RefreshFill();
			RefreshPercentDisplay ();
		}

		public void AddFill(Sprite fill, bool addChild = true) {
			if (mc_fill != null) 		base.RemoveChild(mc_fill);
			// The new fill goes directly above the background, or at the bottom when there is no
			// background, so the label stays on top.
			if (addChild) 				base.AddChildAt(fill, (mc_background == null) ? 0 : 1);

			mc_fill      = fill;
			mc_fill.Mask = mc_mask;

			RefreshFill ();
			RefreshPercentDisplay ();
		}

		public void AddBackground(string backgroundPath) {
			if (mc_background is BitmapBase) {
				var background = mc_background as BitmapBase;
				background.Img = backgroundPath;
			}

			RefreshFill ();
			RefreshLabel ();
			RefreshMask ();
			RefreshPercentDisplay ();
		}

		public void AddBackground(Sprite background, bool addChild = true) {
			if (mc_background != null)	base.RemoveChild(mc_background);
			if (addChild) 				base.AddChildAt(background, 0);

			mc_background = background;

			RefreshFill ();
			RefreshLabel ();
			RefreshMask ();
			RefreshPercentDisplay ();
		}

		protected void RefreshFill() {
			if (mc_fill == null || mc_background == null) return;

			// With a background at X 10, width 200 and padding 5, the fill sits at X 15 with width
			// 190.
			mc_fill.X = mc_background.X + _padding;
			mc_fill.Y = mc_background.Y;

			mc_fill.Width = mc_background.Width - _padding * 2;
			mc_fill.Height = mc_background.Height;
		}

		protected void RefreshLabel() {
			if (mc_background == null) return;

			tf_label.X         = mc_background.X;
			tf_label.Y         = mc_background.Y + mc_background.Height * 0.5f;
			tf_label.Width     = mc_background.Width;
		}
			
		protected void RefreshMask() {
			mc_mask.X = mc_background.X + _padding;
			mc_mask.Y = mc_background.Y;
			// Clearing first stops repeated refreshes from stacking rectangles; only the
			// rectangle's shape matters for clipping, not its colour.
			mc_mask.Graphics.Clear ();
			mc_mask.Graphics.BeginFill (Color32.Magenta);
			mc_mask.Graphics.DrawRect (0, 0, mc_background.Width - Padding * 2, mc_background.Height);
			mc_mask.Graphics.EndFill ();
		}

		protected void RefreshPercentDisplay() {
			// For example, with a fill width of 190 and Percent 0.25, the fill shifts left by
			// 142.5, so 47.5 pixels stay inside the mask.
			if (IsFillMoving)	mc_fill.X = mc_background.X + _padding - mc_fill.Width * (1f - _percent);
			else 				mc_mask.ScaleX = _percent;
		}

		public void SetSize(float width, float height) {
			// Without a background there is nothing to size, so the call is ignored.
			if (mc_background == null) return;

			mc_background.Width   = width;
			mc_background.Height  = height;
			
			RefreshFill	();
			RefreshLabel();
			RefreshMask	();
		}

		public void SetWidth(float width) {
			if (mc_background == null) return;

			mc_background.Width   = width;
			
			RefreshFill	();
			RefreshLabel();
			RefreshMask	();
		}

		public void SetHeight(float height) {
			if (mc_background == null) return;

			mc_background.Height  = height;
			
			RefreshFill	();
			RefreshLabel();
			RefreshMask	();
		}

		
	}
}
