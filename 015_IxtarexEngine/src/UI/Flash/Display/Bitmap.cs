namespace Ixtarex.Engine.UI.Flash.Display {
	using System;
	using Ixtarex.Engine.UI.Flash.Geom;

	/// <summary>
	/// A leaf display object that shows a BitmapData at its pixel size.
	/// </summary>
	public class Bitmap : DisplayObject {
		private BitmapData bitmapData;

		public Bitmap() {
		}

		public Bitmap(BitmapData bitmapData, bool smoothing) {
			this.bitmapData = bitmapData;
			Smoothing = smoothing;
		}

		public bool Smoothing { get; set; }

		public BitmapData BitmapData {
			get { return bitmapData; }
			set {
				bitmapData = value;
				InvalidateCache();
			}
		}

		internal override void DoDisplay(IntPtr renderHandler, DisplayParams displayParams) {
			if (bitmapData == null) {
				return;
			}
			// As for shapes, a callback list means the draw is only recorded for the render pass.
			if (displayParams.displayCallbackList != null) {
				displayParams.displayCallbackList.Add(new DisplayCallback(this, displayParams));
			} else {
				bitmapData.Display(renderHandler, displayParams);
			}
		}

		internal override DisplayObject GetTopMost(Vector2 localPos) {
			return LocalBounds.ContainsPoint(localPos) ? this : null;
		}

		public override Rectangle UpdateLocalBounds() {
			if (bitmapData == null) {
				return new Rectangle();
			}
			return new Rectangle(0, 0, bitmapData.Width, bitmapData.Height);
		}
	}
}
