namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// Interface for objects that can receive drag and drop notifications.
    /// </summary>
    public interface IDroppable
    {
        /// <summary>
        /// Called when a drag first moves over this object.
        /// </summary>
        void OnDragEnter(DragEventArgs e);

        /// <summary>
        /// Called when a drag leaves this object without dropping.
        /// </summary>
        void OnDragLeave(DragEventArgs e);

        /// <summary>
        /// Called repeatedly while a drag stays over this object.
        /// </summary>
        void OnDragOver(DragEventArgs e);

        /// <summary>
        /// Called when the dragged item is released over this object.
        /// </summary>
        void OnDragDrop(DragEventArgs e);

        /// <summary>
        /// Called when the drag is aborted before a drop.
        /// </summary>
        void OnDragCancel(DragEventArgs e);
    }
}
