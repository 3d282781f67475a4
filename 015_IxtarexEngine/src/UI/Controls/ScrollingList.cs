/*
 * Keeps a list of display items scrolling along one axis and creates only the items whose bounds
 * lie inside the outer bounds. As the holder moves, items are added at the edge coming into view
 * and removed at the edge leaving it. The assigned layout sets the axis, the spacing and the block
 * size (indexIncrement); a grid layout lays several items out together as one block. A
 * BoundsTracker stores each data index's bounds and translation, so an item that is created again
 * gets the same position, and itemsMatrices keeps each live item's laid-out matrix alongside
 * items. Drags and throws from the GestureDetector go through MoveBy, programmatic scrolls tween
 * Position, and SnapBackToEdges ends a movement by bouncing back into range or snapping to an
 * index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Color32 = Ixtarex.Engine.Color32;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;
using Matrix = Ixtarex.Engine.UI.Flash.Geom.Matrix;
using Borders = Ixtarex.Engine.UI.Flash.Geom.Borders;

using DisplayObject = Ixtarex.Engine.UI.Flash.Display.DisplayObject;
using Sprite = Ixtarex.Engine.UI.Flash.Display.Sprite;
using MouseEventHandler = Ixtarex.Engine.UI.Flash.Display.MouseEventHandler;
using MouseEventArguments = Ixtarex.Engine.UI.Flash.Display.MouseEventArguments;

using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Templates;

namespace Ixtarex.Engine.UI.Controls
{
    /// <summary>
    /// Exposes the current data index through IValueProvider&lt;int&gt;. Reading Value gives the
    /// block-aligned index whose item edge is nearest the inner leading edge, and writing Value
    /// scrolls to that index.
    /// </summary>
    [FastToken]
    public class ScrollingList : ListView, IValueProvider<int>
    {
        #region Variables

        /// <summary>
        /// Gesture detector wired up in SetInput. Its End event is attached only while a throw is
        /// in progress (OnStartThrow) and is detached again in several places.
        /// </summary>
        [FastAccess] private GestureDetector input;
        /// <summary>
        /// Data index of items[0], so items[k] shows data index firstItemIndex + k. Adding at the
        /// beginning decrements it and trimming at the beginning increments it.
        /// </summary>
        [FastAccess] private int firstItemIndex;
        /// <summary>
        /// Last data index reported through TriggerChange. MoveBy uses it as the "before" value. It
        /// starts at -1, before any index has been computed.
        /// </summary>
        [FastAccess] private int dataIndex = -1;
        [FastAccess] private UILayout layout;
        /// <summary>
        /// Main scroll axis, set from the layout type in SetLayoutProperties. HolderPosition,
        /// Position, the content edges and the overshoot values are all measured along this axis
        /// only.
        /// </summary>
        [FastAccess] private Orientation orientation;
        /// <summary>
        /// Tween that animates Position for programmatic scrolls and snap-backs. Any running tween
        /// is killed before a new one starts.
        /// </summary>
        [FastAccess] private Tween scrollTween;
        /// <summary>
        /// Number of items per block, that is one row or column of a grid across the main axis; it
        /// is 1 for plain horizontal and vertical layouts. Block start indices are multiples of it,
        /// and stepping, trimming and index rounding all work in whole blocks.
        /// </summary>
        [FastAccess] private int indexIncrement = 1;
        /// <summary>
        /// Gap between consecutive blocks along the main axis, taken from the layout's spacing on
        /// that axis. LayThisOut uses it to correct gaps between blocks that are positioned for the
        /// first time.
        /// </summary>
        [FastAccess] private float blocksSpacing;

        /// <summary>
        /// Holds bounds (in holder coordinates) and translations for each data index, together with
        /// the view bounds, the content offset and the content size. Position, PositionRatio,
        /// ViewRatio and the PositionAtBeginning/PositionAtEnd limits are all derived from it.
        /// </summary>
        private BoundsTracker boundsTracker = new BoundsTracker();

        // bounds
        [FastAccess] private Rectangle innerBounds = Rectangle.Invalid;
        /// <summary>
        /// Items outside the outer bounds are trimmed and gaps inside them are filled. The inner
        /// bounds act as the view for distances, the current index and position limits. Both bounds
        /// start Invalid; GetInnerBounds and GetOuterBounds fill them in on first use.
        /// </summary>
        [FastAccess] private Rectangle outerBounds = Rectangle.Invalid;

        /// <summary>
        /// How far content may be pulled past its edges while being dragged; it is passed to
        /// KeepInScrollingArea. BoundsStretch sets all four sides to the same value.
        /// </summary>
        [FastAccess] private Borders stretchBorders;

        /// <summary>
        /// Kept parallel to items: entry k is the matrix items[k] had after layout. An ItemDistance
        /// handler may change an item's matrix freely, and ResetMatrices or DistanceCallback
        /// restore it from here before any measuring or layout.
        /// </summary>
        [FastAccess] private List<Matrix> itemsMatrices = new List<Matrix>();
        /// <summary>
        /// Guard against re-entry. While it is set, Add returns firstItemIndex at once and the two
        /// Trim methods return, so SetItem or layout work done inside them cannot restructure
        /// items.
        /// </summary>
        [FastAccess] private bool isAlteringList;
        /// <summary>
        /// Item being filled by SetItem inside Add. UpdateItemSize calls for this item only set
        /// updateItemBeingSetSize, and Add then lays the block out again with updateStoredBounds
        /// instead of shifting items while the item is still being set up.
        /// </summary>
        [FastAccess] private DisplayObject itemBeingSet;
        [FastAccess] private bool updateItemBeingSetSize = false;
        /// <summary>
        /// True while a throw is left to the detector's own inertia (no Snap and no ThrowEase). It
        /// counts as scrolling for IsScrolling.
        /// </summary>
        [FastAccess] private bool isFollowingThrownTouch = false;
        [FastAccess] private bool allowDrag = true;

        /// <summary>
        /// distanceRatio is 0 inside the inner bounds. Past the far inner edge it rises to 1 at the
        /// outer edge; before the near inner edge it falls to -1 at the outer edge. distancePixels
        /// is the gap to the inner edge. moveOffset is the move that caused the call, or 0.
        /// </summary>
        public delegate void ItemDistanceDelegate(
                DisplayObject displayItem,
                float distanceRatio,
                float distancePixels,
                float moveOffset);

        /// <summary>
        /// When this is set, OffsetItems only updates itemsMatrices, and DistanceCallback restores
        /// each live item's matrix and then calls this handler for it.
        /// </summary>
        [FastAccess] public ItemDistanceDelegate ItemDistance;

        /// <summary>
        /// offset is the main-axis component of GoingOutOfBounds for the move that was requested.
        /// </summary>
        public delegate void OutOfBoundsDelegate(
                object sender,
                float offset);
        /// <summary>
        /// Called from MoveBy when a drag pushes content out of bounds while no scroll is running.
        /// </summary>
        [FastAccess] public OutOfBoundsDelegate OutOfBounds;

        #endregion

        #region Events

        /// <summary>
        /// Raised in pairs around a touch drag. DragEnd is raised when a throw starts or when
        /// StopMoving finds a drag in progress.
        /// </summary>
        [FastAccess] public event MoveDelegate DragBegin;
        [FastAccess] public event MoveDelegate DragEnd;

        /// <summary>
        /// Raised in pairs around animated scrolls and inertia-followed throws. A drag that starts
        /// during a scroll raises ScrollEnd first.
        /// </summary>
        [FastAccess] public event MoveDelegate ScrollBegin;
        [FastAccess] public event MoveDelegate ScrollEnd;

        /// <summary>
        /// MoveBegin is raised when a drag starts. Move and MoveOffset are raised on each MoveBy
        /// that really changes the holder position. MoveEnd is raised when a drag or scroll
        /// finishes.
        /// </summary>
        [FastAccess] public event MoveDelegate MoveBegin;
        [FastAccess] public event MoveDelegate Move;
        [FastAccess] public event MoveCoordsDelegate MoveOffset;
        [FastAccess] public event MoveDelegate MoveEnd;

        #endregion

        #region Constructors

        /// <summary>
        /// Forwards a null item type to the main constructor.
        /// </summary>
        public ScrollingList()
            : this(null)
        {
        }

        /// <summary>
        /// Creates the gesture detector, keeps boundsTracker.Count in step with ItemCount, and
        /// makes the tracker measure in this list's own coordinate space.
        /// </summary>
        public ScrollingList(Type itemType)
            : base(itemType)
        {
            // Friction and smoothing shape throw inertia. Propagation starts off and is switched
            // on by OnMove only after a drag moves past the tap threshold.
            Input = new GestureDetector(this)
                    {
                        Friction = 0.95f,
                        Smoothing = 0.85f,
                        StopTouchEventsPropagation = false
                    };
            // Keeps the tracker's item count in step whenever ItemCount is assigned.
            ItemCountSet += OnCountSet;
            // Tracker bounds are converted into this object's space, the same space as InnerBounds
            // and OuterBounds.
            boundsTracker.CoordinateSpace = this;

            // The wheel handler is removed on removal from the stage and attached again on adding,
            // so a list that is not on the stage ignores the wheel.
            CaptureMouseWheel += OnMouseWheelScrolled;
            RemovedFromStage += OnRemovedFromStage;
            AddedToStage += OnAddedToStage;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reading gives the block-aligned index nearest the inner leading edge; writing starts an
        /// animated ScrollTo rather than jumping.
        /// </summary>
        [TemplateIgnore]
        [FastAccess]
        public int Value
        {
            get { return GetDataIndex(); }
            set { ScrollTo(value); }
        }
        
        /// <summary>
        /// Offset of the content along the main axis, in the tracker's relative units. The setter
        /// moves by the difference through MoveBy, so items are added and trimmed and events fire,
        /// which is what lets a tween animate this property.
        /// </summary>
        [TemplateIgnore]
        [FastAccess]
        public float Position
        {
            get { return boundsTracker.ToRelativePosition(boundsTracker.ContentMainAxisOffset); }
            set { MoveBy(value - Position); }
        }

        /// <summary>
        /// The setter turns a ratio into a position with TravelRange × value; for example
        /// TravelRange 400 and value 0.5 give Position 200. Empty content always gives 0.
        /// </summary>
        [TemplateIgnore]
        [FastAccess]
        public float PositionRatio
        {
            get { return boundsTracker.PositionRatio; }
            set
            {
                Position = boundsTracker.ContentSize == 0 ? 0f : boundsTracker.TravelRange * value;
            }
        }

        /// <summary>
        /// Share of the content that fits in the view. DrawBounds uses it as the height of the
        /// debug scrollbar.
        /// </summary>
        [System.ComponentModel.Browsable(false), TemplateIgnore, FastAccess]
        public float ViewRatio
        {
            get { return boundsTracker.ViewRatio; }
        }

        /// <summary>
        /// True while at least one touch is held by the detector.
        /// </summary>
        [TemplateIgnore]
        [System.ComponentModel.Browsable(false)]
        [FastAccess]
        public bool IsDragging { get { return input.UsedTouchsCount>0; } }

        /// <summary>
        /// True while a scroll tween runs or a throw is being followed by inertia.
        /// </summary>
        [TemplateIgnore]
        [System.ComponentModel.Browsable(false)]
        [FastAccess]
        public bool IsScrolling { get { return (scrollTween?.IsRunning() ?? false) || isFollowingThrownTouch; } }

        /// <summary>
        /// Used throughout to decide whether end events still need to be raised.
        /// </summary>
        [System.ComponentModel.Browsable(false), TemplateIgnore]
        [FastAccess]
        public bool IsMoving { get { return IsDragging || IsScrolling; } }

        /// <summary>
        /// Assigning a detector moves all the handlers over to it.
        /// </summary>
        [System.ComponentModel.Category("Configuration - Input"), FastProperty]
        public GestureDetector Input
        {
            get { return input; }
            set { SetInput(value); }
        }
        /// <summary>
        /// Detaches every handler, End included, from the old detector before attaching the new
        /// one, so a single gesture cannot reach the list twice. End is deliberately not attached
        /// here; OnStartThrow attaches it for each throw.
        /// </summary>
        private void SetInput(GestureDetector value)
        {
            if (input == value) return;
            if (input != null)
            {
                input.Target = null;
                input.Begin -= OnStartDrag;
                input.Update -= OnMove;
                input.Throw -= OnStartThrow;
                input.End -= OnInputEnd;
                input.Swipe -= OnSwipe;
            }
            input = value;
            if (input != null)
            {
                input.Target = this;
                input.Begin += OnStartDrag;
                input.Update += OnMove;
                input.Throw += OnStartThrow;
                input.Swipe += OnSwipe;
            }
        }

        /// <summary>
        /// View region used for position limits, current-index detection and item distances.
        /// </summary>
        [System.ComponentModel.Category("Configuration - Bounds"), FastProperty]
        public Rectangle InnerBounds
        {
            get { return innerBounds; }
            set { SetInnerBounds(value); }
        }
        /// <summary>
        /// Also updates the tracker's ViewBounds. The first valid assignment only stores the value.
        /// Later assignments that move the leading edge shift the holder by -patch and every item
        /// by +patch, so items stay where they are on screen. For example, a top edge moving from 0
        /// to 20 moves the holder by -20 and the items by +20 inside it.
        /// </summary>
        private void SetInnerBounds(Rectangle value)
        {
            if (innerBounds == value) return;
            Rectangle oldBounds = innerBounds;
            innerBounds = this.boundsTracker.ViewBounds = value;
            if (oldBounds != Rectangle.Invalid)
            {
                float patch = orientation == Orientation.Vertical ? value.Top - oldBounds.Top : value.Left - oldBounds.Left;
                if (patch != 0)
                {
                    HolderPosition -= patch;
                    OffsetItems(0, patch, false);
                }
                UpdateListLayout();
                DistanceCallback();
            }
        }

        /// <summary>
        /// Region that decides which items stay alive.
        /// </summary>
        [System.ComponentModel.Category("Configuration - Bounds"), FastProperty]
        public Rectangle OuterBounds
        {
            get { return outerBounds; }
            set { SetOuterBounds(value); }
        }
        /// <summary>
        /// The first valid assignment runs a full trim and fill. After that, only the edges that
        /// changed are handled: a leading edge moving outward adds items at the beginning and one
        /// moving inward trims them, and the trailing edge works the same way at the end.
        /// </summary>
        private void SetOuterBounds(Rectangle value)
        {
            if (value == outerBounds) return;
            Rectangle oldBounds = OuterBounds;
            this.boundsTracker.OutBounds = outerBounds = value;

            if (oldBounds == Rectangle.Invalid)
            {
                TrimFromBeginning();
                TrimFromEnd();
                AddToBeginning();
                AddToEnd();
                return;
            }
            if (value.GetMinEdge(orientation) < oldBounds.GetMinEdge(orientation)) AddToBeginning();
			else if (value.GetMinEdge(orientation) > oldBounds.GetMinEdge(orientation)) TrimFromBeginning();

			if (value.GetMaxEdge(orientation) > oldBounds.GetMaxEdge(orientation)) AddToEnd();
			else if (value.GetMaxEdge(orientation) < oldBounds.GetMaxEdge(orientation)) TrimFromEnd();
        }

        /// <summary>
        /// Ease used by ScrollTo and by the snap-back tween. ThrowEase, when set, replaces it for
        /// throws.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [FastAccess]
        public Tween.EaseDelegate ScrollEase { get; set; } = Animation.Easing.Quintic.EaseOut;

        /// <summary>
        /// Milliseconds. Used when ScrollTo gets no duration and for snap-backs; wheel scrolls use
        /// 20% of it.
        /// </summary>
        [System.ComponentModel.Category("Configuration - Scroll"), FastAccess]
        public float AutoScrollDuration { get; set; } = 1000;

        /// <summary>
        /// Multiplier on the wheel step computed in OnMouseWheelScrolled.
        /// </summary>
        [System.ComponentModel.Category("Configuration - Scroll"), FastAccess]
        public float MouseWheelSensitivity { get; set; } = 1;

        /// <summary>
        /// When set, a throw becomes a tween with this ease over the detector's predicted duration.
        /// When it is null and Snap is off, the detector's own inertia keeps driving OnMove.
        /// </summary>
        [FastAccess]
        public Tween.EaseDelegate ThrowEase { get; set; }

        /// <summary>
        /// The getter reads the leading side on the main axis; the setter writes the same value to
        /// all four sides.
        /// </summary>
        [System.ComponentModel.Category("Configuration - Bounds"), FastAccess]
        public float BoundsStretch
        {
            get { return orientation == Orientation.Vertical ? stretchBorders.Top : stretchBorders.Left; }
            set { stretchBorders.Left = stretchBorders.Top = stretchBorders.Right = stretchBorders.Bottom = value; }
        }

        /// <summary>
        /// When true, a throw aims at the block nearest its predicted landing point, and coming to
        /// rest inside the bounds scrolls to the current block.
        /// </summary>
        [System.ComponentModel.Category("Configuration - Input"), FastAccess]
        public bool Snap { get; set; }

        /// <summary>
        /// When true, a swipe along the main axis calls Next or Previous.
        /// </summary>
        [System.ComponentModel.Category("Configuration - Input"), FastAccess]
        public bool AllowSwipe { get; set; }

        /// <summary>
        /// Turning dragging off stops the detector at once, ending any touch in progress.
        /// </summary>
        [System.ComponentModel.Category("Configuration - Input"), FastProperty]
        public bool AllowDrag
        {
            get { return allowDrag; }
            set
            {
                allowDrag = value;
                if (!allowDrag) input.Stop();
            }
        }

        /// <summary>
        /// Values that are not UILayout are stored as null. SetLayoutProperties then works out
        /// orientation and block size, and the visible items are laid out again and passed to
        /// ItemDistance.
        /// </summary>
        [System.ComponentModel.Category("Layout"), FastProperty]
        public override ILayout Layout
        {
            get { return layout; }
            set
            {
                layout = value as UILayout;
                SetLayoutProperties();
                UpdateListLayout();
                DistanceCallback();
            }
        }

        /// <summary>
        /// When true, Add and MoveBy draw the bounds overlay.
        /// </summary>
        [FastAccess]
        public bool DebugMode { get; set; }

        /// <summary>
        /// Holder coordinate on the main axis. The setter passes the holder's full translation to
        /// the tracker, so everything derived from ContentOffset stays in step; any move of the
        /// holder should go through this property.
        /// </summary>
        [FastProperty]
        protected float HolderPosition
        {
            get { return orientation == Orientation.Vertical ? holder.Y : holder.X; }
            set
            {
                if (orientation == Orientation.Vertical)
                    holder.Y = value;
                else
                    holder.X = value;

                boundsTracker.ContentOffset = holder.Translation;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Ends any drag or scroll, with its events, before the list leaves the stage.
        /// </summary>
        private void OnRemovedFromStage(object sender, EventArgs e) {
            StopMoving();
            CaptureMouseWheel -= OnMouseWheelScrolled;
        }

        /// <summary>
        /// Removing before adding keeps the wheel handler from being attached twice if the list is
        /// added more than once.
        /// </summary>
        private void OnAddedToStage(object sender, EventArgs e) {
            CaptureMouseWheel -= OnMouseWheelScrolled;
            CaptureMouseWheel += OnMouseWheelScrolled;
        }

        /// <summary>
        /// Each wheel unit moves 5% of the first item's size times the sensitivity, over 20% of
        /// AutoScrollDuration. For example, a 100 px tall item, wheel 3 and sensitivity 1 aim 15 px
        /// past HolderPosition, tweened over 200 ms with the default duration. With no items the
        /// step is 0.
        /// </summary>
        private void OnMouseWheelScrolled(object sender, MouseEventArguments e)
        {
            scrollTween?.Kill();
            if(orientation == Orientation.Vertical)
                ScrollTo(HolderPosition + (items.Count>0 ? items[0].Size.Y : 0) * 0.05f * e.Wheel * MouseWheelSensitivity, AutoScrollDuration * 0.2f);
            else if(orientation == Orientation.Horizontal)
                ScrollTo(HolderPosition + (items.Count>0 ? items[0].Size.X : 0) * 0.05f * e.Wheel * MouseWheelSensitivity, AutoScrollDuration * 0.2f);
        }

        /// <summary>
        /// Rebuilds the list starting at data index 0.
        /// </summary>
        public override void DisplayList()
        {
            DisplayList(0);
        }
        /// <summary>
        /// Empty data resets both indices, removes all items and reports any change. Otherwise the
        /// index is clamped and aligned to a block start, the holder is placed at that index's
        /// stored position (0 for index 0), all items are removed, and the list is filled forward
        /// and then backward.
        /// </summary>
        public void DisplayList(int index)
        {
            StopMoving();
            int oldIndex = GetDataIndex();
            // With no items, the reported index becomes 0 and no layout is attempted.
            if (ItemCount == 0)
            {
                firstItemIndex = dataIndex = 0;
                ClearItems();
                if (oldIndex != dataIndex) this.TriggerChange(oldIndex, dataIndex);
                return;
            }
            index = firstItemIndex = dataIndex = GetValidFirstBlockItemIndex(index);
            float overshoot;
            float indexPos = GetPositionAtIndex(index, out overshoot);
            if (index == 0)
                HolderPosition = 0;
            else
                HolderPosition = indexPos;
            ClearItems();
            // An index the tracker has no bounds for makes it flag its whole cache dirty from
            // index 0.
            if (!boundsTracker.IsIndexInKnownRange(index)) boundsTracker.FlagDirty(0);
            // Filling forward first places content from the holder position onward, and the
            // backward fill then covers any space still open before it.
            index = AddToEnd();
            AddToBeginning();

            // When the target sits too close to the end to fill the view, Position is pinned to
            // the end. That MoveBy already reports the change and updates dataIndex, so oldIndex
            // is read again to avoid reporting it twice.
            if (PositionRatio > 1)
            {
                PositionRatio = 1;
                oldIndex = GetDataIndex();
            }

            DistanceCallback();
            if (oldIndex != dataIndex) this.TriggerChange(oldIndex, dataIndex);
        }

        /// <summary>
        /// Returns -1 for items that are not live. For example, with firstItemIndex 12, the item at
        /// items[3] has data index 15.
        /// </summary>
        public override int GetItemIndex(DisplayObject item)
        {
            if (items.IndexOf(item) == -1) return -1;
            return firstItemIndex + items.IndexOf(item);
        }
        /// <summary>
        /// Returns null for any data index outside the live range, because ElementAtOrDefault
        /// returns default when out of range.
        /// </summary>
        public override DisplayObject GetItemByDataIndex(int index)
        {
            return items.ElementAtOrDefault(index - firstItemIndex);
        }

        // scroll
        public void ScrollTo(int index, float durationMsec = float.NaN)
        {
            // GetPositionAtIndex clamps to the stretch limits and returns the excess as overshoot;
            // adding it back gives the raw stored position. ScrollTo(float) measures that excess
            // again to shorten the tween, and SnapBackToEdges then pulls the content back.
            float overshoot;
            var indexPosition = GetPositionAtIndex(index, out overshoot);
            ScrollTo(indexPosition + overshoot, durationMsec);
        }
        /// <summary>
        /// Scrolls to the item's current data index.
        /// </summary>
        public void ScrollTo(DisplayObject item, float durationMsec = float.NaN)
        {
            int index = GetItemIndex(item);
            ScrollTo(index, durationMsec);
        }
        /// <summary>
        /// Moves one block forward and returns the target, clamped to the last block. For example,
        /// with 10 items and an increment of 3, 6 goes to 9 and 9 stays at 9, because 12 clamps to
        /// 9.
        /// </summary>
        public int Next()
        {
            int dataIndex = GetDataIndex();
            int valid = GetValidFirstBlockItemIndex(dataIndex + indexIncrement);
            ScrollTo(valid);
            return valid;
        }
        /// <summary>
        /// Moves one block back from the current index and returns the target index.
        /// </summary>
        public int Previous()
        {
            int dataIndex = GetDataIndex();
            int valid = GetValidFirstBlockItemIndex(dataIndex - indexIncrement);
            ScrollTo(valid);
            return valid;
        }
        /// <summary>
        /// End is detached first so that a later End from the detector cannot start a snap-back.
        /// Drag and scroll end events are raised only for the motion actually in progress, followed
        /// by a single MoveEnd.
        /// </summary>
        public void StopMoving()
        {
            input.End -= OnInputEnd;
            if (IsMoving)
            {
                if (IsDragging)
                {
                    input.Stop();
                    DispatchDragEnd();
                }
                if (IsScrolling)
                {
                    input.Stop();
                    scrollTween?.Kill();
                    DispatchScrollEnd();
                }
                isFollowingThrownTouch = false;
                DispatchMoveEnd();
            }
            input.StopTouchEventsPropagation = false;
        }
        /// <summary>
        /// Lays out the visible items again and re-applies ItemDistance before the base layout
        /// update.
        /// </summary>
        public override void UpdateLayout()
        {
            UpdateListLayout();
            DistanceCallback();
            base.UpdateLayout();
        }

        /// <summary>
        /// Empties the list by setting ItemCount to 0.
        /// </summary>
        public void Clear()
        {
            ItemCount = 0;
        }

        /// <summary>
        /// Shows the list starting at the given index without animation.
        /// </summary>
        public void SetInitValue(int value)
        {
            DisplayList(value);
        }

        /// <summary>
        /// Lays out the block holding an item after the item's size changes, then shifts every
        /// later block by the change at the block's trailing edge. For example, a stored bottom of
        /// 300 and a new bottom of 340 give a patch of 40, so items from the next block on move
        /// down 40. A call made during the item's own SetItem only raises a flag.
        /// </summary>
        public void UpdateItemSize(DisplayObject item)
        {
            if (item == itemBeingSet)
            {
                updateItemBeingSetSize = true;
                return;
            }
            var itemIndex = GetItemIndex(item);
            if (itemIndex == -1) return;
            var block = GetBlockAt(itemIndex);
            // Blocks that are not yet fully live are skipped, except the final block, which may be
            // short.
            if (itemIndex<ItemCount-indexIncrement && block.Length < indexIncrement) return;
            var blockBounds = GetBlockStoredBounds(itemIndex, true);
            // Without stored bounds there is no old trailing edge to compare with.
            if (blockBounds == Rectangle.Invalid) return;

            var validIndex = GetValidFirstBlockItemIndex(itemIndex);
            var startingPos = 0f;
            if (block != null)
            {
                startingPos = orientation == Orientation.Vertical
                              ? blockBounds.Top
                              : blockBounds.Left;
            }
            var blockRegionBounds = GetBlockRegionBounds(item, block, startingPos);
            LayThisOut(blockRegionBounds, item, block, true);

            // Measured in holder space, the same space as the stored bounds, so the difference is
            // the real growth of the block.
            var alignmentBounds = block.GetAlignmentBounds(holder);
            var patch = 0f;
            if (orientation == Orientation.Vertical)
            {
                patch = alignmentBounds.Bottom - blockBounds.Bottom;
            }
            else
            {
                patch = alignmentBounds.Right - blockBounds.Right;
            }
            // Only blocks after this one are shifted; the last block has nothing after it.
            if (patch != 0 && validIndex + indexIncrement < ItemCount)
            {
                OffsetItems(validIndex + indexIncrement, patch);
            }
        }

        #endregion

        #region Debug
        /// <summary>
        /// Debug overlay: inner bounds in green, outer bounds in red, the known content in thick
        /// white, circles at the holder origin and at Position, and a scrollbar along the right
        /// edge. A quarter-scale copy of the tracker's own drawing goes into a child sprite that is
        /// found by name and created once.
        /// </summary>
        void DrawBounds()
        {
            holder.Alpha = 0.25f;
            Graphics.Clear();
            Graphics.LineStyle(Color32.Green, 0.5f);
            Graphics.DrawRect(GetInnerBounds());
            Graphics.LineStyle(Color32.Red, 0.5f);
            Graphics.DrawRect(GetOuterBounds());
            Graphics.LineStyle(Color32.White, 3);
            Graphics.DrawRect(GlobalToLocal(holder.LocalToGlobal(boundsTracker.KnownContentBounds)));
            Graphics.LineStyle(Color32.White, 1);
            Graphics.DrawCircle(holder.X, holder.Y, 4);
            Graphics.LineStyle(Color32.Yellow, 1);
            if (orientation == Orientation.Vertical) Graphics.DrawCircle(holder.X, Position, 8);
            else Graphics.DrawCircle(Position, holder.Y, 8);

            Graphics.DrawRect(LocalViewport.Right - 10, LocalViewport.Top, 10, LocalViewport.Height);
            Graphics.BeginFill(Color32.White);
            var barHeight = LocalViewport.Height * ViewRatio;
            // The bar is ViewRatio of the viewport's height and is placed by PositionRatio. For
            // example, viewport 400 and ViewRatio 0.25 give a 100 px bar, and PositionRatio 0.5
            // puts its top 150 below the viewport top.
            Graphics.DrawRect(LocalViewport.Right - 10, LocalViewport.Top + (LocalViewport.Height - barHeight) * PositionRatio, 10, barHeight);
            Graphics.EndFill();
            var debug = GetChildByName("debugBoundsMiniDisplay") as Sprite;
            if (debug == null)
            {
                debug = new Sprite();
                debug.MouseChildren = debug.MouseEnabled = false;
                debug.Name = "debugBoundsMiniDisplay";
                debug.ScaleX = debug.ScaleY = 0.25f;
                AddChild(debug);
            }
            boundsTracker.Draw(debug.Graphics);
        }

        #endregion

        #region Helper methods
        /// <summary>
        /// Reads orientation, spacing and block size from the layout. The list places items itself
        /// through LayThisOut, using only the layout's anchors and spacing, so the layout is
        /// detached from any container. Missing anchors default to Left and Top, and layout types
        /// other than horizontal, vertical and grid throw NotSupportedException.
        /// </summary>
        void SetLayoutProperties()
        {
            layout = this.Layout as UILayout;
            if (layout == null) return;
            if (layout.Container != null) layout.Container = null;
            var type = layout.GetType();
            var cellGeometryMultiplier = 1f;
            blocksSpacing = 0;

            if(layout.HAnchor == HorizontalAnchor.None) layout.HAnchor = HorizontalAnchor.Left;
            if(layout.VAnchor == VerticalAnchor.None) layout.VAnchor = VerticalAnchor.Top;

            if (type == typeof(HorizontalLayout)
                || (type == typeof(GridLayout) && ((GridLayout)layout).Orientation == GridLayout.GridLayoutOrientation.Horizontal))
            {
                orientation = Orientation.Horizontal;
                boundsTracker.MainOrientation = Orientation.Horizontal;
                blocksSpacing = layout.HSpacing;
                if (type == typeof(GridLayout))
                {
                    // A cell size above 1 counts as pixels and is turned into a fraction of the
                    // inner cross size; 1 or less counts as a fraction, and 0 becomes 1. For
                    // example, CellHeight 100 with inner height 400 gives 0.25.
                    if (((GridLayout) layout).CellHeight > 1)
                    {
                        cellGeometryMultiplier = ((GridLayout)layout).CellHeight / GetInnerBounds(holder).Height;
                    }
                    else
                    {
                        if (((GridLayout)layout).CellHeight == 0) ((GridLayout) layout).CellHeight = 1;
                        cellGeometryMultiplier = ((GridLayout) layout).CellHeight;
                    }
                }
            }
            else if (type == typeof(VerticalLayout)
                     || (type == typeof(GridLayout) && ((GridLayout)layout).Orientation == GridLayout.GridLayoutOrientation.Vertical))
            {
                orientation = Orientation.Vertical;
                boundsTracker.MainOrientation = Orientation.Vertical;
                blocksSpacing = layout.VSpacing;
                if (type == typeof(GridLayout))
                {
                    // Same cell-size rule as the horizontal case, applied to CellWidth against the
                    // inner width.
                    if (((GridLayout)layout).CellWidth > 1)
                    {
                        cellGeometryMultiplier = ((GridLayout)layout).CellWidth / GetInnerBounds(holder).Width;
                    }
                    else
                    {
                        if (((GridLayout)layout).CellWidth == 0) ((GridLayout)layout).CellWidth = 1;
                        cellGeometryMultiplier = ((GridLayout)layout).CellWidth;
                    }
                }
            }
            else throw new NotSupportedException(string.Format("Layout of type {0} is not supported in {1}.", layout.GetType(), GetType()));

            // Locks dragging to the main axis.
            input.LockXAxis = orientation == Orientation.Vertical;
            input.LockYAxis = orientation == Orientation.Horizontal;

            // Items per block is the reciprocal of the cell fraction, rounded and at least 1. For
            // example, 0.25 gives 4, 0.3 gives 3 (3.33 rounded) and 1 gives 1.
            indexIncrement = Math.Max((int) Math.Round(1 / cellGeometryMultiplier), 1);

            boundsTracker.BoundsPerGroup = indexIncrement;
            boundsTracker.MainOrientationBoundsSpacing = blocksSpacing;
        }
        /// <summary>
        /// Restores laid-out matrices and marks the tracker dirty, then lays out each live block
        /// again, one block at a time, starting at its stored leading edge (or 0 if none) and
        /// storing the new bounds.
        /// </summary>
        void UpdateListLayout()
        {
            ResetMatrices();
            boundsTracker.FlagDirty();

            for (int i = firstItemIndex; i < firstItemIndex + items.Count; i += indexIncrement)
            {
                var modifiables = GetBlockAt(i);

                var startingPos = 0f;
                var itemBounds = GetBlockStoredBounds(i, true);
                if (itemBounds != Rectangle.Invalid) startingPos = itemBounds.GetMinEdge(orientation);
                var blockRegionBounds = GetBlockRegionBounds(objs: modifiables, startingPos: startingPos);
                LayThisOut(blockRegionBounds, objs: modifiables, updateStoredBounds: true);
            }
        }
        /// <summary>
        /// Measures an item's stored or live bounds in list space against the inner and outer
        /// bounds. For example, with inner bottom 400, outer bottom 600 and item top 500, the ratio
        /// is 0.5 and pixelsValue is 100. An item overlapping the inner bounds gives 0 for both.
        /// </summary>
        float GetItemDistance(DisplayObject displayObject, out float pixelsValue)
        {
            var itemBounds = GetItemBoundsInList(displayObject);
            pixelsValue = 0;
            if (orientation == Orientation.Vertical)
            {
                if (itemBounds.Bottom < InnerBounds.Top)
                {
                    pixelsValue = InnerBounds.Top - itemBounds.Bottom;
                    return -(1 + (itemBounds.Bottom - OuterBounds.Top) / (OuterBounds.Top - InnerBounds.Top));
                }
                else if (itemBounds.Top > InnerBounds.Bottom)
                {
                    pixelsValue = itemBounds.Top - InnerBounds.Bottom;
                    return (itemBounds.Top - InnerBounds.Bottom) / (OuterBounds.Bottom - InnerBounds.Bottom);
                }
            }
            else
            {
                if (itemBounds.Right < InnerBounds.Left)
                {
                    pixelsValue = InnerBounds.Left - itemBounds.Right;
                    return -(1 + (itemBounds.Right - OuterBounds.Left) / (OuterBounds.Left - InnerBounds.Left));
                }
                else if (itemBounds.Left > InnerBounds.Right)
                {
                    pixelsValue = itemBounds.Left - InnerBounds.Right;
                    return (itemBounds.Left - InnerBounds.Right) / (OuterBounds.Right - InnerBounds.Right);
                }
            }
            return 0;
        }

        /// <summary>
        /// Add decrements firstItemIndex before calling this when filling backward, so an index
        /// below the end of the live range is prepended and any other index is appended. items,
        /// itemsMatrices and the holder's children stay in the same order.
        /// </summary>
        protected internal override void AddItem(DisplayObject item, int index)
        {
            if (index < firstItemIndex + items.Count)
            {
                items.Insert(0, item);
                itemsMatrices.Insert(0, item.Matrix);
                holder.AddChildAt(item, 0);
            }
            else
            {
                items.Add(item);
                itemsMatrices.Add(item.Matrix);
                holder.AddChild(item);
            }
        }

        /// <summary>
        /// Whichever of item or index is missing is looked up from the other. The laid-out matrix
        /// is restored before the base removal, so the item leaves with its layout matrix rather
        /// than one changed by an ItemDistance handler; the parallel matrix entry is then dropped.
        /// </summary>
        protected internal override void RemoveItem(DisplayObject item, int itemIndex = -1)
        {
            if (itemIndex == -1)
                itemIndex = GetItemIndex(item);
            else if (item == null)
                item = GetItemByDataIndex(itemIndex);

            var arrayIndex = items.IndexOf(item);
            item.Matrix = itemsMatrices[arrayIndex];
            base.RemoveItem(item, itemIndex);
            itemsMatrices.RemoveAt(arrayIndex);
        }

        /// <summary>
        /// The cross-axis extent comes from the inner bounds in holder space, and the main-axis
        /// extent is the block's alignment size starting at startingPos. For example, vertical with
        /// startingPos 200 and a block 50 tall gives top 200 and height 50 going forward, and
        /// bottom 201 and top 151 going backward.
        /// </summary>
        Rectangle GetBlockRegionBounds(DisplayObject obj = null,
                                              DisplayObject[] objs = null,
                                              float startingPos = 0,
                                              bool toBeginning = false)
        {
            var blockBounds = GetInnerBounds(holder);

            if (orientation == Orientation.Vertical)
            {
                if (toBeginning)
                {
                    blockBounds.Bottom = startingPos + 1;
                    if (objs != null)
                        blockBounds.Top = blockBounds.Bottom - objs.GetAlignmentBounds(null).Height;
                    else
                        blockBounds.Top = blockBounds.Bottom - obj.GetAlignmentBounds(null).Height;
                }
                else
                {
                    blockBounds.Top = startingPos;
                    if (objs != null)
                        blockBounds.Height = objs.GetAlignmentBounds(null).Height;
                    else
                        blockBounds.Height = obj.GetAlignmentBounds(null).Height;
                }
            }
            else
            {
                if (toBeginning)
                {
                    blockBounds.Right = startingPos;
                    if (objs != null)
                        blockBounds.Left = blockBounds.Right - objs.GetAlignmentBounds(null).Width;
                    else
                        blockBounds.Left = blockBounds.Right - obj.GetAlignmentBounds(null).Width;
                }
                else
                {
                    blockBounds.Left = startingPos;
                    if (objs != null)
                        blockBounds.Width = objs.GetAlignmentBounds(null).Width;
                    else
                        blockBounds.Width = obj.GetAlignmentBounds(null).Width;
                }
            }

            return blockBounds;
        }

        /// <summary>
        /// Creates blocks in one direction while CanAdd allows, filling each block with SetItem and
        /// laying it out at the current content edge. Forward, it returns one past the last data
        /// index added; backward, one before the first. If nothing was added, it returns the
        /// starting index.
        /// </summary>
        int Add(bool toBeginning = false)
        {
            // Re-entry from SetItem or layout work returns without changing anything.
            if (isAlteringList) return firstItemIndex;

            isAlteringList = true;
            DisplayObject newItem = null;
            var index = toBeginning ? firstItemIndex - indexIncrement : firstItemIndex + items.Count;
            var lastIndex = index;
            bool firtstPass = false;

            while (CanAdd(toBeginning, index))
            {
                if (!firtstPass)
                {
                    // Before the first new block, matrices are restored so the content edges are
                    // measured at laid-out positions rather than ones changed by ItemDistance.
                    ResetMatrices();
                    firtstPass = true;
                }
                // Backward blocks start just before the first live item and fill downward from
                // there.
                if (toBeginning) index = firstItemIndex - 1;
                // The new block starts at the current content edge in holder space, moved out by
                // the spacing unless this is the first item of an empty list filled forward.
                var locationOffset = toBeginning
                                    ? GetVisibleContentMinEdge(holder)
                                    : GetVisibleContentMaxEdge(holder);
                var offset = toBeginning ? -blocksSpacing : blocksSpacing;
                if (items.Count > 0 || toBeginning) locationOffset += offset;

                DisplayObject[] modifiables = null;
                // A forward block is cut short at the end of the data. For example, with 10 items,
                // an increment of 3 and index 9, it holds 1 item. Backward blocks are always full.
                var blockItemsCount = toBeginning ? indexIncrement : Math.Min(indexIncrement, itemCount - index);
                if (blockItemsCount > 1)
                    modifiables = new DisplayObject[blockItemsCount];
                var step = toBeginning ? -1 : 1;
                lastIndex = index;

                while ((toBeginning && lastIndex > index - blockItemsCount)
                    || (!toBeginning && lastIndex < index + blockItemsCount))
                {
                    newItem = AddDisplayItem(lastIndex);
                    newItem.X = newItem.Y = 0;
                    if (toBeginning)
                        firstItemIndex--;
                    AddItem(newItem, lastIndex);

                    // The guard stays set during SetItem, and itemBeingSet turns any
                    // UpdateItemSize call for this item into a flag.
                    isAlteringList = true;
                    itemBeingSet = newItem;
                    SetItem(newItem, lastIndex);
                    itemBeingSet = null;
                    isAlteringList = false;

                    if (modifiables != null)
                    {
                        if (toBeginning)
                        {
                            // Backward items are created from the highest index down but stored in
                            // ascending data order. For example, with an increment of 3 and index
                            // 8, item 8 goes to slot 2, item 7 to slot 1 and item 6 to slot 0.
                            modifiables[blockItemsCount - (index - lastIndex) - 1] = newItem;
                        }
                        else
                        {
                            modifiables[lastIndex - index] = newItem;
                        }
                    }

                    lastIndex += step;
                }

                Rectangle blockRegionBounds;
                if (modifiables != null)
                {
                    blockRegionBounds = GetBlockRegionBounds(objs: modifiables,
                                startingPos: locationOffset, toBeginning: toBeginning);
                    // Stored bounds are refreshed only when SetItem reported a size change;
                    // otherwise cached translations are reused where they exist.
                    LayThisOut(blockRegionBounds, objs: modifiables, updateStoredBounds: updateItemBeingSetSize, backward: toBeginning);
                }
                else
                {
                    blockRegionBounds = GetBlockRegionBounds(newItem, startingPos: locationOffset, toBeginning: toBeginning);
                    LayThisOut(blockRegionBounds, obj: newItem, updateStoredBounds: updateItemBeingSetSize);
                }

                updateItemBeingSetSize = false;

                if (DebugMode) holder.Graphics.Clear();

                // Next candidate: the index after the last live item going forward, or the next
                // full block before the first live item going backward.
                index = toBeginning ? firstItemIndex - blockItemsCount : firstItemIndex + items.Count;
                if (DebugMode)
                {
                    DrawBounds();
                    holder.Graphics.Clear();
                    holder.Graphics.LineStyle(Color32.Yellow, 0.25f);
                    holder.Graphics.DrawRect(blockRegionBounds.X + 1, blockRegionBounds.Y + 1,
                                             blockRegionBounds.Width - 2, blockRegionBounds.Height - 2);
                }
            }
            isAlteringList = false;
            return lastIndex;
        }

        int AddToBeginning()
        {
            return Add(true);
        }
        int AddToEnd()
        {
            return Add();
        }

        /// <summary>
        /// Allows adding while the data index is in range and the content edge in list space has
        /// not yet reached the matching outer edge.
        /// </summary>
        bool CanAdd(bool toBeginning, int index)
        {
            if (toBeginning)
                return index >= 0 && GetVisibleContentMinEdge() > GetOuterBounds().GetMinEdge(orientation);
            return index < itemCount && GetVisibleContentMaxEdge() < GetOuterBounds().GetMaxEdge(orientation);
        }
        bool CanAddToBeginning(int index)
        {
            return CanAdd(true, index);
        }
        bool CanAddToEnd(int index)
        {
            return CanAdd(false, index);
        }

        /// <summary>
        /// Removes whole blocks from the front while the leading item does not fit inside the outer
        /// bounds. firstItemIndex is incremented before each removal, so firstItemIndex - 1 is the
        /// removed item's data index.
        /// </summary>
        void TrimFromBeginning()
        {
            if (isAlteringList)
                return;
            isAlteringList = true;
            for (var i = 0; i < items.Count; i = 0, i++)
            {
                var bounds = GetItemBoundsInList(items[i]);
                if (boundsTracker.BoundsFits(bounds, GetOuterBounds())) break;
                if (DebugMode)
                    holder.Graphics.Clear();
                for (int j = 0, step = Math.Min(indexIncrement, items.Count); j < step && j < items.Count; j++)
                {
                    firstItemIndex++;
                    RemoveItem(items[0], firstItemIndex - 1);
                }
            }
            isAlteringList = false;
        }

        /// <summary>
        /// Removes the trailing block while the last item does not fit inside the outer bounds. The
        /// block may be partial: with firstItemIndex 0, an increment of 3 and 10 items, 10 % 3 = 1
        /// item is removed; with 9 items the remainder is 0, so 3 are removed.
        /// </summary>
        void TrimFromEnd()
        {
            if (isAlteringList)
                return;
            isAlteringList = true;
            for (var i = items.Count - 1; i >= 0; i--)
            {
                var bounds = GetItemBoundsInList(items[i]);
                if (boundsTracker.BoundsFits(bounds, GetOuterBounds())) break;
                if (DebugMode)
                    holder.Graphics.Clear();

                var indexInTrack = (firstItemIndex + items.Count) % indexIncrement;
                if (indexInTrack == 0)
                    indexInTrack = indexIncrement;
                for (int j = 0; j < indexInTrack; j++)
                {
                    if (items.Count > 0)
                        RemoveItem(items[items.Count - 1]);
                }
                i = items.Count - 1;
            }
            isAlteringList = false;
        }

        /// <summary>
        /// Walks the holder's children from last to first so removals do not shift the indices
        /// still to be visited.
        /// </summary>
        void ClearItems()
        {
            for (var i = holder.NumChildren - 1; i >= 0; i--)
            {
                RemoveItem(holder.GetChildAt(i));
            }
        }

        /// <summary>
        /// Positions a block or a single item inside a region. If every item in a block has a
        /// cached translation, those are applied; otherwise, or when forced, the block is spread
        /// across the cross axis and anchored in the region. Transforms are then stored. A block
        /// positioned for the first time is checked against its neighbour's stored bounds, and any
        /// gap that differs from blocksSpacing is corrected.
        /// </summary>
        void LayThisOut(Rectangle bounds, DisplayObject obj = null,
            DisplayObject[] objs = null, bool updateStoredBounds = false,
            bool backward = false)
        {
            bool cached = true;
            if (objs != null)
            {
                foreach (var displayObject in objs)
                {
                    var index = GetItemIndex(displayObject);
                    if (boundsTracker.HasCachedPositionAtIndex(index))
                    {
                        displayObject.Translation = boundsTracker.GetCachedPositionAtIndex(index);
                    }
                    else {
                        cached = false; break;
                    }
                }
                if(!cached || updateStoredBounds) {
                    // Distribute spreads the block's items across the cross axis only; the
                    // main-axis anchor is None.
                    objs.Distribute(bounds,
                                    orientation == Orientation.Horizontal
                                    ? layout?.VAnchor ?? VerticalAnchor.Center
                                    : VerticalAnchor.None,
                                    layout?.VSpacing ?? 0f,
                                    false,
                                    orientation == Orientation.Vertical
                                    ? layout?.HAnchor ?? HorizontalAnchor.Center
                                    : HorizontalAnchor.None,
                                    layout?.HSpacing ?? 0f);
                    // Then the whole block is anchored inside the region along the main axis.
                    objs.PositionRelativeTo(bounds,
                                            vertical: orientation == Orientation.Vertical
                                                     ? layout?.VAnchor ?? VerticalAnchor.Center
                                                     : VerticalAnchor.None,
                                            horizontal: orientation == Orientation.Horizontal
                                                     ? layout?.HAnchor ?? HorizontalAnchor.Center
                                                     : HorizontalAnchor.None,
                                            verticallyIn: true, horizontallyIn: true);
                }
				if (backward) {
					for (int i = objs.Length - 1; i > -1; i--)
						StoreItemTransform(objs[i]);
				} else {
					for (int i = 0, len = objs.Length; i < len; i++)
						StoreItemTransform(objs[i]);
				}

                if (!cached)
                {
                    var index = GetItemIndex(objs[0]);
                    // Blocks positioned for the first time past the first block get gap
                    // correction. For example, with spacing 10, a block top at 215 and a previous
                    // bottom at 200, the gap is 15 and patchDif is -5: items from this index move
                    // up 5 and the holder moves down 5, so this block keeps its place on screen.
                    if (cached != boundsTracker.HasCachedPositionAtIndex(index) && index >= indexIncrement)
                    {
                        var patch = 0f;
                        var boundsTnv = GetBlockStoredBounds(index);
                        var boundsTpv = backward ? GetBlockStoredBounds(index + indexIncrement) : GetBlockStoredBounds(index - indexIncrement);
                        if (boundsTnv == Rectangle.Invalid || boundsTpv == Rectangle.Invalid) return;

                        if (orientation == Orientation.Vertical)
                        {
                            patch = boundsTnv.Top - boundsTpv.Bottom;
                        }
                        else
                        {
                            patch = boundsTnv.Left - boundsTpv.Right;
                        }
                        var patchDif = blocksSpacing - patch;
                        // Rounding ignores corrections smaller than half a pixel.
                        if (Math.Round(patchDif) != 0)
                        {
                            OffsetItems(index, patchDif);

                            HolderPosition -= patchDif;
                        }
                    }
                }
            }
            else if (obj != null)
            {
                // A single item uses its cached translation, or anchors inside the region when it
                // has none.
                var index = GetItemIndex(obj);
                cached = boundsTracker.HasCachedPositionAtIndex(index);
                if (cached)
                    obj.Translation = boundsTracker.GetCachedPositionAtIndex(index);
                else
                    obj.PositionRelativeTo(bounds,
                                           vertical: layout?.VAnchor ?? VerticalAnchor.Center,
                                           horizontal: layout?.HAnchor ?? HorizontalAnchor.Center,
                                           verticallyIn: true, horizontallyIn: true);

                StoreItemTransform(obj);
                // Same first-placement gap correction as for blocks, checked against the stored
                // bounds at index - 1.
                if (cached != boundsTracker.HasCachedPositionAtIndex(index) && index > 0)
                {
                    if (boundsTracker.HasCachedPositionAtIndex(index - 1))
                    {
                        var patch = 0f;
                        if (orientation == Orientation.Vertical)
                        {
                            patch = boundsTracker[index].Top - boundsTracker[index - 1].Bottom;
                        }
                        else
                        {
                            patch = boundsTracker[index].Left - boundsTracker[index - 1].Right;
                        }
                        var patchDif = blocksSpacing - patch;
                        if (Math.Round(patchDif) != 0)
                        {
                            OffsetItems(index, patchDif);
                            HolderPosition -= patchDif;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records the item's matrix in the parallel list, and its holder-space alignment bounds
        /// and translation in the tracker, keyed by data index.
        /// </summary>
        void StoreItemTransform(DisplayObject item)
        {
            var arrayIndex = items.IndexOf(item);
            itemsMatrices[arrayIndex] = item.Matrix;
            var index = GetItemIndex(item);
            boundsTracker[index] = item.GetAlignmentBounds(holder);
            boundsTracker.SetCachedPositionAtIndex(index, item.Translation);
        }
        /// <summary>
        /// Undoes any matrix changes made by an ItemDistance handler.
        /// </summary>
        void ResetMatrices()
        {
            foreach (var item in items)
            {
                item.Matrix = itemsMatrices[items.IndexOf(item)];
            }
        }

        /// <summary>
        /// Stored bounds are in holder space and are moved into list space by adding
        /// HolderPosition; for example, stored top 300 with HolderPosition -120 gives 180. When no
        /// bounds are stored, the item is measured live.
        /// </summary>
        Rectangle GetItemBoundsInList(DisplayObject item)
        {
            var itemBounds = boundsTracker[GetItemIndex(item)];
            if (itemBounds == Rectangle.Invalid)
            {
                return item.GetAlignmentBounds(this);
            }
            else
            {
                if (orientation == Orientation.Vertical) itemBounds.Y += HolderPosition;
                else itemBounds.X += HolderPosition;
                return itemBounds;
            }
        }

        /// <summary>
        /// Falls back through the outer bounds, the anchor bounds, the local viewport and a fixed
        /// 600×600 rectangle. The chosen value is written back when InnerBounds is unset, so the
        /// tracker's ViewBounds gets set too.
        /// </summary>
        Rectangle GetInnerBounds(DisplayObject scope = null)
        {
            var cache = InnerBounds.IsValid ? InnerBounds
                      : OuterBounds.IsValid ? OuterBounds
                      : AnchorBounds.IsValid ? AnchorBounds
                      : LocalViewport.IsValid ? LocalViewport
                      : new Rectangle(0, 0, 600, 600);
            if (!InnerBounds.IsValid) InnerBounds = cache;
            return scope == null || scope == this ? cache : scope.GlobalToLocal(LocalToGlobal(cache));
        }
        /// <summary>
        /// Same fallback order, led by OuterBounds. The write-back goes through SetOuterBounds,
        /// whose first assignment trims and fills the list.
        /// </summary>
        Rectangle GetOuterBounds(DisplayObject scope = null)
        {
            var cache = OuterBounds.IsValid ? OuterBounds
                      : InnerBounds.IsValid ? InnerBounds
                      : AnchorBounds.IsValid ? AnchorBounds
                      : LocalViewport.IsValid ? LocalViewport
                      : new Rectangle(0, 0, 600, 600);
            if (!OuterBounds.IsValid) OuterBounds = cache;
            return scope == null || scope == this ? cache : scope.GlobalToLocal(LocalToGlobal(cache));
        }
        /// <summary>
        /// Leading edge of all holder children, converted to scope space. An empty holder falls
        /// back to the inner bounds' leading edge.
        /// </summary>
        float GetVisibleContentMinEdge(DisplayObject scope = null)
        {
            if (scope == null) scope = this;
            var toConsider = holder.Children.GetAlignmentBounds(scope);
            var counts = toConsider.IsValid && holder.NumChildren > 0;
            if (orientation == Orientation.Vertical)
            {
                return counts ? toConsider.Top : GetInnerBounds(scope).Y;
            }
            return counts ? toConsider.Left : GetInnerBounds(scope).X;
        }
        /// <summary>
        /// Trailing edge of all holder children. An empty holder also reports the inner leading
        /// edge, so forward filling starts there.
        /// </summary>
        float GetVisibleContentMaxEdge(DisplayObject scope = null)
        {
            if (scope == null) scope = this;
            var toConsider = holder.Children.GetAlignmentBounds(scope);
            var counts = toConsider.IsValid && holder.NumChildren > 0;
            if (orientation == Orientation.Vertical)
            {
                return counts ? toConsider.Bottom : GetInnerBounds(scope).Y;
            }
            return counts ? toConsider.Right : GetInnerBounds(scope).X;
        }

        /// <summary>
        /// Positions get smaller towards the end, so the stored content position is clamped between
        /// PositionAtEnd - stretch and PositionAtBeginning + stretch. For example, beginning 0,
        /// stretch 20 and raw 50 return 20 with overshoot 30.
        /// </summary>
        float GetPositionAtIndex(int index, out float overshoot)
        {
            index = GetValidFirstBlockItemIndex(index);
            overshoot = 0f;
            var _contentPos = boundsTracker.GetContentPositionAtIndex(index);
            var contentPos = _contentPos;
            if (contentPos > boundsTracker.PositionAtBeginning + BoundsStretch)
            {
                contentPos = boundsTracker.PositionAtBeginning + BoundsStretch;
                overshoot = GetOvershootValue(_contentPos);
            }
            else if (contentPos < boundsTracker.PositionAtEnd - BoundsStretch)
            {
                contentPos = boundsTracker.PositionAtEnd - BoundsStretch;
                overshoot = GetOvershootValue(_contentPos);
            }
            return contentPos;
        }

        /// <summary>
        /// Starts from the tracker's best index and moves one block in the scroll direction when
        /// the position has passed that block's centre. For example, vertical with position -280
        /// and a block at top 200, height 100: the centre is 250, the displacement is 30, and a
        /// negative scrollOffset moves to the next block.
        /// </summary>
        int GetIndexAtPosition(float position, float scrollOffset = 0 /*useful to know the direction of the scroll*/)
        {
            var bestIndex = boundsTracker.GetIndexAtContentPosition(position);
            var bestBounds = boundsTracker[bestIndex];
            if (bestBounds.IsValid)
            {
                var displacement = 0f;
                if (orientation == Orientation.Vertical)
                {
                    displacement = position * -1 - (bestBounds.Top + bestBounds.Height / 2);
                }
                else
                {
                    displacement = position * -1 - (bestBounds.Left + bestBounds.Width / 2);
                }
                if (displacement > 0 && scrollOffset < 0)
                {
                    bestIndex += indexIncrement;
                }
                else if (displacement < 0 && scrollOffset > 0)
                {
                    bestIndex -= indexIncrement;
                }
            }
            return bestIndex;
        }

        /// <summary>
        /// Positive when past the beginning limit plus stretch, negative when past the end limit
        /// minus stretch, and 0 between them.
        /// </summary>
        float GetOvershootValue(float position)
        {
            var overshoot = 0f;
            var cp = 0f;
            if (position > boundsTracker.PositionAtBeginning + BoundsStretch)
            {
                cp = boundsTracker.PositionAtBeginning + BoundsStretch;
                overshoot = position - cp;
            }
            else if (position < boundsTracker.PositionAtEnd - BoundsStretch)
            {
                cp = boundsTracker.PositionAtEnd - BoundsStretch;
                overshoot = position - cp;
            }
            return overshoot;
        }


        #endregion

        #region Scrolling

        /// <summary>
        /// The tracker's count follows ItemCount.
        /// </summary>
        void OnCountSet(object sender, EventArgs e)
        {
            boundsTracker.Count = ItemCount;
        }

        /// <summary>
        /// Animates Position to a content position. ScrollBegin is raised only if no scroll is
        /// running yet. A target already reached is set directly and ends the movement. When the
        /// target is past a limit, the duration is cut to the share of travel before it: from 0 to
        /// 120 with overshoot 20 gives 120/140 of the duration. Anything under 33 ms jumps and
        /// snaps back.
        /// </summary>
        void ScrollTo(float position, float durationMsec = float.NaN, Tween.EaseDelegate ease = null)
        {
            if (!IsScrolling) DispatchScrollBegin();
            if (float.IsNaN(durationMsec)) durationMsec = AutoScrollDuration;
            scrollTween?.Kill();
            var overshoot = GetOvershootValue(position);
            if (Math.Round(position+overshoot-Position) == 0 || position == Position)
            {
                Position = boundsTracker.ToRelativePosition(position);
                DispatchScrollEnd();
                DispatchMoveEnd();
                return;
            }
            if (overshoot > 0)
            {
                durationMsec *= (position - Position)/(position + overshoot - Position);
            }
            else if (overshoot < 0)
            {
                durationMsec *= (position - Position) / (position + overshoot - Position);
            }
            if (durationMsec < 33f)
            {
                Position = boundsTracker.ToRelativePosition(position);
                SnapBackToEdges();
                return;
            }
            // The tween drives the Position setter, so each frame goes through MoveBy, adding and
            // trimming items and raising events; SnapBackToEdges runs on completion.
            scrollTween = Tween.To(
                              this,
                              durationMsec,
                              new TweenProperties {
                                  Ease = ease ?? ScrollEase,
                                ToValues = new { Position = boundsTracker.ToRelativePosition(position) },
                                OnComplete = SnapBackToEdges
                              }
                      );
        }
        /// <summary>
        /// When the holder is at or past either limit, all motion stops and the content returns to
        /// that limit, directly if within 1 px and otherwise with a tween. Inside the limits, Snap
        /// scrolls to the current block, and ScrollTo raises the end events once it is there;
        /// without Snap, the end events are raised directly.
        /// </summary>
        void SnapBackToEdges(object obj = null)
        {
            var movingBefore = IsMoving;
            var scrollingBefore = IsScrolling;
            var bounce = HolderPosition >= boundsTracker.PositionAtBeginning;
            var bounceEnd = HolderPosition <= boundsTracker.PositionAtEnd;
            if (bounce || bounceEnd)
            {
                var tooClose = bounce && HolderPosition - boundsTracker.PositionAtBeginning <= 1;
                var tooCloseEnd = bounceEnd && boundsTracker.PositionAtEnd - HolderPosition <= 1;
                scrollTween?.Kill();
                isFollowingThrownTouch = false;
                input.End -= OnInputEnd;
                input.Stop();
                var content = bounce ? boundsTracker.PositionAtBeginning : boundsTracker.PositionAtEnd;
                // Within 1 px the position is set directly instead of starting a tween that would
                // barely move.
                if (tooClose || tooCloseEnd) /* hack to avoid flicker */
                {
                    Position = boundsTracker.ToRelativePosition(content);
                    if (movingBefore)
                    {
                        if (scrollingBefore) DispatchScrollEnd();
                        DispatchMoveEnd();
                        return;
                    }
                }
                else
                {
                    scrollTween = Tween.To(
                            this,
                            AutoScrollDuration,
                            new TweenProperties
                            {
                                Ease = ScrollEase,
                                ToValues = new { Position = boundsTracker.ToRelativePosition(content) },
                                OnComplete = OnSnapBackComplete
                            }
                        );
                    return;
                }
            }
            else
            {
                if (Snap)
                {
                    ScrollTo(GetDataIndex());
                }
                else if (IsMoving)
                {
                    if (IsScrolling) DispatchScrollEnd();
                    DispatchMoveEnd();
                }
            }
        }

        /// <summary>
        /// Raises the end events if the list still counts as moving when the snap-back tween
        /// finishes.
        /// </summary>
        void OnSnapBackComplete(object obj)
        {
            if (IsMoving)
            {
                if (IsScrolling) DispatchScrollEnd();
                DispatchMoveEnd();
            }
        }

        #endregion

        #region Index Management

        /// <summary>
        /// Clamps to the last item and rounds down to the block start. For example, with 10 items
        /// and an increment of 3, index 11 becomes 9, and index 7 becomes 6.
        /// </summary>
        int GetValidFirstBlockItemIndex(int index)
        {
            if (index >= ItemCount) index = ItemCount - 1;
            index -= index % indexIncrement;
            return index;
        }
        /// <summary>
        /// Live items of the block containing the index. Items that are not live are left out, so
        /// the array may be shorter than the block, and null is returned when the block is empty.
        /// </summary>
        DisplayObject[] GetBlockAt(int index)
        {
            var validIndex = GetValidFirstBlockItemIndex(index);
            var itemsToGet = Math.Min(indexIncrement, itemCount - validIndex);
            DisplayObject[] modifiables = null;
            bool containsNulls = false;
            if (itemsToGet > 0)
            {
                modifiables = new DisplayObject[itemsToGet];
                for (int i = 0, len = itemsToGet; i < len; i++)
                {
                    if (GetItemByDataIndex(validIndex + i) != null)
                        modifiables[i] = GetItemByDataIndex(validIndex + i);
                    else
                        containsNulls = true;
                }
            }
            if (containsNulls)
                return modifiables.Where(o => o != null).ToArray();
            return modifiables;
        }
        /// <summary>
        /// Union of the stored bounds of every item in the block; it is Invalid as soon as one item
        /// has none.
        /// </summary>
        Rectangle GetBlockStoredBounds(int index, bool evenIfDirty = false)
        {
            var validIndex = GetValidFirstBlockItemIndex(index);
            var itemsToGet = Math.Min(indexIncrement, itemCount - validIndex);
            var blockBounds = Rectangle.Invalid;
            if (itemsToGet > 0)
            {
                for (int i = 0, len = itemsToGet; i < len; i++)
                {
                    Rectangle bounds = boundsTracker.GetAtIndex(validIndex + i, evenIfDirty);
                    if (bounds != Rectangle.Invalid)
                    {
                        blockBounds.Expand(bounds);
                    }
                    else
                    {
                        return Rectangle.Invalid;
                    }
                }
            }
            return blockBounds;
        }
        #endregion

        #region Input Callbacks

        /// <summary>
        /// A drag that interrupts a scroll first ends it, so begin and end events stay paired. End
        /// is detached so an earlier throw's handler cannot fire during this drag.
        /// </summary>
        void OnStartDrag(object sender, TransformInputEventArgs e)
        {
            input.End -= OnInputEnd;
            if (!allowDrag) return;
            if (IsScrolling)
            {
                DispatchScrollEnd(e.LocalPos.X, e.LocalPos.Y);
                DispatchMoveEnd(e.LocalPos.X, e.LocalPos.Y);
            }
            scrollTween?.Kill();
            DispatchMoveBegin(e.LocalPos.X, e.LocalPos.Y);
            DispatchDragBegin(e.LocalPos.X, e.LocalPos.Y);
        }

        /// <summary>
        /// Ends the drag and attaches End so a snap-back runs when the detector stops. The
        /// predicted travel along the main axis is added to the holder position. With Snap, the
        /// list tweens to the nearest block; with ThrowEase, it tweens to the landing point;
        /// otherwise the detector's inertia keeps calling OnMove. A zero predicted duration simply
        /// ends the movement.
        /// </summary>
        void OnStartThrow(object sender, TransformInputEventArgs e)
        {
            input.StopTouchEventsPropagation = false;
            if (!AllowDrag) return;
            DispatchDragEnd(e.LocalPos.X, e.LocalPos.Y);
            input.End -= OnInputEnd;
            input.End += OnInputEnd;

            float duration;
            var initial = input.GetTranslationPosition(this);
            var end = input.GetPredictedEndPosition(this, out duration);
            if (duration == 0)
            {
                DispatchMoveEnd(e.LocalPos.X, e.LocalPos.Y);
                return;
            }
            var position = HolderPosition;
            var offset = orientation == Orientation.Vertical ? end.Y - initial.Y : end.X - initial.X;
            position += offset;
            var bestIndex = 0;
            bestIndex = GetIndexAtPosition(position, offset);
            if (Snap)
            {
                input.Stop();
                float overshoot;
                var indexPosition = GetPositionAtIndex(bestIndex, out overshoot);
                // Snapped throws use the predicted duration and ThrowEase, or ScrollEase when
                // ThrowEase is null.
                ScrollTo(indexPosition, duration, ThrowEase);
            }
            else
            {
                if (ThrowEase != null)
                {
                    input.Stop();
                    ScrollTo(position, duration, ThrowEase);
                }
                else
                {
                    DispatchScrollBegin();
                    isFollowingThrownTouch = true;
                }
            }
        }

        /// <summary>
        /// Runs when the detector stops after a throw. It snaps back only if no tween has taken
        /// over the motion.
        /// </summary>
        void OnInputEnd(object sender = null, TransformInputEventArgs e = null)
        {
            input.StopTouchEventsPropagation = false;
            input.End -= OnInputEnd;
            if (!(scrollTween?.IsRunning() ?? false))
                SnapBackToEdges();
            isFollowingThrownTouch = false;
        }

        /// <summary>
        /// Up or left swipes move forward one block; down or right swipes move back one block.
        /// </summary>
        void OnSwipe(object sender, GestureEventArgs e)
        {
            if (!AllowSwipe) return;
            if (orientation == Orientation.Vertical)
            {
                if (e.Direction == GestureEventArgs.SwipeDirection.Up)
                {
                    Next();
                }
                else if (e.Direction == GestureEventArgs.SwipeDirection.Down)
                {
                    Previous();
                }
            }
            else
            {
                if (e.Direction == GestureEventArgs.SwipeDirection.Left)
                {
                    Next();
                }
                else if (e.Direction == GestureEventArgs.SwipeDirection.Right)
                {
                    Previous();
                }
            }
        }

        /// <summary>
        /// Once a drag passes the tap displacement threshold, touch propagation is stopped so the
        /// touch is not also taken as a tap below. The frame's delta along the main axis is then
        /// applied.
        /// </summary>
        void OnMove(object sender, TransformInputEventArgs e)
        {
            if (!allowDrag) return;
            var d = sender as GestureDetector;
            if (Math.Abs(d.Dx) >= d.GestureConfiguration.Tap.DisplacementMax
                || Math.Abs(d.Dy) >= d.GestureConfiguration.Tap.DisplacementMax)
            {
                if (!d.StopTouchEventsPropagation && IsDragging)
                    d.StopTouchEventsPropagation = true;
            }
            if (orientation == Orientation.Vertical)
                MoveBy(d.Dy);
            else
                MoveBy(d.Dx);
        }
        /// <summary>
        /// Core move. An offset larger than the view is split into view-sized steps with
        /// onlyEvaluateSizes set, so items fill in along the way without raising events; for
        /// example, with a view of 300, -700 becomes -300, -300, then -100. The offset is kept
        /// within the stretch. While scrolling, going out of bounds pins the holder to the limit
        /// and snaps back; otherwise the holder moves, items are added ahead and trimmed behind,
        /// and the callbacks run.
        /// </summary>
        void MoveBy(float offset, bool onlyEvaluateSizes = false)
        {
            int beforeIndex = dataIndex;

            if (Math.Abs(offset) > boundsTracker.ViewSize)
            {
                while (Math.Abs(offset) > boundsTracker.ViewSize)
                {
                    var howMuch = boundsTracker.ViewSize;
                    if (offset < 0) howMuch *= -1;
                    MoveBy(howMuch, true);
                    offset -= howMuch;
                }
            }
            var prev_x = holder.X;
            var prev_y = holder.Y;

            var overshootVector = 0f;
            if (offset != 0)
            {
                var moveOffset = new Vector2(orientation == Orientation.Vertical ? 0 : offset, 
										     orientation == Orientation.Vertical ? offset : 0);
                var offsettedBounds = boundsTracker.OffsettedContentBounds;
                moveOffset = offsettedBounds.KeepInScrollingArea(boundsTracker.ViewBounds, moveOffset, stretchBorders);
                offset = orientation == Orientation.Vertical ? moveOffset.Y : moveOffset.X;
                if (IsScrolling || OutOfBounds != null)
                {
                    var outOfBoundsVector = offsettedBounds.GoingOutOfBounds(boundsTracker.ViewBounds, moveOffset);
                    overshootVector = (orientation == Orientation.Vertical ? outOfBoundsVector.Y : outOfBoundsVector.X);
                }
            }
            if (IsScrolling && overshootVector!=0)
            {
                if (overshootVector < 0)
                {
                    if (HolderPosition > boundsTracker.PositionAtEnd)
                    {
                        HolderPosition = boundsTracker.PositionAtEnd;
                    }
                }
                else if (overshootVector > 0)
                {
                    if (HolderPosition < boundsTracker.PositionAtBeginning)
                    {
                        HolderPosition = boundsTracker.PositionAtBeginning;
                    }
                }
                SnapBackToEdges();
                return;
            }
            else
            {
				HolderPosition += offset;
                // A negative offset reveals content at the end, so items are added there and
                // trimmed from the beginning; a positive offset does the opposite.
                if (offset < 0)
                {
                    AddToEnd();
                    TrimFromBeginning();
                }
                else if (offset > 0)
                {
                    AddToBeginning();
                    TrimFromEnd();
                }

                if (onlyEvaluateSizes == false)
                {
                    if (offset != 0 && ItemDistance != null) DistanceCallback(offset);
                    if (overshootVector != 0 && OutOfBounds != null) OutOfBounds(this, overshootVector);
                }
            }
            dataIndex = GetDataIndex();
            if (onlyEvaluateSizes == false)
            {
                if (Move != null || MoveOffset != null)
                {
					// Move is raised only when the holder really moved, since the clamped offset
					// may be 0.
					if (holder.X != prev_x || holder.Y != prev_y)
						DispatchMove(offsetX: holder.X - prev_x, offsetY: holder.Y - prev_y);
                }
                this.TriggerChange(beforeIndex, dataIndex);
                if (DebugMode)
                    DrawBounds();
            }
        }

        /// <summary>
        /// Shifts the tracker's bounds from the index onward and the stored matrices of live items
        /// from the same index. Items take the new matrix directly unless ItemDistance is set and
        /// applyDistance is true, in which case DistanceCallback applies it. Content pushed forward
        /// is trimmed at the end; content pulled back is refilled.
        /// </summary>
        void OffsetItems(int fromIndex, float offset, bool applyDistance = true)
        {
            boundsTracker.OffsetFromIndex(fromIndex, offset);
            if (fromIndex < firstItemIndex) fromIndex = firstItemIndex;
            for (int i = fromIndex - firstItemIndex, len = itemsMatrices.Count(); i < len; i++)
            {
                var matrix = itemsMatrices[i];
                matrix *= Matrix.TranslationMatrix(new Vector3(
                            orientation == Orientation.Vertical ? 0 : offset,
                            orientation == Orientation.Vertical ? offset : 0,
                            0));
                itemsMatrices[i] = matrix;
                if (ItemDistance == null || !applyDistance) items[i].Matrix = matrix;
            }
            if (offset > 0) TrimFromEnd();
            else if (offset < 0) AddToEnd();

            if (applyDistance) DistanceCallback();
        }

        /// <summary>
        /// Picks the live item whose leading edge is nearest the inner leading edge and rounds its
        /// index down to a block start. For example, with edges at -40 and 60 against inner top 0,
        /// an increment of 2 and firstItemIndex 5, the first item wins and 5 becomes 4.
        /// </summary>
        int GetDataIndex()
        {
            DisplayObject currentItem = null;
            float currentDifference = float.MaxValue;
            foreach (var displayObject in items)
            {
                var itemBounds = GetItemBoundsInList(displayObject);
                var diff = 0f;
                if (orientation == Orientation.Vertical)
                {
                    diff = Math.Abs(itemBounds.Top - InnerBounds.Top);
                }
                else
                {
                    diff = Math.Abs(itemBounds.Left - InnerBounds.Left);
                }
                if (diff < currentDifference)
                {
                    currentItem = displayObject;
                    currentDifference = diff;
                }
            }
			var firstItemData = firstItemIndex + items.IndexOf(currentItem);
			return firstItemData - (firstItemData % indexIncrement);
        }

        /// <summary>
        /// Restores each item's laid-out matrix before calling the handler, so handler changes
        /// never build up from one call to the next.
        /// </summary>
        void DistanceCallback(float offset = 0)
        {
            if (ItemDistance == null) return;
            for (int i = 0, listCount = items.Count; i < listCount; i++)
            {
                items[i].Matrix = itemsMatrices[i];
                float pixels;
                ItemDistance?.Invoke(items[i], GetItemDistance(items[i], out pixels), pixels, offset);
            }
        }

        #endregion

        #region Dispatch movement events

        /// <summary>
        /// Carries the touch position, the holder's translation and the move offset.
        /// </summary>
        MoveEventArgs GetMoveEventArgs(float touchPosX = float.NaN, float touchPosY = float.NaN,
                                       float offsetX = 0, float offsetY = 0)
        {
            return new MoveEventArgs(GetTouchPosition(touchPosX, touchPosY)) {
                ContentPosition = new Vector2(holder.Translation),
                Offset = new Vector2(offsetX, offsetY)
            };
        }

        /// <summary>
        /// A NaN coordinate falls back to the detector's current translation position.
        /// </summary>
        Vector2 GetTouchPosition(float touchPosX = float.NaN, float touchPosY = float.NaN)
        {
            if (float.IsNaN(touchPosX) || float.IsNaN(touchPosY))
                return input.GetTranslationPosition(null);
            else
                return new Vector2(touchPosX, touchPosY);
        }

        void DispatchDragBegin(float touchPosX = float.NaN, float touchPosY = float.NaN)
        {
            DragBegin?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        void DispatchDragEnd(float touchPosX = float.NaN, float touchPosY = float.NaN)
        {
            DragEnd?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        void DispatchScrollBegin(float touchPosX = float.NaN, float touchPosY = float.NaN)
        {
            ScrollBegin?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        void DispatchScrollEnd(float touchPosX = float.NaN, float touchPosY = float.NaN)
        {
            ScrollEnd?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        void DispatchMoveBegin(float touchPosX = float.NaN, float touchPosY = float.NaN)
        {
            MoveBegin?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        void DispatchMoveEnd(float touchPosX = float.NaN, float touchPosY = float.NaN)
        {
            MoveEnd?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY));
        }

        /// <summary>
        /// MoveOffset is raised before Move, with the same offsets.
        /// </summary>
        void DispatchMove(float touchPosX = float.NaN, float touchPosY = float.NaN,
                          float offsetX = 0, float offsetY = 0)
        {
            MoveOffset?.Invoke(this, offsetX, offsetY);
            Move?.Invoke(this, GetMoveEventArgs(touchPosX, touchPosY, offsetX, offsetY));
        }

        #endregion
    }
}
