/*
 * Per-draw state handed down the display tree; DoDisplay builds identity-matrix copies whose
 * displayMode marks a blend-mode or mask step instead of normal drawing.
 */
namespace Ixtarex.Engine.UI.Flash.Display {
	using System.Collections.Generic;

	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Engine.UI.Flash.Geom;

	internal struct DisplayParams {
		public Matrix matrix;
		public ColorTransform colorTransform;
		public BlendMode blendMode;
		public bool matrixHasChanged;
		public DisplayMode displayMode;
		/// <summary>
		/// A List is a reference type, so every copy made from one set of params appends to the
		/// same ordered list.
		/// </summary>
		public List<DisplayCallback> displayCallbackList;

		internal DisplayParams(Matrix matrix, ColorTransform colorTransform, BlendMode blendMode, bool matrixHasChanged, List<DisplayCallback> displayCallbackList = null, DisplayMode displayMode = DisplayMode.Normal) {
			this.matrix = matrix;
			this.colorTransform = colorTransform;
			this.blendMode = blendMode;
			this.matrixHasChanged = matrixHasChanged;
			this.displayMode = displayMode;
			this.displayCallbackList = displayCallbackList;
		}
	}
}
