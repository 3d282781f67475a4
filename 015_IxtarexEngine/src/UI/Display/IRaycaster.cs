using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Display
{
    /// <summary>
    /// Interface that should be implemented by the <see cref="IObjectPicker"/> performing raycast operations on display
    /// objects passed in context.
    /// </summary>
    public interface IRaycaster
    {
        /// <summary>
        /// Set the stage object that should be used to determine incoming mouse events mapping.
        /// </summary>
        /// <param name="stage">The Stage object.</param>
        void SetStage(Stage stage);

        /// <summary>
        /// Performs a raycast operation on the passed display object container, using the passed ray.
        /// </summary>
        /// <param name="context">The display object container containing the display object to be checked against the
        /// ray.</param>
        /// <param name="ray">The ray to be used to perform the raycast operation.</param>
        /// <param name="selectionFlags">The selection flags.</param>
        /// <returns>The picked object or null if none found.</returns>
        DisplayObject Raycast(DisplayObjectContainer context, Line3 ray, SelectionFlags selectionFlags);
    }
}
