/*
 * Wraps a native pixel buffer and lets display objects be drawn into it in two steps. Draw renders
 * the source with drawList in its parameters and then queues this bitmap with the engine.
 * RenderList later replays the recorded calls into the native buffer and empties the list. Display
 * and DisplayAlphaMask put the finished pixels on screen under a given matrix and colour
 * transform.
 */
namespace Ixtarex.Engine.UI.Flash.Display {
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using Ixtarex.Engine.UI.Flash.Geom;

	/// <summary>
	/// Pixels held by the native engine. Draw records a display object's render calls, and the
	/// engine replays them into the pixels (RenderList) at its next render pass.
	/// </summary>
	public class BitmapData : IDisposable {
		private NativeBitmapData nativeBitmapData;
		private List<DisplayCallback> drawList = new List<DisplayCallback>();

		/// <summary>
		/// The wrapped native object is owned from here on: Dispose disposes it.
		/// </summary>
		public BitmapData(NativeBitmapData nativeBitmapData) {
			this.nativeBitmapData = nativeBitmapData;
		}

		public BitmapData(int width, int height, bool transparent) {
			nativeBitmapData = new NativeBitmapData();
			nativeBitmapData.Init(width, height, transparent);
		}

		public BitmapData(int width, int height, bool transparent, BitmapDataWrapMode wrapMode) {
			nativeBitmapData = new NativeBitmapData();
			nativeBitmapData.Init(width, height, transparent, wrapMode);
		}

		public NativeBitmapData NativeBitmapData { get { return nativeBitmapData; } }

		public int Width { get { return nativeBitmapData.GetWidth(); } }

		public int Height { get { return nativeBitmapData.GetHeight(); } }

		public string Path { get { return nativeBitmapData.GetPath(); } }

		public IntPtr TextureHandle { get { return nativeBitmapData.GetTextureHandle(); } }

		/// <summary>
		/// Null when the file cannot be loaded.
		/// </summary>
		public static BitmapData FromFile(string path) {
			var data = new NativeBitmapData();
			// On failure the unused native object is disposed before null is returned.
			if (!data.InitFromFile(path)) {
				data.Dispose();
				return null;
			}
			return new BitmapData(data);
		}

		public static Task<BitmapData> FromFileAsync(string path) {
			// Loading runs on a thread-pool thread; the task's result is null when the file can't
			// be loaded.
			return Task.Run(() => FromFile(path));
		}

		public void Clear() {
			// Pending recorded draws are dropped as well, so a Draw made before Clear is not
			// replayed over the cleared pixels.
			drawList.Clear();
			nativeBitmapData.Clear();
		}

		public void Draw(DisplayObject source) {
			Draw(source, Matrix.Identity);
		}

		/// <summary>
		/// Records the source's content, without its own transform, under the given matrix. The
		/// pixels change when the engine calls RenderList.
		/// </summary>
		public void Draw(DisplayObject source, Matrix matrix) {
			// The render handle is zero here; the calls go to drawList, passed in the parameters,
			// with the identity colour transform and the normal blend mode.
			source.DoDisplay(IntPtr.Zero, new DisplayParams(matrix, ColorTransform.Identity, BlendMode.Normal, true, drawList, DisplayMode.Normal));
			// Queuing is what leads the engine to call RenderList later; until then the recorded
			// calls stay in drawList.
			FlashEngine.Instance.QueueDirtyBitmapData(this);
		}

		internal void RenderList(IntPtr renderHandler) {
			nativeBitmapData.BeginBufferedRender();
			IntPtr bufferedHandler = nativeBitmapData.GetRenderHandlerBuffered();
			foreach (var dc in drawList) {
				var displayParams = dc.displayParams;
				// Draw passed drawList here; the replay sets the list to null and renders to the
				// buffered handler instead.
				displayParams.displayCallbackList = null;
				dc.displayObject.DisplayRender(bufferedHandler, displayParams);
			}
			nativeBitmapData.EndBufferedRender();
			// Emptying the list after the buffered pass means each Draw is replayed only once; the
			// native RenderList then runs with the caller's handler.
			drawList.Clear();
			nativeBitmapData.RenderList(renderHandler);
		}

		internal void Display(IntPtr renderHandler, DisplayParams displayParams) {
			RenderNativeData data = new RenderNativeData();
			data.matrix = displayParams.matrix;
			data.colorTransform = displayParams.colorTransform;
			nativeBitmapData.Render(renderHandler, data);
		}

		internal void DisplayAlphaMask(IntPtr renderHandler, DisplayParams displayParams, BitmapData mask, Matrix maskMatrix) {
			RenderNativeData data = new RenderNativeData();
			data.matrix = displayParams.matrix;
			data.colorTransform = displayParams.colorTransform;
			RenderNativeData maskData = new RenderNativeData();
			maskData.matrix = maskMatrix;
			maskData.colorTransform = ColorTransform.Identity;
			// The mask has its own matrix and an identity colour transform, and its native pointer
			// comes from GetNativeSelf.
			nativeBitmapData.RenderAlphaMask(renderHandler, data, maskData, mask.nativeBitmapData.GetNativeSelf());
		}

		public void Dispose() {
			drawList.Clear();
			nativeBitmapData.Dispose();
		}
	}
}
