namespace Ixtarex.Engine.UI.Flash.Display {
	using System;
	using System.ComponentModel;
	using Ixtarex.Engine.UI.Flash.Geom;

	/// <summary>
	/// The Graphics class contains a set of methods that you can use to create a vector shape. 
	/// Display objects that support drawing include Sprite and Shape objects. 
	/// Each of these classes includes a graphics property that is a Graphics object. 
	/// The following are among those helper functions provided for ease of use: <c>DrawRect()</c>, 
	/// <c>drawRoundRect()</c>, <c>drawCircle()</c>, and <c>drawEllipse()</c>.
	/// You cannot create a Graphics object directly from ActionScript code. 
	/// If you call <c>new Graphics()</c>, an exception is thrown.
	/// The Shape class also includes a graphics property, and it includes the same methods as the Graphics class. 
	/// However, a Shape object cannot contain child objects, whereas a Sprite object can contain child objects. 
	/// A Shape object is not a member of the InteractiveObject class, so it cannot dispatch mouse events. 
	/// However, you can use the <c>addChild()</c> method of the parent DisplayObjectContainer object to add the Shape object to the display hierarchy.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Graphics : IDisposable {
		/// <summary>
		/// Gradient boxes are sized in these pixel units, and the box matrix scales them to the
		/// requested bounds.
		/// </summary>
		private const int LinearGradientWidth = 256;
		private const int RadialGradientWidth = 64;

		private NativeGraphics graphics = new NativeGraphics();
		/// <summary>
		/// A weak reference, so the graphics does not keep its owning display object alive.
		/// </summary>
		private WeakReference<DisplayObject> owner = new WeakReference<DisplayObject>(null);
		private Rectangle bounds = Rectangle.Invalid;

		public Rectangle LocalBounds { get { return bounds; } }

		internal Graphics(DisplayObject owner) {
			this.owner.SetTarget(owner);
			FlashEngine.Instance.RegisterNativeObject(graphics, this);
		}

		public void Dispose() {
			if (graphics != null) {
				graphics.clear();
				// Once disposed, graphics is null and any later drawing call throws.
				FlashEngine.Instance.DisposeNativeObject(graphics); // releases local ref to make sure no orphans are left
				graphics = null;
			}
		}

		internal void DoDisplay(IntPtr renderHandler, DisplayParams displayParams) {
			RenderNativeData nativeData = new RenderNativeData();
			nativeData.matrix = displayParams.matrix;
			nativeData.colorTransform = displayParams.colorTransform;
			graphics.Render(renderHandler, nativeData);
		}

		internal void NotifyBoundChanged() {
			DisplayObject target = null;
			owner.TryGetTarget(out target);
			if (target != null) {
				target.InvalidateCache();
			}
		}

		public void BeginFill(Color32 color) {
			graphics.beginFill(color);
		}

		public void BeginFill(uint rgb = 0) {
			// RGB input is forced to full opacity; for example 0x336699 becomes 0xFF336699.
			graphics.beginFill(Color32.FromARGB(0xFF000000 | rgb));
		}

		/// <param name="matrix2d">Matrix used to transform bitmap transformation</param>
		public unsafe void BeginBitmapFill(BitmapData data, Matrix matrix2d, bool repeat = false) {
			// The matrix is passed by address to a local, so it is valid only during this call.
			graphics.beginBitmapFill(data.NativeBitmapData.GetNativeSelf(), new IntPtr(&matrix2d), repeat);
		}

		public void BeginBitmapFill(BitmapData data, Rectangle bounds, bool repeat = false) {
			var matrix = Matrix.ScaleRotationTranslationMatrix(
				new Vector3(bounds.Width / data.Width, bounds.Height / data.Height, 1.0f),
				new Vector3(0.0f, 0.0f, 0.0f),
				new Vector3(bounds.X, bounds.Y, 0.0f)
			);

			BeginBitmapFill(data, matrix, repeat);
		}

		/// <param name="ratios">The ratio (in the range [0;1]) at the center point in the gradient fill color range. A value of 0 indicates that the center point is 100 percent of the first color in the gradient. A value of 1 indicates that the center color can be 100 percent of the last color in the gradient, all intermediate colors will be a mix</param>
		/// <param name="matrix2d">Matrix are applied after the gradient has been created to transform it</param>
		public void BeginGradientFill(GradientType gradientType, Color32[] colors, float[] ratios, Rectangle bounds, Matrix? matrix2d = null) {
			var matrix = CreateGradientBox(gradientType, bounds.Width, bounds.Height, 0, bounds.X, bounds.Y);
			if (matrix2d.HasValue) {
				matrix *= matrix2d.Value;
			}
			BeginGradientFill(gradientType, colors, ratios, matrix);
		}

		public void EndFill() {
			graphics.endFill();
			NotifyBoundChanged();
		}

		public void LineStyle(Color32 color, float thickness = 1) {
			graphics.lineStyle(color, thickness);
		}

		public void LineStyle(uint rgb = 0x000000, float thickness = 1) {
			graphics.lineStyle(Color32.FromARGB(0xFF000000 | rgb), thickness);
		}

		public void MoveTo(float x, float y) {
			// Coordinates go to the native side in twentieths of a pixel, so 1.5 becomes 30.
			graphics.moveTo(x * 20, y * 20);
		}

