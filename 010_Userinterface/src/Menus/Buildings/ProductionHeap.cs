using System.Collections.Generic;
using System.Linq;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.Gameplay.Utils;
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
    /// Row of parallel production slots, one per queue capacity, followed by a locked slot while
    /// more capacity can be bought.
    /// </summary>
    class ProductionHeap : Ixtarex.Engine.UI.Controls.Control
    {
        private const float _hMargins = 25;

        private Game.Components.Gameplay.Buildings.Productions.Generic.ProductionComponent _productionUnit;
        [FastAccessByName("This")]
        public float slotWidth
        {
            get
            {
                return _cellWidth;
            }
        }

        [FastAccessByName("This")]
        private Ixtarex.Engine.UI.Controls.ContainerControl _heap;
        [FastAccessByName("This")]
        public Ixtarex.Engine.UI.Controls.ContainerControl Heap { get => _heap; private set => this._heap = value; }

        [FastAccessByName("This")]
        private HorizontalLayout _heapLayout;
        [FastAccessByName("This")]
        public HorizontalLayout HeapLayout { get => _heapLayout; private set => this._heapLayout = value; }

        private NineSliceSprite _bg;
        private Ixtarex.Engine.UI.Controls.ContainerControl _dividers;
        private HorizontalLayout _dividersLayout;

        private bool _isContainer;
        private float _cellWidth, _cellHeight;

        public ProductionHeap(float width, float height, Game.Components.Gameplay.Buildings.Productions.Generic.ProductionComponent productionUnit, MenuInteractions interactions, bool isContainer)
        {
            this.AnchorBounds = new Rectangle(0.0F, 0.0F, width, height);
            this.HAnchor      = HorizontalAnchor.Center;

            _isContainer = isContainer;

            _heap               = new Ixtarex.Engine.UI.Controls.ContainerControl();
            _heap.Name          = "heap";
            _heap.AnchorBounds  = new Rectangle(0.0F, 0.0F, this.AnchorBounds.Width, this.AnchorBounds.Height);
            _heap.HAnchor       = HorizontalAnchor.Center;
            _heap.AnchorReference = AnchorReference.Parent;
            this.AddChild(_heap);

            _heapLayout = new HorizontalLayout();
            _cellWidth  = 256; _cellHeight = 192;
            _heapLayout.HAnchor    = HorizontalAnchor.Center;
            _heapLayout.VAnchor    = VerticalAnchor.Top;
            _heapLayout.HSpacing   = 40;
            _heapLayout.Container = _heap;

            Refresh(productionUnit, interactions, true);
        }

        public void Clear()
        {
            _heap.RemoveAllChildren();
        }

        public void Refresh(Game.Components.Gameplay.Buildings.Productions.Generic.ProductionComponent productionUnit, MenuInteractions interactions, bool init = false)
        {
            //## Refresh parallel slots (unless it's max heaps)
            //fill up slots with tokens
            List<Game.Data.Token> data        = productionUnit.WorkQueue.ToList();
            List<ParallelSlot>    activeSlots = new List<ParallelSlot>();
            List<ParallelSlot>    inactiveSlots = new List<ParallelSlot>();
            _productionUnit = productionUnit;

            //define how many slots we need to show
            bool maxCapacity = productionUnit.WorkQueueCapacity >= productionUnit.WorkQueueMaxCapacity;
            // Must run before the loops below, which read children by index and assume they
            // already exist.
            ResizeHeap(productionUnit.WorkQueueCapacity, maxCapacity);

            //reset the active slots
            int i = 0;
            // Assumes WorkQueue has no more entries than WorkQueueCapacity; any index beyond the
            // children gives null and throws on the cast result.
            for (; i < data.Count; i++)
            {
                var activeSlot = _heap.GetChildAt(i) as ParallelSlot;
                // Null entries are free slots, so they are shown empty and registered as empty for
                // the tutorial.
                if (data[i] != null)
                {
                    //show time and slider if slot is active
                    var remainingTime = productionUnit.GetWorkTimeLeft(i);
                    var totalTime     = productionUnit.GetWorkTotalTime(i);
                    activeSlot.SetContent(data[i], remainingTime, totalTime, i, productionUnit, init);
                    activeSlots.Add(activeSlot);
                }
                else
                {
                    //don't show time or slider if slot is empty
                    inactiveSlots.Add(activeSlot);
                    activeSlot.ResetContent(init);
                }
            }

            //reset the remaining slots as empty
            for (; i < productionUnit.WorkQueueCapacity; i++)
            {
                var activeSlot = _heap.GetChildAt(i) as ParallelSlot;
                inactiveSlots.Add(activeSlot);
                activeSlot.ResetContent(init);
            }

            //in the case the maximum capacity hasn't been reached yet, we resize the last slot to an upgrade button
            float lockedSlotSize = 0;
            if (!maxCapacity)
            {
                var cost      = productionUnit.WorkQueueUpgradeCost;
                var buyCost   = cost?.FirstOrDefault();
                // ResizeHeap keeps the LockedSlot as the last child whenever capacity is not at
                // its maximum.
                var lockEntry = _heap.GetChildAt(_heap.NumChildren - 1) as LockedSlot;
                lockEntry.SetContent(buyCost, OnClickUpgradeQueue, interactions, productionUnit.GameObject);
                lockedSlotSize = lockEntry.Width;
            }

            // The outer bounds count only real slots plus the locked slot's own width, while the
            // inner heap uses full cells for every child.
            AnchorBounds = new Rectangle(0.0F, 0.0F, _cellWidth * productionUnit.WorkQueueCapacity + lockedSlotSize, _cellHeight);
            _heap.AnchorBounds = new Rectangle(0.0F, 0.0F, _cellWidth * _heap.NumChildren, _cellHeight);
            _heapLayout.UpdateLayout();

            //### Register tutorial slot and interactables
            //tutorial slot
            interactions?.RegisterControl(Game.Tutorial.MenusTypes.MENU_QUEUE_SLOT, activeSlots.ToArray(), productionUnit.GameObject);
            interactions?.RegisterControl(Game.Tutorial.MenusTypes.MENU_QUEUE_EMPTY_SLOT, inactiveSlots.ToArray(), productionUnit.GameObject);
            interactions?.RegisterControl(Game.Tutorial.MenusTypes.MENU_QUEUE_INTERACTABLE, activeSlots.Select(x => x).ToArray(), productionUnit.GameObject);
        }

        private void OnClickUpgradeQueue()
        {
            _productionUnit.UpgradeWorkQueue();
        }

        private void ResizeHeap(int slots, bool isMaxCapacity)
        {
            // Negative capacity is clamped so maxSlot stays at least zero.
            if (slots < 0) // no upgrades purchased (one slot capacity)
            {
                slots = 0;
            }

            // the lockedSlot is considered the last slot but 
            // when the wh is max capcity the lastslot is the last available spot
            int maxSlot = isMaxCapacity ? slots : slots + 1;

            // Max capacity has a slot remaining for the lock, resize it back to the maxSlot cap
            if (_heap.NumChildren > 0 && _heap.GetChildAt(_heap.NumChildren - 1) is LockedSlot)
            {
                if (isMaxCapacity)
                {
                    _heap.RemoveChildAt(_heap.NumChildren - 1);
                }
            }
            // if the WH is not max capacity, add the locked slot as a remaining final slot
            else if (!isMaxCapacity)
            {
                _heap.AddChild(new LockedSlot(_cellWidth, _cellHeight + 10.0F, 40.0F, 0.0F));
            }

            // resize childImages to show number of free slots
            while (_heap.NumChildren < maxSlot)
            {
                if (!isMaxCapacity) // add space for the locked slot sign
                {
                    // New slots go before the lock so it stays last; with no children the index is
                    // 0.
                    _heap.AddChildAt(DisplayObject.Create<ParallelSlot>(),
                        _heap.NumChildren == 0 ? _heap.NumChildren : _heap.NumChildren - 1);
                }
                else
                {
                    _heap.AddChild(DisplayObject.Create<ParallelSlot>());
                }
            }
            // Surplus is removed from the front, which keeps a trailing lock in place.
            while (_heap.NumChildren > maxSlot)
            {
                _heap.RemoveChildAt(0);
            }
        }
    }
}
