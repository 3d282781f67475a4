/*
 * Turns a list into a drag source for its items. Touching an item reserves its data index and
 * stage position, and stage moves are then counted until Tolerance is reached. At that point
 * ItemDragBegin fires, each later move fires ItemDragMove and the touch end fires ItemDragEnd. One
 * args instance per touch is reused for all three events, with its StagePos updated in place.
 * Stage handlers exist only during a touch and are removed when the touch ends or the list leaves
 * the stage.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Math = System.Math;
using System;
using System.Collections.Generic;

namespace UserInterface.Controls.CommonMisc
{
    /// <summary>
    /// Represent a List that allows dragging
    /// </summary>
    public class DragDropList : ListBase
    {
        public delegate void ItemDragDelegate(object sender, DragDropListViewItemEventArgs e);
        public event ItemDragDelegate ItemDragBegin;
        public event ItemDragDelegate ItemDragMove;
        public event ItemDragDelegate ItemDragEnd;

        // Dragging behavior control
        private uint _tolerance = 8;
        /// <summary>
        /// Number of counted moves, among those whose X and Y deltas differ, after which a touch
        /// becomes a drag.
        /// </summary>
        public uint Tolerance
        {
            get { return _tolerance; }
            set { _tolerance = value; }
        }
        private uint _checkingCount = 0;
        private float _factorX;
        private float _factorY;
        private bool _isDraggingItem = false;
        private Vector2 _lastPos;

        /// <summary>
        /// Null when no valid item is under the current touch; it is set in OnItemTouchBegin and
        /// cleared in OnTouchEnd.
        /// </summary>
        private DragDropListViewItemEventArgs _reservedEventArgs;

        public DragDropList() : this(typeof(Sprite)) {}
        /// <summary>
        /// Initializes a new instance of the <see cref="DragDropList" /> class.
        /// </summary>
        public DragDropList(Type itemType) : base(itemType)
        {
            this.RemovedFromStage += RemovedFromStageHandler;
        }

        protected override DisplayObject AddDisplayItem(int dataIndex)
        {
            DisplayObject disObj = base.AddDisplayItem(dataIndex);
            // Listen to Item Touch Begin
            if (disObj is InteractiveObject)
            {
                InteractiveObject intObj = (InteractiveObject)disObj;
                intObj.TouchBegin += OnItemTouchBegin;
            }

            return disObj;
        }

        #region Event Handlers

        /// <summary>
        /// Detaches every stage handler, so a touch still in progress when the list leaves the
        /// stage leaves nothing subscribed.
        /// </summary>
        private void RemovedFromStageHandler(object sender, EventArgs e)
        {
            Stage.TouchMove -= OnTouchMove;
            Stage.TouchMove -= OnDragging;
            Stage.TouchEnd -= OnTouchEnd;
        }

        /// <summary>
        /// Called when new item selected
        /// </summary>
        private void OnItemTouchBegin(object sender, TouchEventArgs touchEvent)
        {
            InteractiveObject currentTarget = (InteractiveObject)touchEvent.CurrentTarget;
            int dataIndex = GetItemIndex(currentTarget);
            // A touch on something GetItemIndex cannot map starts no tracking and subscribes
            // nothing.
            if (dataIndex == ListView.INVALID_INDEX)
            {
                this._reservedEventArgs = null;
                return;
            }
            this._reservedEventArgs = new DragDropListViewItemEventArgs(dataIndex, touchEvent.StagePos);
            this._reservedEventArgs.DisplayItem = currentTarget;
            _lastPos = touchEvent.StagePos;

            Stage.TouchMove += OnTouchMove;
            Stage.TouchEnd += OnTouchEnd;
        }

        private void OnTouchMove(object sender, TouchEventArgs touchEvent)
        {
            Vector2 deltaPos = touchEvent.StagePos - _lastPos;
            _lastPos = touchEvent.StagePos;
            // _lastPos is advanced before this test, so a skipped move still moves the reference
            // point; moves with equal X and Y deltas, including zero movement, are not counted.
            if (deltaPos.X == deltaPos.Y)
                return;
            _checkingCount++;
            // Example with Tolerance 8: counted moves 1 to 7 add their deltas to the factors, and
            // the 8th fires ItemDragBegin without adding its own delta.
            if (_checkingCount == _tolerance)
            {// Check drag type to fire dragbegin
                _factorX = Math.Abs(_factorX);
                _factorY = Math.Abs(_factorY);
                if (_factorX > SWFComponent.TouchManager.TAP_MAX_DISTANCE || _factorY > SWFComponent.TouchManager.TAP_MAX_DISTANCE)
                {// Apply Allow Dragging Behaviour check
                    Stage.TouchMove -= OnTouchMove;
                }
                _factorX = 0;
                _factorY = 0;
                _checkingCount = 0;

                // Swaps the counting handler for OnDragging, so every later move reports
                // ItemDragMove.
                Stage.TouchMove -= OnTouchMove;
                _isDraggingItem = true;
                ItemDragBegin?.Invoke(this, _reservedEventArgs);
                Stage.TouchMove += OnDragging;
            }
            else
            {
                this._factorX += deltaPos.X;
                this._factorY += deltaPos.Y;
            }
        }

        private void OnDragging(object sender, TouchEventArgs touchEvent)
        {
            _reservedEventArgs.StagePos = touchEvent.StagePos;
            ItemDragMove?.Invoke(this, _reservedEventArgs);
        }

        private void OnTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            Stage.TouchMove -= OnDragging;
            Stage.TouchMove -= OnTouchMove;
            Stage.TouchEnd -= OnTouchEnd;
            // ItemDragEnd fires only if ItemDragBegin did, so a touch released before the
            // tolerance count ends without any drag event.
            if (_isDraggingItem)
            {
                ItemDragEnd?.Invoke(this, _reservedEventArgs);
                _isDraggingItem = false;
            }
            this._reservedEventArgs = null;
            _factorX = 0;
            _factorY = 0;
            _checkingCount = 0;
        }
        #endregion

        #region Public Method

        /// <summary>
        /// Gets the item by data index
        /// </summary>
        public override DisplayObject GetItemByDataIndex(int index)
        {
            // Any exception thrown by the base lookup is swallowed and reported as null, so
            // callers must check for null.
            try
            {
                return base.GetItemByDataIndex(index);
            }
            catch
            {
                return null;
            }
        }
        #endregion
    }
}
