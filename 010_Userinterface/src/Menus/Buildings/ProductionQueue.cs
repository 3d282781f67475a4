using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.Gameplay.Utils;
using Game.Data;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Aspects;
using UserInterface.Bridges;
using UserInterface.Widgets;

namespace UserInterface.Menus.Buildings
{
    /// <summary>
    /// Main slot for the item being made, beside a grid of queued slots, lock slots and empty
    /// filler up to the maximum capacity.
    /// </summary>
    class ProductionQueue : Ixtarex.Engine.UI.Controls.Control
    {
        public ParallelSlot MainSlot;

        [FastAccessByName("This")]
        private ContainerControl _queue;
        [FastAccessByName("This")]
        public ContainerControl Queue { get => _queue; private set => _queue = value; }

        [FastAccessByName("This")]
        private int _columns = 8;

        private GridLayout _queueLayout;
        public float FullWidth;
        private const float _vMargin = 30; // vertical
        private const float _hMargins = 24; // hortizontal

        private Game.Components.Gameplay.Buildings.Productions.Generic.ProductionComponent _productionUnit;

        public ProductionQueue(float width, float height, Game.Components.Gameplay.Buildings.Productions.Generic.ProductionComponent productionUnit, MenuInteractions interactions)
        {
            _productionUnit = productionUnit;
            FullWidth       = width;

            this.HAnchor  = HorizontalAnchor.Center;
            this.VAnchor  = VerticalAnchor.Bottom;
            this.Padding  = new Borders(0.0F, 0.0F, 40.0F, 0.0F);

            // One column more than the maximum capacity so a full queue fits on one grid row.
            _columns = productionUnit.WorkQueueMaxCapacity + 1;

            MainSlot                = DisplayObject.Create<ParallelSlot>();

            _queue                  = new ContainerControl();
            _queue.AnchorBounds     = new Rectangle(0.0F, 0.0F, 2000, 180);
            _queue.Name             = "queue";
            // The queue sits to the right of the main slot, so MainSlot must be created first for
            // its width to be read.
            _queue.X                = MainSlot.AnchorBounds.Width + _hMargins;
            _queue.Y                = _vMargin;
            this.AddChild(_queue);

            this.AddChild(MainSlot);
            _queueLayout                   = new GridLayout();
            _queueLayout.CellWidth         = 172;
            _queueLayout.CellHeight        = 180;
            _queueLayout.HAnchor           = HorizontalAnchor.Left;
            _queueLayout.VAnchor           = VerticalAnchor.Top;
            _queueLayout.Container        = _queue;

            Refresh(productionUnit, interactions, true);
        }

        public void Clear()
        {
            this.RemoveChild(MainSlot);

            _queue.RemoveAllChildren();
        }

