/*
 * Declares contracts for list views. IList exposes item lifecycle and interaction events, and
 * IListDataHandler implementations receive an item's data. An IListStrategy gets the holder
 * container, settings and item count, places items at either end, moves them, and answers bound,
 * distance and target position queries while scrolling. Each item event uses
 * ListViewItemEventArgs.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls.List
{
    public interface IList
    {
        event EventHandler ItemCountSet;
        event ItemCreatedDelegate ItemCreated;
        event ItemDisposedDelegate ItemDisposed;
        event ItemDataDelegate ItemData;
        event ItemHoldDelegate ItemHold;
        event ItemSelectDelegate ItemSelect;
        event ItemDeselectDelegate ItemDeselect;
        event ItemTapDelegate ItemTap;
    }

    public interface IListDataHandler
    {
        void SetData(object data);
    }

    public interface IListDataHandler<T> : IListDataHandler
    {
        /// <summary>
        /// Overloads rather than hides the object-typed SetData, so an implementer provides both
        /// methods.
        /// </summary>
        void SetData(T data);
    }

    /// <summary>
    /// Places and moves the items of a list.
    /// </summary>
    public interface IListStrategy
    {
        void SetItemsHolder(DisplayObjectContainer list);
        void SetListSetting(ListSettings setting);
        void SetItemCount(int count);
        void PlaceItemFront(DisplayObject item, int index);
        void PlaceItemBack(DisplayObject item, int index);
        /// <summary>
        /// Returns through newFirstMainItemIndex the first main item index after the items are
        /// moved by deltaPos.
        /// </summary>
        void Move(Vector2 deltaPos, int firstVisibleItemIndex, int firstMainItemIndex, bool applyElasticDistance, out int newFirstMainItemIndex);
        bool AtBeginning(int firstVisibleItemIndex);
        /// <summary>
        /// offsetX and offsetY are filled alongside the end-of-list check.
        /// </summary>
        bool AtEnd(int firstVisibleItemIndex, out float offsetX, out float offsetY);
        bool CanAddItemsToFront();
        bool CanAddItemsToBack();
        bool CanRemoveItemsFromFront();
        bool CanRemoveItemsFromBack();
        bool OutOfBoundsAtFront();
        bool OutOfBoundsAtBack();
        float GetItemDistance(DisplayObject item);
        Vector2 GetValueToValuePos(int endIndex);
        Vector2 GetNearestPos();
        /// <summary>
        /// updates is returned together with the target position for a throw of the given delta.
        /// </summary>
        Vector2 GetThrowPos(Vector2 delta, out int updates);
        ScrollDirections GetScrollDirections();
    }

    /// <summary>
    /// Every item delegate below has the same (sender, ListViewItemEventArgs) signature.
    /// </summary>
    public delegate void ItemCreatedDelegate(object sender, ListViewItemEventArgs e);

    public delegate void ItemDataDelegate(object sender, ListViewItemEventArgs e);

    public delegate void ItemDeselectDelegate(object sender, ListViewItemEventArgs e);

    public delegate void ItemDisposedDelegate(object sender, ListViewItemEventArgs e);

    public delegate void ItemHoldDelegate(object sender, ListViewItemEventArgs e);

    public delegate void ItemSelectDelegate(object sender, ListViewItemEventArgs e);

    public delegate void ItemTapDelegate(object sender, ListViewItemEventArgs e);
}
