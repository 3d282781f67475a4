namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// Interface for objects that can be dragged and dropped onto an IDroppable.
    /// </summary>
    public interface IDraggable
    {
        /// <summary>
        /// Starts following the touch of the event, carrying data to the drop target.
        /// </summary>
        void BeginDragDrop(TouchEventArgs touchEvent, object data);

        void EndDragDrop();
    }
}
