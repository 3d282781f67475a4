/*
 * Implements a masked, draggable scrolling viewport whose content control sits inside an inner
 * container clipped by a sprite mask. A touch on the control subscribes to stage-wide move and
 * capture-end events. Each move shifts the content by the pointer's incremental delta, clamps it
 * with SnapIfOuttaBounds and raises onChange. On release, the last per-move delta becomes a throw
 * velocity that a ticker applies and decays each tick. CenterAt instead drives a tween through
 * Advance into MoveTo. IFastAccess reads and writes fields and properties by integer token, and
 * GetScrollViewFastToken maps member names to those tokens, deferring unknown names to the base
 * class with a raised level.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Game.Motion;
using static Ixtarex.Engine.UI.Animation.Tween;

namespace UserInterface.Widgets
{
    /// <summary>
    /// Class ScrollView.
    /// Implements the <see cref="Ixtarex.Engine.UI.Controls.Control" />
    /// </summary>
    /// <seealso cref="Ixtarex.Engine.UI.Controls.Control" />
    internal class ScrollView : Control, IFastAccess
    {
        // Fields
        private float _throwMultiplier = 0.85f;
        /// <summary>
        /// Stage position of the previous touch sample; subtracted from the current sample to
        /// produce _deltaPos.
        /// </summary>
        private Vector2 _lastPos;
        /// <summary>
        /// Displacement of the most recent drag move, reused after release as the per-tick throw
        /// velocity and shrunk by throwMultiplier each tick.
        /// </summary>
        private Vector2 _deltaPos;
        /// <summary>
        /// Stage position of the previous move, reset after every move so that each
        /// OnStageTouchMove applies only the movement since the last event.
        /// </summary>
        private Vector2 _startingPoint;
        /// <summary>
        /// Centering tween started by CenterAt; null when none is running, and cleared both when it
        /// finishes and when a touch begins.
        /// </summary>
        private Tween<Vector2> _tween;
        /// <summary>
        /// Backing flag for showBounds, read by ShowOrHideBounds when redrawing.
        /// </summary>
        private bool _showBounds;
        /// <summary>
        /// Masked container whose only child is the current content; SetContent empties it before
        /// adding the new content.
        /// </summary>
        private ContainerControl _view;
        /// <summary>
        /// Shared by all instances and built lazily inside the synchronized GetScrollViewFastToken.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Delegate ScrollPaneChange
        /// </summary>
        public delegate void ScrollPaneChange();

        /// <summary>
        /// Occurs when [on change].
        /// </summary>
        public event ScrollPaneChange onChange;

        #region Properties

        /// <summary>
        /// Gets the content.
        /// </summary>
        /// <value>The content.</value>
        public Control content { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether [scroll horizontally].
        /// </summary>
        /// <value><c>true</c> if [scroll horizontally]; otherwise, <c>false</c>.</value>
        public bool scrollHorizontally { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether [scroll vertically].
        /// </summary>
        /// <value><c>true</c> if [scroll vertically]; otherwise, <c>false</c>.</value>
        public bool scrollVertically { get; set; } = true;

        /// <summary>
        /// Gets or sets the position ratio x.
        /// </summary>
        /// <value>The position ratio x.</value>
        public float positionRatioX
        {
            // Ratio is 0 when the content's left edge is at the view's left edge and 1 when its
            // right edge is at the view's right edge; e.g. view left 0 width 100, content width
            // 300 at X=-50 gives left=-200, range=200, diff=-50, ratio 0.25.
            get
            {
                var contentBounds = new Rectangle(content.X, content.Y, content.AnchorBounds.Width, content.AnchorBounds.Height);

                // Content left position at full scroll, when the content's right edge lines up
                // with the view's right edge.
                var left = AnchorBounds.Left - (contentBounds.Width - AnchorBounds.Width);
                var right = AnchorBounds.Left;

                var diff = contentBounds.Left - right;
                var range = right - left;

                // Negated because scrolling further moves the content left, making diff more
                // negative; when both widths are equal, range is 0 and the float division gives
                // NaN or infinity.
                return diff / range * -1;
            }

            // Inverse of the getter: X = -value * range + right, so 0.25 with range 200 and right
            // 0 puts the content at X=-50; values outside 0..1 are not clamped here.
            set
            {
                var contentBounds = new Rectangle(content.X, content.Y, content.AnchorBounds.Width, content.AnchorBounds.Height);

                var left = AnchorBounds.Left - (contentBounds.Width - AnchorBounds.Width);
                var right = AnchorBounds.Left;

                var range = right - left;

                var currentDiff = content.X - contentBounds.Left;

                content.X = value * range * -1 + right + currentDiff;

                // Raised directly without SnapIfOuttaBounds, so a ratio set here can leave the
                // content past an edge until the next move.
                onChange?.Invoke();
            }
        }

        /// <summary>
        /// Gets or sets the position ratio y.
        /// </summary>
        /// <value>The position ratio y.</value>
        public float positionRatioY
        {
            // Vertical twin of positionRatioX: 0 with the content's top at the view's top, 1 with
            // its bottom at the view's bottom.
            get
            {
                var contentBounds = new Rectangle(content.X, content.Y, content.AnchorBounds.Width, content.AnchorBounds.Height);

                var top = AnchorBounds.Top - (contentBounds.Height - AnchorBounds.Height);
                var bottom = AnchorBounds.Top;

                var diff = contentBounds.Top - bottom;
                var range = bottom - top;

                return diff / range * -1;
            }

            set
            {
                var contentBounds = new Rectangle(content.X, content.Y, content.AnchorBounds.Width, content.AnchorBounds.Height);

                var top = AnchorBounds.Top - (contentBounds.Height - AnchorBounds.Height);
                var bottom = AnchorBounds.Top;

                var range = bottom - top;

                var currentDiff = content.Y - contentBounds.Top;

                // Same mapping as the X setter: Y = -value * range + bottom, e.g. value 1 with
                // range 200 and bottom 0 gives Y=-200.
                content.Y = value * range * -1 + bottom + currentDiff;

                onChange?.Invoke();
            }
        }

        /// <summary>
        /// Gets or sets the throw multiplier.
        /// </summary>
        /// <value>The throw multiplier.</value>
        public float throwMultiplier
        {
            get
            {
                return _throwMultiplier;
            }
            set
            {
                // Clamps to 0..0.99 so throw velocity always shrinks and the throw ends, e.g. 1.5
                // becomes 0.99 and -2 becomes 0; the 0.85 field default and fast token 6 bypass
                // this clamp.
                _throwMultiplier = value < 0 ? 0 : value >= 1.0f ? 0.99f : value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show bounds].
        /// </summary>
        /// <value><c>true</c> if [show bounds]; otherwise, <c>false</c>.</value>
        public bool showBounds
        {
            get
            {
                return _showBounds;
            }
            set
            {
                _showBounds = value;

                // Redraw at once so the debug fill matches the new flag.
                ShowOrHideBounds();
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ScrollView"/> class.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public ScrollView(float width, float height)
        {
            // The control's own bounds, which SnapIfOuttaBounds and the position ratios compare
            // content against.
            AnchorBounds = new Rectangle(0, 0, width, height);

            // Filled rectangle the size of the view, used as the mask so content is drawn only
            // inside these bounds.
            var mask = new Sprite();

            mask.Graphics.BeginFill(Color32.Magenta);
            mask.Graphics.DrawRect(0, 0, AnchorBounds.Width, AnchorBounds.Height);
            mask.Graphics.EndFill();

            AddChild(mask);

            _view = new ContainerControl();
            _view.AnchorBounds = new Rectangle(0, 0, width, height);
            // Mask on the inner container clips whatever content is placed in it.
            _view.Mask = mask;

            AddChild(_view);

            // Starts with an empty container so content is never null before a caller supplies
            // one.
            SetContent(new ContainerControl());

            // Touch handlers are wired only while the control is on stage and removed again in
            // OnRemoved.
            AddedToStage += OnAdded;
            RemovedFromStage += OnRemoved;
        }

        /// <summary>
        /// Sets the content.
        /// </summary>
        /// <param name="content">The content.</param>
        public void SetContent(Control content)
        {
            // Clearing first keeps the new content as the container's only child, so a previous
            // content is detached rather than stacked.
            _view.RemoveAllChildren();

            _view.AddChild(content);

            this.content = content;
        }

        /// <summary>
        /// Moves to.
        /// </summary>
        /// <param name="position">The position.</param>
        public void MoveTo(Vector2 position)
        {
            // Sets an absolute position on the enabled axes only, then clamps and notifies; tween
            // updates arrive through here.
            if (scrollHorizontally)
            {
                content.X = position.X;
            }

            if (scrollVertically)
            {
                content.Y = position.Y;
            }

            SnapIfOuttaBounds();

            onChange?.Invoke();
        }

        /// <summary>
        /// Centers at.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="duration">The duration.</param>
        /// <param name="easing">The easing.</param>
        public void CenterAt(Vector2 position, TimeSpan duration, EaseDelegate easing)
        {
            // Target places the given content-space point at the view's center, e.g. view 200x100
            // and position (300,80) give target (-200,-30); the clamp in MoveTo can stop short of
            // it near edges.
            var current = new Vector2(content.X, content.Y);
            var target = new Vector2(_view.AnchorBounds.Width / 2 - position.X, _view.AnchorBounds.Height / 2 - position.Y);

            // Replaces any running tween; Advance only plays the one stored in _tween.
            _tween = new Tween<Vector2>(duration, current, target, new Tween<Vector2>.InterpolationFunction(Interpolation.Lerp), easing);
            _tween.OnUpdate += UpdateTween;

            // Requests Advance calls so the tween gets played each frame.
            NeedsAdvance = true;
        }

        /// <summary>
        /// Snaps if outta bounds.
        /// </summary>
        /// <returns><c>true</c> if snap, <c>false</c> otherwise.</returns>
        public bool SnapIfOuttaBounds()
        {
            // Returns true only when an oversized axis had to be pulled back inside; the else
            // branches reset to 0 without setting snap, so that reset still returns false.
            var snap = false;

            var contentBounds = new Rectangle(content.X, content.Y, content.AnchorBounds.Width, content.AnchorBounds.Height);

            if (scrollVertically)
            {
                // When content is taller than the view, at most one of the two checks can fire,
                // since the top cannot be below the view top while the bottom is above the view
                // bottom.
                if (contentBounds.Height > AnchorBounds.Height)
                {
                    if (contentBounds.Top > AnchorBounds.Top)
                    {
                        // e.g. view height 100, content height 300 at Y=20: top 20 > 0, so Y drops
                        // by 20 to 0.
                        content.Y -= contentBounds.Top - AnchorBounds.Top;
                        snap = true;
                    }

                    if (contentBounds.Bottom < AnchorBounds.Bottom)
                    {
                        // e.g. the same content at Y=-250 has bottom 50 < 100, so Y rises by 50 to
                        // -200.
                        content.Y += AnchorBounds.Bottom - contentBounds.Bottom;
                        snap = true;
                    }
                }
                else
                {
                    // Content that fits vertically is pinned to the top.
                    content.Y = 0;
                }
            }

            if (scrollHorizontally)
            {
                // Same clamping as the vertical axis, using left and right edges.
                if (contentBounds.Width > AnchorBounds.Width)
                {
                    if (contentBounds.Left > AnchorBounds.Left)
                    {
                        content.X -= contentBounds.Left - AnchorBounds.Left;
                        snap = true;
                    }

                    if (contentBounds.Right < AnchorBounds.Right)
                    {
                        content.X += AnchorBounds.Right - contentBounds.Right;
                        snap = true;
                    }
                }
                else
                {
                    // Content that fits horizontally is pinned to the left.
                    content.X = 0;
                }
            }

            return snap;
        }

        /// <summary>
        /// Advances the specified dt.
        /// </summary>
        /// <param name="dt">The dt.</param>
        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);

            // Kept true while a tween exists; it is cleared only on the frame when Play returns
            // false, after which _tween is dropped.
            NeedsAdvance = true;

            if (_tween != null && !_tween.Play(dt, false))
            {
                _tween = null;
                NeedsAdvance = false;
            }
        }

        /// <summary>
        /// Updates the tween.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="progress">The progress.</param>
        private void UpdateTween(Vector2 value, float progress)
        {
            // Routing through MoveTo means tween positions respect locked axes, get clamped and
            // raise onChange.
            MoveTo(value);
        }

        /// <summary>
        /// Called when [added].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnAdded(object sender, EventArgs e)
        {
            // Only TouchBegin and TouchEnd are on this control; move and release tracking is added
            // on the stage during a drag.
            TouchBegin += OnTouchBegin;
            TouchEnd += OnTouchEnd;
        }

        /// <summary>
        /// Called when [removed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnRemoved(object sender, EventArgs e)
        {
            // Detaches the singleton ticker and the stage handlers so neither keeps moving content
            // of a control that has left the stage.
            StopThrowEffect();

            if (Stage != null)
            {
                Stage.TouchMove -= OnStageTouchMove;
                Stage.CaptureTouchEnd -= OnStageTouchEnd;
            }

            TouchBegin -= OnTouchBegin;
            TouchEnd -= OnTouchEnd; ;
        }

        /// <summary>
        /// Called when [touch begin].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="touchEvent">The <see cref="TouchEventArgs"/> instance containing the event data.</param>
        private void OnTouchBegin(object sender, TouchEventArgs touchEvent)
        {
            // take control from tween
            _tween = null;
            // A touch takes over from any centering tween, so the tween stops being advanced.
            NeedsAdvance = false;

            StopThrowEffect();
            // Zeroing the velocity means a tap with no movement cannot start a throw, because
            // StartThrowEffect needs LengthSq above 1.
            _deltaPos *= 0f;

            var contentBounds = new Rectangle(content.X, content.Y, content.AnchorBounds.Width, content.AnchorBounds.Height);

            // Both reference points start at the touch-down position, so the first move applies
            // only the movement since touch-down.
            _lastPos = touchEvent.StagePos;

            _startingPoint.X = touchEvent.StagePos.X;
            _startingPoint.Y = touchEvent.StagePos.Y;

            StartDragging();
        }

        /// <summary>
        /// Called when [touch end].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="touchEvent">The <see cref="TouchEventArgs"/> instance containing the event data.</param>
        private void OnTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            // The throw uses _deltaPos left by the last stage move, not anything measured here.
            _lastPos = touchEvent.StagePos;

            StartThrowEffect();
        }

        /// <summary>
        /// Starts the dragging.
        /// </summary>
        private void StartDragging()
        {
            // Listening on the stage keeps the drag going when the pointer leaves this control;
            // nothing is subscribed if the control has no stage.
            if (Stage != null)
            {
                Stage.TouchMove += OnStageTouchMove;
                Stage.CaptureTouchEnd += OnStageTouchEnd;
            }
        }

        /// <summary>
        /// Stops the dragging.
        /// </summary>
        private void StopDragging()
        {
            if (Stage != null)
            {
                Stage.TouchMove -= OnStageTouchMove;
                Stage.CaptureTouchEnd -= OnStageTouchEnd;
            }
        }

        /// <summary>
        /// Starts the throw effect.
        /// </summary>
        private void StartThrowEffect()
        {
            // Unsubscribing first keeps the tick handler from being attached twice.
            StopThrowEffect();

            // Starts a throw only when the last move was longer than 1 unit.
            if (_deltaPos.LengthSq > 1.0f)
            {
                Ticker.Instance.Tick += ThrowUpdateHandler;
            }
        }

        /// <summary>
        /// Stops the throw effect.
        /// </summary>
        private void StopThrowEffect()
        {
            // Also called from OnTouchBegin and OnRemoved, so a new touch or removal halts any
            // throw in progress.
            Ticker.Instance.Tick -= ThrowUpdateHandler;
        }

        /// <summary>
        /// Throws the update handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ThrowUpdateHandler(object sender, EventArgs e)
        {
            // Each tick moves by the velocity then decays it; with (10,0) and 0.85 the steps are
            // 10, 8.5, 7.225, and the throw stops after 29 ticks when length falls below 0.1.
            MoveBy(_deltaPos);

            // A multiplier of 0 stops the throw after a single step, since the velocity becomes
            // zero.
            _deltaPos *= throwMultiplier;

            if (_deltaPos.LengthSq < 0.01f)
            {
                StopThrowEffect();
            }
        }

        /// <summary>
        /// Shows the or hide bounds.
        /// </summary>
        private void ShowOrHideBounds()
        {
            // Always cleared first so turning the flag off erases the previous fill.
            Graphics.Clear();

            if (showBounds)
            {
                Graphics.BeginFill(Color32.Magenta);
                Graphics.DrawRect(AnchorBounds);
                Graphics.EndFill();
            }
        }

        /// <summary>
        /// Called when [stage touch move].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="touchEvent">The <see cref="TouchEventArgs"/> instance containing the event data.</param>
        private void OnStageTouchMove(object sender, TouchEventArgs touchEvent)
        {
            // Movement since the previous move event, applied as an increment; e.g. start
            // (100,100) then move to (110,95) shifts content by (10,-5), and a later (115,95)
            // shifts it by (5,0).
            var deltaFromStart = new Vector2(touchEvent.StagePos.X - _startingPoint.X, touchEvent.StagePos.Y - _startingPoint.Y);

            MoveBy(deltaFromStart);

            // Saved so that release can turn the last move into throw velocity.
            _deltaPos = touchEvent.StagePos - _lastPos;
            _lastPos = touchEvent.StagePos;

            // Resetting the reference point keeps the next event from re-applying movement already
            // used.
            _startingPoint.X = touchEvent.StagePos.X;
            _startingPoint.Y = touchEvent.StagePos.Y;
        }

        /// <summary>
        /// Called when [stage touch end].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="touchEvent">The <see cref="TouchEventArgs"/> instance containing the event data.</param>
        private void OnStageTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            // Ends only the stage tracking; the throw is started by OnTouchEnd on this control.
            StopDragging();
        }

        /// <summary>
        /// Moves the by.
        /// </summary>
        /// <param name="delta">The delta.</param>
        private void MoveBy(Vector2 delta)
        {
            // Applies only the enabled axes, then clamps and notifies; shared by dragging and the
            // throw ticker.
            if (scrollHorizontally && scrollVertically)
            {
                content.X += delta.X;
                content.Y += delta.Y;
            }
            else if (scrollHorizontally && !scrollVertically)
            {
                content.X += delta.X;
                content.Y += 0;
            }
            else if (!scrollHorizontally && scrollVertically)
            {
                content.X += 0;
                content.Y += delta.Y;
            }
            else
            {
                content.X += 0;
                content.Y += 0;
            }

            SnapIfOuttaBounds();

            onChange?.Invoke();
        }

        // # IFastAccess ------------------------------------------------------------------------------------------------------

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A nonzero level addresses an ancestor class, so the request goes up one step with
            // the level reduced by one; level 0 means members of this class.
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return;
            }

            switch (token)
            {
                case 1:
                    // Tokens 1 to 15 match the numbers in the map built by GetScrollViewFastToken; the two must be
                    // changed together.
                    onChange = (ScrollPaneChange)value;
                    break;
                case 2:
                    _lastPos = (Vector2)value;
                    break;
                case 3:
                    _deltaPos = (Vector2)value;
                    break;
                case 4:
                    _startingPoint = (Vector2)value;
                    break;
                case 5:
                    _tween = (Tween<Vector2>)value;
                    break;
                // Tokens 6 and 7 write the backing fields directly, with no clamp or redraw, while
                // 14 and 15 go through the property setters.
                case 6:
                    _throwMultiplier = (float)value;
                    break;
                case 7:
                    _showBounds = (bool)value;
                    break;
                case 8:
                    _view = (ContainerControl)value;
                    break;
                case 9:
                    content = (Control)value;
                    break;
                case 10:
                    scrollHorizontally = (bool)value;
                    break;
                case 11:
                    scrollVertically = (bool)value;
                    break;
                // Tokens 12 and 13 use the ratio setters, which move the content and raise
                // onChange.
                case 12:
                    positionRatioX = (float)value;
                    break;
                case 13:
                    positionRatioY = (float)value;
                    break;
                case 14:
                    throwMultiplier = (float)value;
                    break;
                case 15:
                    showBounds = (bool)value;
                    break;
                default:
                    // Tokens outside 1..15 at level 0 are rejected.
                    throw new FastAccessException(token);
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            // Same level rule as SetFastValue: each level above zero is passed up one ancestor.
            if (level != 0)
                return base.GetFastValueAtLevel(token, level - 1);

            switch (token)
            {
                case 1:
                    return onChange;
                case 2:
                    return _lastPos;
                case 3:
                    return _deltaPos;
                case 4:
                    return _startingPoint;
                case 5:
                    return _tween;
                case 6:
                    return _throwMultiplier;
                case 7:
                    return _showBounds;
                case 8:
                    return _view;
                case 9:
                    return content;
                case 10:
                    return scrollHorizontally;
                case 11:
                    return scrollVertically;
                case 12:
                    // Ratios are computed from current geometry on each read rather than stored.
                    return positionRatioX;
                case 13:
                    return positionRatioY;
                case 14:
                    return throwMultiplier;
                case 15:
                    return showBounds;

                default:
                    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Synchronized on a static method locks the type, so concurrent first calls build the map
        /// only once.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetScrollViewFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new Dictionary<FastTokenKey, int>(15)
                {
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ScrollView", "onChange")] = 1,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ScrollView", "_lastPos")] = 2,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ScrollView", "_deltaPos")] = 3,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ScrollView", "_startingPoint")] = 4,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ScrollView", "_tween")] = 5,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ScrollView", "_throwMultiplier")] = 6,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ScrollView", "_showBounds")] = 7,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ScrollView", "_view")] = 8,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ScrollView", "content")] = 9,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ScrollView", "scrollHorizontally")] = 10,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ScrollView", "scrollVertically")] = 11,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ScrollView", "positionRatioX")] = 12,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ScrollView", "positionRatioY")] = 13,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ScrollView", "throwMultiplier")] = 14,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ScrollView", "showBounds")] = 15
                };
            }

            int token;
            // Unknown names go to Control's resolver with level+1; found names get the level
            // packed into bits 24 and up, e.g. level 1 and token 9 give 16777225.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = Control.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                token = (level << 24) | token;

            return token;
        }
    }
}
