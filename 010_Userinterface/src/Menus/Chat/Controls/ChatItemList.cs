/*
 * A scrollable list of chat entries that, on each frame tick, passes the elapsed time on to every
 * chat item it currently displays. All construction and scrolling behaviour comes from
 * ScrollableListBase, and the constructors only forward their arguments to it. Advance runs the
 * base tick first and then hands the same time step to the items.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using System;
using System.Linq;
using Ixtarex.Util;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.Menus.Chat.Controls
{
    public class ChatItemList : ScrollableListBase
    {
        #region Properties
        /// <summary>
        /// Assigning a count stores it and then calls OnItemCountSet, so that hook runs on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public int ItemCount
        {
            get { return itemCount; }
            set { itemCount = value; OnItemCountSet(); }
        }
        #endregion

        #region Constructors
        public ChatItemList(ListStrategies strategy, Type itemType, Ixtarex.Engine.UI.Flash.Geom.Rectangle listBounds, Ixtarex.Engine.UI.Flash.Geom.Rectangle? viewBounds = null, float itemScale = 1, int indexIncrement = 1, float verticalSpacing = 0, float horizontalSpacing = 0, bool looped = false, float toNearestMultiplier = 0.1f, float valueToValueMultiplier = 0.1f, float throwMultiplier = 0.75f, float elasticBoundsDistance = 20) :
            base(strategy, itemType, listBounds, viewBounds, itemScale, indexIncrement, verticalSpacing, horizontalSpacing, looped, toNearestMultiplier, valueToValueMultiplier, throwMultiplier, elasticBoundsDistance)
        { } public ChatItemList(IListStrategy strategy, Type itemType, Ixtarex.Engine.UI.Flash.Geom.Rectangle listBounds, Ixtarex.Engine.UI.Flash.Geom.Rectangle? viewBounds = null, float itemScale = 1, int indexIncrement = 1, float verticalSpacing = 0, float horizontalSpacing = 0, bool looped = false, float toNearestMultiplier = 0.1f, float valueToValueMultiplier = 0.1f, float throwMultiplier = 0.75f, float elasticBoundsDistance = 20) :
            base(strategy, itemType, listBounds, viewBounds, itemScale, indexIncrement, verticalSpacing, horizontalSpacing, looped, toNearestMultiplier, valueToValueMultiplier, throwMultiplier, elasticBoundsDistance)
        { }
        public ChatItemList(ListSettings setting) : base(setting) { }
        #endregion

        /// <summary>
        /// Runs the base tick, flags the list as needing further ticks, then gives each displayed
        /// ChatItem the step in whole milliseconds.
        /// </summary>
        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);

            // Set after base.Advance so whatever the base did to the flag is overwritten, keeping
            // the list ticking every frame.
            NeedsAdvance = true;
            // Convert.ToInt32 rounds to the nearest integer, so a 16.6 ms step becomes 17; a span
            // outside int range throws OverflowException.
            var dts = Convert.ToInt32(dt.TotalMilliseconds);
            // The `as` cast turns display items that are not ChatItem into null, and those are
            // skipped below.
            GetAllDisplayItems().Select(item => item as ChatItem).ForEach(item =>
            {
                if (item != null)
                {
                    item.UpdateTime(dts);
                }
            });
        }
    }
}