        /// <summary>
        /// Refresh the queue, including main slot and queued slots
        /// </summary>
        /// <param name="productionUnit">Production unit.</param>
        public void Refresh(Game.Components.Gameplay.Buildings.Productions.Generic.ProductionComponent productionUnit, MenuInteractions interactions, bool init = false)
        {
            //## Refresh Master Slot
            if (productionUnit.WorkToken != null)
            {
                var remainingTime = productionUnit.WorkTimeLeft;
                var totalTime     = productionUnit.WorkTotalTime;
                // Always passes true where the empty branch passes init.
                MainSlot.SetContent(productionUnit.WorkToken, remainingTime, totalTime, 0, productionUnit, true);
            }
            else
            {
                MainSlot.ResetContent(init);
            }

            //## Refresh Queued slots

            //filter only the queued tokens
            List <Token> data = productionUnit.WorkQueue.Where(o => o != null).ToList();
            List<QueuedSlot> activeSlots = new List<QueuedSlot>();

            //define how many slots we need to show
            bool isMaxCapacity = productionUnit.WorkQueueCapacity >= productionUnit.WorkQueueMaxCapacity;
            // Capacity minus one because the first capacity unit belongs to the main slot.
            ResizeQueue (productionUnit.WorkQueueCapacity - 1, isMaxCapacity, productionUnit.WorkQueueMaxCapacity);
            int i = 1;

            //reset existing slots with new token/queued position info (prepare slots for the menu)
            for (; i < data.Count; i++) {
                // Queue child i-1 shows token i, since data[0] is not placed in the queue.
                var slot = _queue.GetChildAt(i - 1) as QueuedSlot;
                slot.Index = i;
                slot.SetContent(data[i], init, OnUpgradeQueueClick);
                activeSlots.Add(slot);
            }

            //fill the missing slots up to WorkQueueCapacity
            for (; i < productionUnit.WorkQueueCapacity; i++) {
                var slot = _queue.GetChildAt(i - 1) as QueuedSlot;
                slot.Index = i;
                slot.ResetContent();
            }

            //resize the last queue slot as show the upgrade queue cost if it hasn't reached maximum capacity
            if (!isMaxCapacity)
            {
                var wq = productionUnit.WorkQueueUpgradeCost;
                // The child at capacity minus one is the slot just past the bought ones, shown
                // with the next upgrade cost.
                var lockFreeSlot = _queue.GetChildAt(productionUnit.WorkQueueCapacity - 1) as QueuedSlot;
                lockFreeSlot.SetContent(null, false, OnUpgradeQueueClick, true, wq.FirstOrDefault ());
            }

            //fill remaining slots (after asking for next section queue space purchase) with locks for buying slots
            for (; i < productionUnit.WorkQueueMaxCapacity - 1; i++) {
                // Reads child i, not i-1 as the loops above do.
                var slot = _queue.GetChildAt(i) as QueuedSlot;
                slot.SetContent(null, false, OnUpgradeQueueClick, true);
            }

            _queueLayout.UpdateLayout();

            //refresh the tutorial information for this particular Menu
            interactions?.RegisterControl(Game.Tutorial.MenusTypes.MENU_QUEUE_SLOT, activeSlots.ToArray(), productionUnit.GameObject);
        }

        private void OnUpgradeQueueClick()
        {
            _productionUnit.UpgradeWorkQueue();
        }

        private void ResizeQueue (int slots, bool isMaxCapacity, int maxCapacity)
        {
            if (slots < 0) // no upgrades purchased (one slot capacity)
            {
                slots = 0;
            }

            //a locked slot counts as an extra slot
            int maxSlot = isMaxCapacity ? slots : slots + 1;

            //the last queue slot was a locked slot
            QueuedSlot lockSlot = null; 

            //set/remove the "locked" area
            if (_queue.NumChildren > 0 && _queue.GetChildAt(_queue.NumChildren - 1) is LockedSlot)
            {
                if (isMaxCapacity)
                {
                    _queue.RemoveChildAt(_queue.NumChildren - 1);
                }
            }
            else if (!isMaxCapacity)
            {
                // A QueuedSlot is added here, so the LockedSlot check above does not match it on a
                // later refresh.
                lockSlot = DisplayObject.Create<QueuedSlot>();
                _queue.AddChild(lockSlot);
            }

            //resize childImages to show number of free slots
            while (_queue.NumChildren < maxSlot)
            {
                // New slots are put before the last child to keep the appended slot at the end.
                _queue.AddChildAt (DisplayObject.Create<QueuedSlot>(),
                    _queue.NumChildren == 0 ? _queue.NumChildren : _queue.NumChildren - 1);
            }

            while (_queue.NumChildren > maxSlot)
            {
                _queue.RemoveChildAt(0);
            }

            //resize queue to fit spaces bought
            //since the 'last slot' may be a container
            while(_queue.NumChildren < maxCapacity - 1)
            {
                _queue.AddChild(DisplayObject.Create<QueuedSlot>());
            }
        }
    }
}
