/*
 * Extends a scrollable list view so that moving items can be switched off while a Scroll event is
 * still raised for every attempted move. It also measures the content length and the visible
 * length along the scroll axis, and marks created button items to ignore spam disabling. Item
 * select, deselect and tap handlers are attached when the list is added to the stage and detached
 * when it is removed. BlockScrolling and ResumeScrolling stop any running throw, snap or value
 * animation; resuming then snaps to the nearest position.
 */
#region

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using System;

#endregion

namespace UserInterface.Controls
{
    [AdaptTo("[UserInterface.dll]UserInterface.Controls.ScrollableListView,[:Extension]")]
    public class ScrollableListBase : ScrollableListView
    {
        public ScrollableListBase(ListStrategies strategy, Type itemType, Rectangle listBounds,
            Rectangle? viewBounds = null, float itemScale = 1, int indexIncrement = 1, float verticalSpacing = 0,
            float horizontalSpacing = 0, bool looped = false, float toNearestMultiplier = 0.1f,
            float valueToValueMultiplier = 0.1f,
            float throwMultiplier = 0.75f, float elasticBoundsDistance = 20f)
            : base(strategy, itemType, listBounds, viewBounds, itemScale, indexIncrement, verticalSpacing,
                horizontalSpacing, looped, toNearestMultiplier, valueToValueMultiplier, throwMultiplier,
                elasticBoundsDistance)
        {
        }

        public ScrollableListBase(IListStrategy strategy, Type itemType, Rectangle listBounds,
            Rectangle? viewBounds = null, float itemScale = 1, int indexIncrement = 1, float verticalSpacing = 0,
            float horizontalSpacing = 0, bool looped = false, float toNearestMultiplier = 0.1f,
            float valueToValueMultiplier = 0.1f,
            float throwMultiplier = 0.75f, float elasticBoundsDistance = 20f)
            : base(strategy, itemType, listBounds, viewBounds, itemScale, indexIncrement, verticalSpacing,
                horizontalSpacing, looped, toNearestMultiplier, valueToValueMultiplier, throwMultiplier,
                elasticBoundsDistance)
        {
        }

        public ScrollableListBase(ListSettings setting)
            : base(setting)
        {
        }

        public delegate void ScrollDelegate(object sender, ScrollEventArgs e);

        /// <summary>
        /// Raised from ProcessScroll on every MoveItemsBy call, carrying the delta, lastPos and
        /// this list.
        /// </summary>
        public event ScrollDelegate Scroll;
        public string SfxItemSelect { get; set; }

        public string SfxItemDeselect { get; set; }

        public string SfxItemTap { get; set; }

        public bool IsMute { get; set; }

        /// <summary>
        /// When false, MoveItemsBy skips the base movement but still raises Scroll.
        /// </summary>
        public bool IsScrollable { get; set; } = true;
        /// <summary>
        /// When true, DefaultCreateItemFunction sets IgnoreSpamDisable on each ButtonBase item it
        /// creates.
        /// </summary>
        public bool IgnoreSpamDisable { get; set; } = true;

        protected override void Init()
        {
            base.Init();
            // Item handlers are attached on each add to the stage and detached on each removal, so
            // they are live only while the list is on stage.
            AddedToStage += AddedToStageHandler;
            RemovedFromStage += RemovedFromStageHandler;
        }

        /// <summary>
        /// Called when Control is added to Stage
        /// </summary>
        private void AddedToStageHandler(object sender, EventArgs e)
        {
            ItemSelect += ItemSelectHandler;
            ItemDeselect += ItemDeselectHandler;
            ItemTap += ItemTapHandler;
        }

        /// <summary>
        /// Called when Control is removed from Stage
        /// </summary>
        private void RemovedFromStageHandler(object sender, EventArgs e)
        {
            ItemSelect -= ItemSelectHandler;
            ItemDeselect -= ItemDeselectHandler;
            ItemTap -= ItemTapHandler;
        }

        /// <summary>
        /// Called when an item is selected
        /// </summary>
        private void ItemSelectHandler(object sender, ListViewItemEventArgs e)
        {
        }

