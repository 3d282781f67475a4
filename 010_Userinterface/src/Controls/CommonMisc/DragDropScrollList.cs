/*
 * Lets items of a scrollable list be dragged while the list itself still scrolls, deciding per
 * gesture which of the two a touch means. A touch on an item reserves its converted data index.
 * During scroll processing the first Tolerance counted moves are summed: if their dominant axis
 * differs from the strategy's scroll direction, an item drag starts and scrolling is turned off;
 * otherwise drag detection is blocked until StopDrag. With AllowHold set, a touch hold starts the
 * drag at once. The inherited StopDrag event ends any item drag, restores scrolling and clears the
 * detection state.
 */
using EngineOnline;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace UserInterface.Controls.CommonMisc
{
    /// <summary>
    /// Represent a List that allows dragging, list being able to scroll at the same time
    /// </summary>
    public class DragDropScrollList : ScrollableListBase
    {

        /// <summary>
        /// These use the same delegate as DragDropList; one args instance per gesture is shared by
        /// begin, move and end.
        /// </summary>
        public event DragDropList.ItemDragDelegate ItemDragBegin;
        public event DragDropList.ItemDragDelegate ItemDragMove;
        public event DragDropList.ItemDragDelegate ItemDragEnd;

        // Dragging behavior control
        private uint _tolerance = 8;
        public uint Tolerance
        {
            get { return _tolerance; }
            set { _tolerance = value; }
        }
        private uint _checkingCount = 0;
        private float _factorX;
        private float _factorY;
        private bool _isDraggingItem = false;
        /// <summary>
        /// Set once the early motion matched the scroll direction; it keeps ProcessScroll from
        /// starting an item drag until OnStopDrag clears it.
        /// </summary>
        private bool _isBlocked = false;
        /// <summary>
        /// When true, a touch hold on an item starts a drag without the direction test.
        /// </summary>
        public bool AllowHold = false;
        private DragDropListViewItemEventArgs _reservedEventArgs;

        public DragDropScrollList(ListStrategies strategy, Type itemType, Rectangle listBounds, Rectangle? viewBounds = null, float itemScale = 1f, int indexIncrement = 1, float verticalSpacing = 0, float horizontalSpacing = 0, bool looped = false, float toNearestMultiplier = 0.1f, float valueToValueMultiplier = 0.1f, float throwMultiplier = 0.75f, float elasticBoundsDistance = 20) : base(strategy, itemType, listBounds, viewBounds, itemScale, indexIncrement, verticalSpacing, horizontalSpacing, looped, toNearestMultiplier, valueToValueMultiplier, throwMultiplier, elasticBoundsDistance)
        {
        }

        public DragDropScrollList(IListStrategy strategy, Type itemType, Rectangle listBounds, Rectangle? viewBounds = null, float itemScale = 1f, int indexIncrement = 1, float verticalSpacing = 0, float horizontalSpacing = 0, bool looped = false, float toNearestMultiplier = 0.1f, float valueToValueMultiplier = 0.1f, float throwMultiplier = 0.75f, float elasticBoundsDistance = 20) : base(strategy, itemType, listBounds, viewBounds, itemScale, indexIncrement, verticalSpacing, horizontalSpacing, looped, toNearestMultiplier, valueToValueMultiplier, throwMultiplier, elasticBoundsDistance)
        {}

        public DragDropScrollList(ListSettings setting) : base(setting)
        {
        }

        #region Initialization

        protected override void Init()
        {
            base.Init();
            // StopDrag handling is attached only while the list is on stage, through these two
            // handlers.
            this.AddedToStage += AddedToStageHandler;
            this.RemovedFromStage += RemovedFromStageHandler;
        }

        private void AddedToStageHandler(object sender, EventArgs e)
        {
            this.StopDrag += OnStopDrag;
        }

        private void RemovedFromStageHandler(object sender, EventArgs e)
        {
            this.StopDrag -= OnStopDrag;
        }

        protected override DisplayObject AddDisplayItem(int index, bool addToEnd)
        {
            DisplayObject disObj = base.AddDisplayItem(index, addToEnd);
            // Listen to Item Touch Begin
            if (disObj is InteractiveObject)
            {
                InteractiveObject intObj = (InteractiveObject)disObj;
                intObj.TouchBegin += OnItemTouchBegin;
                intObj.TouchHold += OnItemTouchHold;
            }

            return disObj;
        }

        protected override void RemoveDisplayItem(int index)
        {
            // The handlers are detached before the base removal so the removed child no longer
            // reports touches to this list; index here is a child position in holder.
            DisplayObject disObj = ((DisplayObjectContainer)holder).Children[index];
            // Listen to Item Touch Begin
            if (disObj is InteractiveObject)
            {
                InteractiveObject intObj = (InteractiveObject)disObj;
                intObj.TouchBegin -= OnItemTouchBegin;
                intObj.TouchHold -= OnItemTouchHold;
            }
            base.RemoveDisplayItem(index);
        }
        #endregion

        #region Overriden

        private void ProcessDrag(Vector2 deltaPos)
        {
            // StagePos comes from the inherited lastPos, and deltaPos is not used.
            if (_reservedEventArgs != null)
            {
                _reservedEventArgs.StagePos = lastPos;
                ItemDragMove?.Invoke(this, _reservedEventArgs);
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Called when mouse hold and still keep holding when mouse move
        /// </summary>
        private void OnItemTouchHold(object sender, TouchEventArgs touchEvent)
        {
            if (!AllowHold)
            {
                return;
            }
            if (!_isDraggingItem)
            {
                // Requires a reserved item and enabled scrolling; starting the drag disables
                // scrolling so the list stays still under the dragged item.
                if (_reservedEventArgs != null && IsScrollable)
                {
                    _isDraggingItem = true;
                    IsScrollable = false;
                    ItemDragBegin?.Invoke(this, _reservedEventArgs);
                }
            }
        }

        /// <summary>
        /// Called when new item selected
        /// </summary>
        private void OnItemTouchBegin(object sender, TouchEventArgs touchEvent)
        {
            InteractiveObject currentTarget = (InteractiveObject)touchEvent.CurrentTarget;
            int dataIndex = GetItemIndex(currentTarget);
            if (dataIndex == INVALID_INDEX)
            {
                this._reservedEventArgs = null;
                return;
            }
            // The position from GetItemIndex is passed through ConvertToDataIndex, so handlers
            // receive the converted index, unlike DragDropList, which stores the index unchanged.
            this._reservedEventArgs = new DragDropListViewItemEventArgs(ConvertToDataIndex(dataIndex), touchEvent.StagePos);
            this._reservedEventArgs.DisplayItem = currentTarget;
        }

        private void OnStopDrag(object sender, EventArgs e)
        {
            // ItemDragEnd fires only for a drag that actually began; otherwise the reserved args
            // are left for the next TouchBegin to replace.
            if (_reservedEventArgs != null && _isDraggingItem)
            {
                _reservedEventArgs.StagePos = lastPos;
                ItemDragEnd?.Invoke(this, _reservedEventArgs);
                _isDraggingItem = false;
                _reservedEventArgs = null;
            }

            // Scrolling and detection state are restored on every stop, whether or not a drag
            // happened.
            if (!IsScrollable)
                IsScrollable = true;
            _isBlocked = false;
            _checkingCount = 0;
            _factorX = 0;
            _factorY = 0;
        }

        /// <summary>
        /// Called during every update, used to update local velocity and scrollDelta
        /// </summary>
        protected override void ProcessScroll(Vector2 deltaPos)
        {
            base.ProcessScroll(deltaPos);
            if (!isMoving)
                return;

            if (_isDraggingItem)
            {
                ProcessDrag(deltaPos);
            }
            else
            {
                // Moves with equal X and Y deltas are not counted, and once blocked or while
                // isThrowing is set, no new drag can begin.
                if (deltaPos.X == deltaPos.Y || _isBlocked || isThrowing)
                    return;
                _checkingCount++;
                // Example for a vertical strategy with Tolerance 8: if the seven summed moves give
                // X 30 and Y -5, then 30 > 5 picks Horizontal, which differs, so the item drag
                // begins. With X 2 and Y 40 the axis matches and the gesture stays a scroll. Equal
                // magnitudes count as Vertical.
                if (_checkingCount == Tolerance)
                {// Check drag type to fire dragbegin
                    ScrollDirections selfStrategy = this.Strategy.GetScrollDirections();
                    _factorX = Math.Abs(_factorX);
                    _factorY = Math.Abs(_factorY);
                    ScrollDirections ScrollDir = _factorX > _factorY ? ScrollDirections.Horizontal : ScrollDirections.Vertical;
                    if (ScrollDir != selfStrategy)
                    {// Apply Allow Dragging Behaviour check
                        if (!_isDraggingItem)
                        {
                            if (_reservedEventArgs != null && IsScrollable)
                            {
                                _isDraggingItem = true;
                                IsScrollable = false;
                                ItemDragBegin?.Invoke(this, _reservedEventArgs);
                            }
                        }
                    }
                    else
                    {
                        // The gesture is treated as a scroll, and no further checks run until
                        // OnStopDrag clears the flag.
                        _isBlocked = true;
                    }
                    this._factorX = 0;
                    this._factorY = 0;
                    _checkingCount = 0;
                }
                else
                {
                    this._factorX += deltaPos.X;
                    this._factorY += deltaPos.Y;
                }
            }
        }

        /// <summary>
        /// Clearing the args and the flag first means OnStopDrag fires no ItemDragEnd, yet it still
        /// re-enables scrolling and resets the counters.
        /// </summary>
        public void cancelDrag()
        {
            _reservedEventArgs = null;
            _isDraggingItem = false;
            this.OnStopDrag(Stage,new EventArgs());
        }
        #endregion

    }
}
