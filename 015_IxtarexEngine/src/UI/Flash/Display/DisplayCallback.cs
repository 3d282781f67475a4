/*
 * Pairs an object with its DisplayParams; DoDisplay queues these in order to mark blend-mode and
 * mask steps.
 */
namespace Ixtarex.Engine.UI.Flash.Display {

	internal struct DisplayCallback {
		public DisplayObject displayObject;
		public DisplayParams displayParams;

		internal DisplayCallback(DisplayObject displayObject, DisplayParams displayParams) {
			this.displayObject = displayObject;
			this.displayParams = displayParams;
		}
	}
}