        /// <summary>
        /// Called when an item is deselected
        /// </summary>
        private void ItemDeselectHandler(object sender, ListViewItemEventArgs e)
        {
        }

        /// <summary>
        /// Called when an item is tapped
        /// </summary>
        private void ItemTapHandler(object sender, ListViewItemEventArgs e)
        {
        }


        public override void MoveItemsBy(Vector2 deltaPos)
        {
            if (IsScrollable)
                base.MoveItemsBy(deltaPos);
            // Runs whether or not the move was applied, so listeners still see the attempted delta
            // while scrolling is blocked.
            ProcessScroll(deltaPos);
        }

        protected virtual void ProcessScroll(Vector2 deltaPos)
        {
            Scroll?.Invoke(this, new ScrollEventArgs(deltaPos, lastPos, this));
        }

        /// <summary>
        /// Treats the first display item's local size as the size of every item. For example, 10
        /// items with IndexIncrements 3 give ceil(3.33) = 4 lines. A height of 50 plus RowSpacing
        /// 10 at scale 1 then gives 240, plus 2 × 20 elastic distance, plus 60 × 0.1 = 6, for 286
        /// in total. With no items, itemSize stays 0 and only twice the elastic distance is
        /// returned.
        /// </summary>
        internal float GetTotalSize()
        {
            var viewLenght = 0f;
            var itemSize = 0f;
            double lines = 0;
            if (ItemCount > 0)
            {
                var item = GetAllDisplayItems()[0];
                // IndexIncrements is taken as the number of items per line, and the division is
                // done in double so that a partial last line rounds up.
                lines = ItemCount / (double)Setting.IndexIncrements;
                lines = Math.Ceiling(lines);
                // Spacing is added to each item's size before scaling, so it is counted once per
                // line.
                itemSize = (Strategy.GetScrollDirections() == ScrollDirections.Vertical ? item.LocalBounds.Height : item.LocalBounds.Width) +
                           (Strategy.GetScrollDirections() == ScrollDirections.Vertical ? Setting.RowSpacing : Setting.ColumnSpacing);
                viewLenght = (float)lines * (itemSize * Setting.ItemScale);
            }

            return viewLenght + Setting.ElasticBoundsDistance * 2 + itemSize * Setting.ItemScale *
                Setting.ToNearestMultiplier;
        }

        /// <summary>
        /// Uses the holder's mask size when a mask exists, otherwise ViewBounds, on the scroll axis
        /// only.
        /// </summary>
        internal float GetViewSize()
        {
            float viewSize = 0;
            if (holder.Mask != null)
                viewSize = Strategy.GetScrollDirections() == ScrollDirections.Vertical ? holder.Mask.Height : holder.Mask.Width;
            else
                viewSize = Strategy.GetScrollDirections() == ScrollDirections.Vertical ? ViewBounds.Height : ViewBounds.Width;

            return viewSize;
        }

        /// <summary>
        /// For a given item, this method returns its index in list data
        /// </summary>
        public override int GetItemIndex(DisplayObject item)
        {
            return base.GetItemIndex(item);
        }

        public override DisplayObject DefaultCreateItemFunction(int itemIndex, params object[] args)
        {
            var item = base.DefaultCreateItemFunction(itemIndex, args);
            // Only ButtonBase items are changed; every other item is returned as the base created
            // it.
            if (item is ButtonBase && IgnoreSpamDisable)
            {
                var button = item as ButtonBase;
                button.IgnoreSpamDisable = true;
            }
            return item;
        }

        /// <summary>
        /// Sets both flags and stops throw, snap-to-nearest and animate-to-value, so the list halts
        /// where it is.
        /// </summary>
        public void BlockScrolling()
        {
            IsLocked = true;
            IsScrollable = false;
            StopThrowEffect();
            StopToNearest();
            StopAnimateToValue();
        }

        public void ResumeScrolling()
        {
            IsLocked = false;
            IsScrollable = true;
            StopThrowEffect();
            StopToNearest();
            StopAnimateToValue();
            // Previous animations are stopped first, so this starts a fresh snap that settles the
            // list on an item position.
            StartToNearest();
        }
    }
}
