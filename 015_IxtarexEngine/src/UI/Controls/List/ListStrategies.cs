using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Controls.List
{
    /// <summary>
    /// Places list items in lines along one scroll axis, each line holding IndexIncrements items
    /// across. Items are placed next to their neighbours in the holder, whose children are the
    /// displayed items in index order, so items of different lengths follow each other. The main
    /// position is where the current item of the list sits: the start of the list bounds, or the
    /// centre of the view for centred lists.
    /// </summary>
    public abstract class ListStrategy : IListStrategy
    {
        private readonly bool vertical;
        private readonly bool centered;

        protected DisplayObjectContainer holder;
        protected ListSettings setting;
        protected int itemCount;
        /// <summary>
        /// Index of the holder's first child, as last told by the list.
        /// </summary>
        protected int firstVisibleIndex;

        protected ListStrategy(bool vertical, bool centered)
        {
            this.vertical = vertical;
            this.centered = centered;
        }

        public void SetItemsHolder(DisplayObjectContainer list)
        {
            holder = list;
        }

        public void SetListSetting(ListSettings setting)
        {
            this.setting = setting;
        }

        public void SetItemCount(int count)
        {
            itemCount = count;
        }

        #region Axis helpers

        private int Increments => Math.Max(1, setting.IndexIncrements);
        private float Spacing => vertical ? setting.RowSpacing : setting.ColumnSpacing;
        private float CrossSpacing => vertical ? setting.ColumnSpacing : setting.RowSpacing;

        private static float Start(Rectangle r, bool alongY) => alongY ? r.Y : r.X;
        private static float Size(Rectangle r, bool alongY) => alongY ? r.Height : r.Width;

        private float AxisStart(DisplayObject item) => Start(item.WorldBounds, vertical);
        private float AxisSize(DisplayObject item) => Size(item.WorldBounds, vertical);
        private float AxisEnd(DisplayObject item) => AxisStart(item) + AxisSize(item);

        private float ViewCenter => Start(setting.ViewBounds, vertical) + Size(setting.ViewBounds, vertical) * 0.5f;

        private Vector2 AlongAxis(float d) => vertical ? new Vector2(0, d) : new Vector2(d, 0);

        /// <summary>
        /// Moves the item so that its bounds start at the given place on each axis.
        /// </summary>
        private void SetStart(DisplayObject item, float axisStart, float crossStart)
        {
            Rectangle b = item.WorldBounds;
            float dAxis = axisStart - Start(b, vertical);
            float dCross = crossStart - Start(b, !vertical);
            if (vertical)
            {
                item.Y += dAxis;
                item.X += dCross;
            }
            else
            {
                item.X += dAxis;
                item.Y += dCross;
            }
        }

        /// <summary>
        /// Where an item's bounds start when it is the list's current item.
        /// </summary>
        private float MainStart(DisplayObject item)
        {
            return centered ? ViewCenter - AxisSize(item) * 0.5f : Start(setting.ListBounds, vertical);
        }

        /// <summary>
        /// The farthest place the last item's end may reach when the list is scrolled to its end.
        /// </summary>
        private float EndLimit(DisplayObject last)
        {
            return centered ? ViewCenter + AxisSize(last) * 0.5f : Start(setting.ListBounds, vertical) + Size(setting.ListBounds, vertical);
        }

        private float CrossStartOf(DisplayObject item, int index)
        {
            float crossSize = Size(item.WorldBounds, !vertical);
            return Start(setting.ListBounds, !vertical) + Mod(index, Increments) * (crossSize + CrossSpacing);
        }

        private static int Mod(int a, int b) => ((a % b) + b) % b;

        private bool FirstDisplayed => !setting.Looped && firstVisibleIndex == 0;
        private bool LastDisplayed => !setting.Looped && firstVisibleIndex + holder.NumChildren >= itemCount;

        private DisplayObject First => holder.NumChildren > 0 ? holder.GetChildAt(0) : null;
        private DisplayObject Last => holder.NumChildren > 0 ? holder.GetChildAt(holder.NumChildren - 1) : null;

        #endregion

        #region Placement

        /// <summary>
        /// The item is already the holder's last child; it follows the child before it, or takes
        /// the main position when it is alone.
        /// </summary>
        public void PlaceItemBack(DisplayObject item, int index)
        {
            item.ScaleX = item.ScaleY = setting.ItemScale;
            int position = holder.GetChildIndex(item);
            if (position <= 0)
            {
                firstVisibleIndex = index;
                SetStart(item, MainStart(item), CrossStartOf(item, index));
                return;
            }
            DisplayObject previous = holder.GetChildAt(position - 1);
            float axisStart = Mod(index, Increments) != 0 ? AxisStart(previous) : AxisEnd(previous) + Spacing;
            SetStart(item, axisStart, CrossStartOf(item, index));
        }

        /// <summary>
        /// The item is already the holder's first child; it goes before the child after it.
        /// </summary>
        public void PlaceItemFront(DisplayObject item, int index)
        {
            item.ScaleX = item.ScaleY = setting.ItemScale;
            firstVisibleIndex = index;
            if (holder.NumChildren < 2)
            {
                SetStart(item, MainStart(item), CrossStartOf(item, index));
                return;
            }
            DisplayObject next = holder.GetChildAt(1);
            float axisStart = Mod(index + 1, Increments) != 0 ? AxisStart(next) : AxisStart(next) - Spacing - AxisSize(item);
            SetStart(item, axisStart, CrossStartOf(item, index));
        }

        #endregion

        #region Moving

        /// <summary>
        /// Moves every item by the delta along the scroll axis. At the ends of a list that does not
        /// loop the move stops where the first item sits at its main position, or the last one at
        /// the end; elastic moves may go ElasticBoundsDistance further.
        /// </summary>
        public void Move(Vector2 deltaPos, int firstVisibleItemIndex, int firstMainItemIndex, bool applyElasticDistance, out int newFirstMainItemIndex)
        {
            firstVisibleIndex = firstVisibleItemIndex;
            newFirstMainItemIndex = firstMainItemIndex;
            if (holder.NumChildren == 0)
            {
                return;
            }

            float d = vertical ? deltaPos.Y : deltaPos.X;
            float elastic = applyElasticDistance ? setting.ElasticBoundsDistance : 0f;
            if (LastDisplayed)
            {
                float minDelta = EndLimit(Last) - elastic - AxisEnd(Last);
                if (d < minDelta)
                {
                    d = Math.Min(minDelta, Math.Max(d, 0f));
                }
            }
            if (FirstDisplayed)
            {
                // The start wins over the end, so a list shorter than its view stays at its start.
                float maxDelta = MainStart(First) + elastic - AxisStart(First);
                if (d > maxDelta)
                {
                    d = Math.Max(maxDelta, Math.Min(d, 0f));
                }
            }

            foreach (DisplayObject item in holder.Children)
            {
                if (vertical)
                {
                    item.Y += d;
                }
                else
                {
                    item.X += d;
                }
            }

            newFirstMainItemIndex = firstVisibleIndex + MainChildPosition();
        }

        /// <summary>
        /// Position in the holder of the item nearest to the main position.
        /// </summary>
        private int MainChildPosition()
        {
            int best = 0;
            float bestDistance = float.MaxValue;
            for (int i = 0; i < holder.NumChildren; i++)
            {
                float distance = Math.Abs(GetItemDistance(holder.GetChildAt(i)));
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                }
            }
            return best;
        }

        public bool AtBeginning(int firstVisibleItemIndex)
        {
            firstVisibleIndex = firstVisibleItemIndex;
            return FirstDisplayed && AxisStart(First) >= MainStart(First) - 0.5f;
        }

        public bool AtEnd(int firstVisibleItemIndex, out float offsetX, out float offsetY)
        {
            firstVisibleIndex = firstVisibleItemIndex;
            offsetX = offsetY = 0f;
            if (!LastDisplayed || holder.NumChildren == 0)
            {
                return false;
            }
            float overshoot = EndLimit(Last) - AxisEnd(Last);
            if (overshoot < -0.5f)
            {
                return false;
            }
            if (vertical)
            {
                offsetY = overshoot;
            }
            else
            {
                offsetX = overshoot;
            }
            return true;
        }

        public bool CanAddItemsToFront()
        {
            return First != null && AxisStart(First) > Start(setting.ViewBounds, vertical);
        }

        public bool CanAddItemsToBack()
        {
            return Last == null || AxisEnd(Last) < Start(setting.ViewBounds, vertical) + Size(setting.ViewBounds, vertical);
        }

        public bool CanRemoveItemsFromFront()
        {
            return First != null && AxisEnd(First) < Start(setting.ViewBounds, vertical);
        }

        public bool CanRemoveItemsFromBack()
        {
            return Last != null && AxisStart(Last) > Start(setting.ViewBounds, vertical) + Size(setting.ViewBounds, vertical);
        }

        public bool OutOfBoundsAtFront()
        {
            return FirstDisplayed && First != null && AxisStart(First) > MainStart(First) + 0.5f;
        }

        /// <summary>
        /// A list shorter than its view rests at its start, which is not out of bounds.
        /// </summary>
        public bool OutOfBoundsAtBack()
        {
            bool restsAtStart = FirstDisplayed && AxisStart(First) >= MainStart(First) - 0.5f;
            return LastDisplayed && Last != null && AxisEnd(Last) < EndLimit(Last) - 0.5f && !restsAtStart;
        }

        /// <summary>
        /// Signed distance along the scroll axis from the item to the main position.
        /// </summary>
        public float GetItemDistance(DisplayObject item)
        {
            return AxisStart(item) - MainStart(item);
        }

        #endregion

        #region Targets

        /// <summary>
        /// An item that is not displayed is reached by counting lines of the first item's length.
        /// </summary>
        public Vector2 GetValueToValuePos(int endIndex)
        {
            if (holder.NumChildren == 0)
            {
                return Vector2.Zero;
            }
            int position = endIndex - firstVisibleIndex;
            if (position >= 0 && position < holder.NumChildren)
            {
                return AlongAxis(-GetItemDistance(holder.GetChildAt(position)));
            }
            int lines = endIndex / Increments - firstVisibleIndex / Increments;
            return AlongAxis(-(GetItemDistance(First) + lines * (AxisSize(First) + Spacing)));
        }

        /// <summary>
        /// Back inside the ends when the list went past one, otherwise the item nearest to the
        /// main position is brought onto it.
        /// </summary>
        public Vector2 GetNearestPos()
        {
            if (holder.NumChildren == 0)
            {
                return Vector2.Zero;
            }
            if (OutOfBoundsAtFront())
            {
                return AlongAxis(MainStart(First) - AxisStart(First));
            }
            if (OutOfBoundsAtBack())
            {
                float back = EndLimit(Last) - AxisEnd(Last);
                float front = MainStart(First) - AxisStart(First);
                return AlongAxis(FirstDisplayed ? Math.Min(back, front) : back);
            }
            return AlongAxis(-GetItemDistance(holder.GetChildAt(MainChildPosition())));
        }

        /// <summary>
        /// The throw goes on from the last drag step and slows by ThrowMultiplier each update: its
        /// length is delta * m / (1 - m), and it lasts until a step is under half a pixel.
        /// </summary>
        public Vector2 GetThrowPos(Vector2 delta, out int updates)
        {
            float m = setting.ThrowMultiplier;
            float d = vertical ? delta.Y : delta.X;
            updates = 0;
            if (m <= 0f || m >= 1f || Math.Abs(d) < 0.5f)
            {
                return Vector2.Zero;
            }
            updates = (int)Math.Ceiling(Math.Log(0.5 / Math.Abs(d)) / Math.Log(m));
            return AlongAxis(d * m / (1f - m));
        }

        public ScrollDirections GetScrollDirections()
        {
            return vertical ? ScrollDirections.Vertical : ScrollDirections.Horizontal;
        }

        #endregion
    }

    /// <summary>
    /// Scrolls vertically; the current item is the top one.
    /// </summary>
    public class TopAlignedList : ListStrategy
    {
        public TopAlignedList() : base(true, false) { }
    }

    /// <summary>
    /// Scrolls horizontally; the current item is the leftmost one.
    /// </summary>
    public class LeftAlignedList : ListStrategy
    {
        public LeftAlignedList() : base(false, false) { }
    }

    /// <summary>
    /// Scrolls horizontally; the current item is the one in the centre of the view.
    /// </summary>
    public class HorizontalCenteredList : ListStrategy
    {
        public HorizontalCenteredList() : base(false, true) { }
    }
}