		public void LineTo(float x, float y) {
			graphics.lineTo(x * 20, y * 20);
			// Only LineTo grows the bounds; a MoveTo point alone does not count.
			bounds.Expand(x, y);
		}

		public void DrawEllipse(float x, float y, float width, float height) {
			DrawEllipseRegion(x, y, width, height, 0, 360, true);
		}

		public void DrawEllipse(Rectangle rect) {
			DrawEllipse(rect.X, rect.Y, rect.Width, rect.Height);
		}

		private void DrawEllipseRegion(float x, float y, float width, float height, float startAngleDeg, float endAngleDeg, bool moveTo) {
			double startAngle = startAngleDeg * Math.PI / 180;
			double endAngle = endAngleDeg * Math.PI / 180;

			// Arcs are split into steps of at most 5 degrees, so a full ellipse gives 72 segments.
			const double smoothnessRad = 5 * Math.PI / 180;
			var segments = (int)Math.Ceiling((endAngle - startAngle) / smoothnessRad);
			// A zero or reversed angle range draws nothing, not even the MoveTo.
			if (segments < 1) return;

			var stepsRad = (endAngle - startAngle) / segments;

			float radiusX = width / 2;
			float radiusY = height / 2;
			float centerX = x + radiusX;
			float centerY = y + radiusY;

			if (moveTo) MoveTo((float)(centerX + radiusX * Math.Cos(startAngle)), (float)(centerY + radiusY * Math.Sin(startAngle)));
			// The loop includes the endpoint, so the last LineTo closes the arc exactly at
			// endAngle.
			for (int i = 0; i <= segments; ++i) {
				var currentRad = startAngle + stepsRad * i;

				LineTo(
					(float)(centerX + radiusX * Math.Cos(currentRad)),
					(float)(centerY + radiusY * Math.Sin(currentRad))
					);
			}
		}

		public void DrawRect(float x0, float y0, float width, float height) {
			var x1 = x0 + width;
			var y1 = y0 + height;
			MoveTo(x0, y0);
			LineTo(x0, y1);
			LineTo(x1, y1);
			LineTo(x1, y0);
			LineTo(x0, y0);
		}

		public void DrawRect(Rectangle rect) {
			DrawRect(rect.X, rect.Y, rect.Width, rect.Height);
		}

		public void DrawRoundRect(float x, float y, float width, float height, float ellipseWidth, float ellipseHeight = -1) {
			// A negative ellipseHeight, which is the default, means circular corners of width
			// ellipseWidth.
			if (ellipseHeight < 0) ellipseHeight = ellipseWidth;
			DrawEllipseRegion(x + width - ellipseWidth, y + height - ellipseHeight, ellipseWidth, ellipseHeight, 0, 90, true);
			LineTo(x + ellipseWidth / 2, y + height);
			DrawEllipseRegion(x, y + height - ellipseHeight, ellipseWidth, ellipseHeight, 90, 180, false);
			LineTo(x, y + ellipseHeight / 2);
			DrawEllipseRegion(x, y, ellipseWidth, ellipseHeight, 180, 270, false);
			LineTo(x + width - ellipseWidth / 2, y);
			DrawEllipseRegion(x + width - ellipseWidth, y, ellipseWidth, ellipseHeight, 270, 360, false);
			LineTo(x + width, y + height - ellipseHeight / 2);
		}

		public void DrawRoundRect(Rectangle rect, float ellipseWidth, float ellipseHeight = -1) {
			DrawRoundRect(rect.X, rect.Y, rect.Width, rect.Height, ellipseWidth, ellipseHeight);
		}

		public void DrawCircle(float cx, float cy, float radius) {
			DrawEllipse(cx - radius, cy - radius, 2 * radius, 2 * radius);
		}

		public void Clear() {
			graphics.clear();
			bounds = Rectangle.Invalid;
			NotifyBoundChanged();
		}

		public bool EnableAntiAliasing {
			get { return graphics.isEnabledAntiAliasing(); }
			set { graphics.enableAntiAliasing(value); }
		}

		public bool HitTest(Vector2 point) {
			// A point outside the bounds is rejected cheaply before the native test; empty
			// graphics with invalid bounds never hit.
			if (!LocalBounds.ContainsPoint(point)) return false;
			return graphics.hitTest(point.X, point.Y);
		}

		private unsafe void BeginGradientFill(GradientType gradientType, Color32[] colors, float[] ratios, Matrix matrix2d) {
			// Both arrays are pinned only while the native call runs.
			fixed (Color32* pColors = colors) {
				fixed (float* pRatios = ratios) {
					graphics.beginGradientFill(gradientType == GradientType.Linear ? NativeGraphics.GradientType.Linear : NativeGraphics.GradientType.Radial, new IntPtr(pColors), new IntPtr(pRatios), colors.Length, new IntPtr(&matrix2d));
				}
			}
		}

		private static Matrix CreateGradientBox(GradientType type, float width, float height, float rotationRad, float tx, float ty) {
			// For example, a linear gradient 512 wide gets x scale 512 / 256 = 2.
			var size = (type == GradientType.Linear) ? LinearGradientWidth : RadialGradientWidth;
			var scale = new Vector3(width / size, height / size, 1);
			var rotation = new Vector3(0, 0, rotationRad);
			var translation = new Vector3(tx, ty, 0);
			return Matrix.ScaleRotationTranslationMatrix(scale, rotation, translation);
		}
	}
}
