/*
 * A scrollable list view that keeps an optional scroll bar in step with its contents. Init hooks
 * the item-count event. Each time the count is set, the bar receives the total content height, the
 * viewport height and a position of 0. Every MoveItemsBy call then recomputes the bar position
 * from the first visible index and the offset of the first child. The scrollBar property is also
 * reachable as fast-access token 1.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using System.Drawing;
using Ixtarex.Engine.UI.Sprites;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;
using UserInterface;

namespace UserInterface.Widgets
{
    internal class ExtendedScrollableList : ScrollableListView, IFastAccess
    {
        private static Dictionary<FastTokenKey, int> __FastAccessMap;
        public ScrollBar scrollBar { get; set; }
        /// <summary>
        /// The constructors only forward their settings to ScrollableListView. The scroll bar is
        /// connected later, through Init and the scrollBar property.
        /// </summary>
        public ExtendedScrollableList(ListStrategies strategy, Type itemType, Rectangle listBounds, Rectangle? viewBounds = default(Ixtarex.Engine.UI.Flash.Geom.Rectangle?), float itemScale = 1, int indexIncrement = 1, float rowSpacing = 0, float columnSpacing = 0, bool looped = false, float toNearestMultiplier = 0.1f, float valueToValueMultiplier = 0.1f, float throwMultiplier = 0.75F, float elasticBoundsDistance = 20) : base(strategy, itemType, listBounds, viewBounds, itemScale, indexIncrement, rowSpacing, columnSpacing, looped, toNearestMultiplier, valueToValueMultiplier, throwMultiplier, elasticBoundsDistance)
        {
        }
        public ExtendedScrollableList(IListStrategy strategy, Type itemType, Rectangle listBounds, Rectangle? viewBounds = default(Ixtarex.Engine.UI.Flash.Geom.Rectangle?), float itemScale = 1, int indexIncrement = 1, float rowSpacing = 0, float columnSpacing = 0, bool looped = false, float toNearestMultiplier = 0.1f, float valueToValueMultiplier = 0.1f, float throwMultiplier = 0.75F, float elasticBoundsDistance = 20) : base(strategy, itemType, listBounds, viewBounds, itemScale, indexIncrement, rowSpacing, columnSpacing, looped, toNearestMultiplier, valueToValueMultiplier, throwMultiplier, elasticBoundsDistance)
        {
        }
        public ExtendedScrollableList(ListSettings setting) : base(setting)
        {
        }
        public ExtendedScrollableList() : base()
        {
        }
        protected override void Init()
        {
            base.Init();
            // This event is the only place the bar's extents are set, so assign scrollBar before
            // the item count is set, or the bar keeps stale sizes.
            ItemCountSet += OnItemCountSet;
        }

        private void OnItemCountSet(object sender, EventArgs e)
        {
            if (scrollBar != null)
            {
                // A throwaway instance of the item type is created only to read its height.
                // ItemType therefore needs a public parameterless constructor and must be a
                // DisplayObject, or item is null.
                DisplayObject item = Activator.CreateInstance(Setting.ItemType) as DisplayObject;
                // Row count times row pitch, minus the trailing gap. The division is done in
                // double so a partial row still counts. For example, 7 items, IndexIncrements 2,
                // height 50 and RowSpacing 10 give ceil(3.5) = 4 rows, and 4 × 60 − 10 = 230.
                scrollBar.listHeight = (float)Math.Ceiling((double)ItemCount / (double)Setting.IndexIncrements) * (item.Height + Setting.RowSpacing) - Setting.RowSpacing;
                scrollBar.viewportHeight = Setting.ListBounds.Height;
                // The position goes back to the top whenever the item count is set.
                scrollBar.listPosition = 0;
            }
        }

        public override void MoveItemsBy(Ixtarex.Engine.Vector2 deltaPos)
        {
            base.MoveItemsBy(deltaPos);

            // Skipped while the holder has no children, because the first child supplies both the
            // row height and the scroll offset.
            if (holder.NumChildren > 0 && scrollBar != null)
            {
                DisplayObject item = holder.GetChildAt(0);
                // The top of the first visible row minus the first child's Y. For example, index
                // 6, IndexIncrements 2, height 50, spacing 10 and Y −20 give 3 × 60 + 20 = 200.
                scrollBar.listPosition = firstVisibleIndex / Setting.IndexIncrements * (item.Height + Setting.RowSpacing) - item.Y;
            }
        }

        #region IFastAccess implementation

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Non-zero levels go to the base class with level − 1. At level 0 only token 1
            // (scrollBar) is handled, and others throw FastAccessException.
            if (level != 0)
                base.SetFastValueAtLevel(token, level - 1, value);
            else
                switch (token)
                {
                    case 1:
                        scrollBar = (ScrollBar)value;
                        break;
                    default:
                        throw (new FastAccessException(token));
                }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
                return base.GetFastValueAtLevel(token, level - 1);
            else
                switch (token)
                {
                    case 1:
                        return scrollBar;
                    default:
                        throw (new FastAccessException(token));
                }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetExtendedScrollableListFastToken(FastTokenKey fastTokenKey, int level)
        {
            // Built once under the type lock. A hit returns token | (level << 24). A miss asks
            // ScrollableListView, with level + 1.
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(1)
                {
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ExtendedScrollableList", "scrollBar")] = 1
                };
            int value;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out value))
                return ScrollableListView.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                return value | (level << 24);
        }

        #endregion IFastAccess implementation
    }
}
