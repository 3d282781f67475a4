/*
 * Builds a sliding panel whose content and toggle button share one inner container, which is
 * shifted along one axis to hide or show the content. A normalized position of 0 means fully shown
 * and 1 means fully hidden. Open, Close and the button's click each start a Tween from the current
 * position toward the target, and Advance plays that tween each frame, calling UpdatePosition to
 * move the container. Resize and the offset setters re-run AlignButton so the button stays on the
 * side given by the direction. The static token map and the two IFastAccess methods read and write
 * members by numbered token, handing other tokens to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Aspects;
using Game;
using Game.Motion;

namespace UserInterface.Widgets
{
    public class TogglePanel : Control, IFastAccess
    {
        /// <summary>
        /// Direction to show the panel.
        /// </summary>
        public enum Direction
        {
            /// <summary>
            /// Left places the button left of the panel and slides the container right by its width
            /// when hiding; Right, Up and Down mirror this on their own side and axis, as traced in
            /// AlignButton and UpdatePosition.
            /// </summary>
            Left,
            Right,
            Up,
            Down
        }

        /// For specify button relative position from control.
        public float XButtonOffset { get { return _xButtonOffset; } set { _xButtonOffset = value; AlignButton(); } }
        /// <summary>
        /// Setting either offset moves the button at once through AlignButton; the offsets are
        /// added after the direction-based placement, so 0 keeps the default spot.
        /// </summary>
        public float YButtonOffset { get { return _yButtonOffset; } set { _yButtonOffset = value; AlignButton(); } }
        private float _xButtonOffset = 0;
        private float _yButtonOffset = 0;

        /// Panel content.
        public ContainerControl Content { get; private set; }

        /// Button that toggle.
        public FancyButton ToggleButton { get; private set; }

        /// <summary>
        /// Callback function type of panel opening.
        /// </summary>
        /// <param name="panel">Panel instance</param>
        public delegate void PanelOpen(TogglePanel panel);
        /// <summary>
        /// Raised when an opening starts: by Open after IsOpened is set, and by a button click
        /// before IsOpened flips, so a handler reached from a click still sees IsOpened as false.
        /// </summary>
        public PanelOpen OnOpen;

        /// <summary>
        /// Callback function type of panel changing.
        /// </summary>
        /// <param name="isOpen">Current open state</param>
        public delegate void ChangeState(bool isOpen);
        /// <summary>
        /// Raised with the new value after each state change from Open, Close or a click; Open and
        /// Close on an already matching state return before reaching it.
        /// </summary>
        public ChangeState OnChangeState;

        /// Is Panel currently opened
        public bool IsOpened { get; private set; }

        /// <summary>
        /// Holds both Content and ToggleButton, so UpdatePosition moves them together while the
        /// panel itself stays in place.
        /// </summary>
        private ContainerControl _container;
        private Direction _direction;
        private TimeSpan _toggleDuration;

        /// <summary>
        /// Current slide position written by UpdatePosition, 0 shown and 1 hidden. New tweens start
        /// from it, so reversing mid-slide continues from where the container is.
        /// </summary>
        private float _normalizedValue;
        /// <summary>
        /// The running slide, or null once Advance sees it finish. Only this instance is played, so
        /// replacing it stops the earlier one.
        /// </summary>
        private Tween<float> _transition;

        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <param name="width">Panel width</param>
        /// <param name="height">Panel height</param>
        /// <param name="toggleButton">Button to open and close panel</param>
        /// <param name="direction">Toggle Direction</param>
        /// <param name="toggleDuration">Duration in seconds of opening/closing animation</param>
        public TogglePanel(float width, float height, FancyButton toggleButton, Direction direction, float toggleDuration = 0.3f)
        {
            // Panel, container and content share the same size; Resize keeps all three in step.
            AnchorBounds = new Rectangle(0, 0, width, height);

            _container = new ContainerControl();
            _container.AnchorBounds = new Rectangle(0, 0, width, height);
            AddChild(_container);


            Content = new ContainerControl();
            Content.AnchorBounds = new Rectangle(0, 0, width, height);
            _container.AddChild(Content);

            ToggleButton = toggleButton;
            _container.AddChild(ToggleButton);

            _direction = direction;
            _toggleDuration = TimeSpan.FromSeconds(toggleDuration);

            // Needs ToggleButton and _direction set above, since both feed the placement.
            AlignButton();

            ToggleButton.onClick += OnToggle;

            // Starts hidden: value 1 pushes the container a full width or height out, matching
            // IsOpened's default of false.
            UpdatePosition(1, 0);
        }

        /// <summary>
        /// Resize Control. Use this method instead of AnchorBounds, AnchorWidth or AnchorHeight
        /// </summary>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        public void Resize(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            _container.AnchorBounds = new Rectangle(0, 0, width, height);
            Content.AnchorBounds = new Rectangle(0, 0, width, height);

            AlignButton();
            // Re-applies the current position against the new size; a running tween keeps its
            // normalized from and to values, so it carries on at the new size.
            UpdatePosition(_normalizedValue, 0);
        }

        /// <summary>
        /// Align button with position based on toggle direction
        /// </summary>
        private void AlignButton()
        {
            // Buttons on Left or Right are centered vertically on the panel, on Up or Down
            // horizontally, then shifted by the offsets. For Left with a panel 200 high and a
            // button 50 high, Y = (200 - 50) / 2 + offset = 75 + offset and X = -buttonWidth +
            // offset, just outside the left edge.
            switch (_direction)
            {
                case Direction.Left:
                    ToggleButton.X = -ToggleButton.AnchorBounds.Width + _xButtonOffset;
                    ToggleButton.Y = (AnchorBounds.Height - ToggleButton.AnchorBounds.Height) / 2 + _yButtonOffset;
                    break;
                case Direction.Right:
                    ToggleButton.X = AnchorBounds.Width + _xButtonOffset;
                    ToggleButton.Y = (AnchorBounds.Height - ToggleButton.AnchorBounds.Height) / 2 + _yButtonOffset;
                    break;
                case Direction.Up:
                    ToggleButton.X = (AnchorBounds.Width - ToggleButton.AnchorBounds.Width) / 2 + _xButtonOffset;
                    ToggleButton.Y = -ToggleButton.AnchorBounds.Height + _yButtonOffset;
                    break;
                case Direction.Down:
                    ToggleButton.X = (AnchorBounds.Width - ToggleButton.AnchorBounds.Width) / 2 + _xButtonOffset;
                    ToggleButton.Y = AnchorBounds.Height + _yButtonOffset;
                    break;
            }
        }

        /// <summary>
        /// Advance Control
        /// </summary>
        /// <param name="dt">delta time variation</param>
        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);

            // NeedsAdvance is raised on each call and lowered only on the frame the tween's Play
            // returns false, when the tween is also dropped.
            NeedsAdvance = true;

            if (_transition != null)
            {
                if (!_transition.Play(dt))
                {
                    _transition = null;
                    NeedsAdvance = false;
                }
            }
        }

        /// <summary>
        /// Show Panel
        /// </summary>
        public void Open()
        {
            // Repeated calls while open do nothing, so callbacks fire once per state change.
            if (IsOpened)
                return;
            IsOpened = true;

            NeedsAdvance = true;
            // Tweens the normalized position toward 0 (shown) over the toggle duration with a
            // quadratic ease in and out; each update goes to UpdatePosition.
            _transition = new Tween<float>(_toggleDuration, _normalizedValue, 0, Interpolation.Lerp, Easing.Quadratic.EaseInOut);
            _transition.OnUpdate += UpdatePosition;

            OnChangeState?.Invoke(IsOpened);
            OnOpen?.Invoke(this);
        }

        /// <summary>
        /// Close Panel
        /// </summary>
        public void Close()
        {
            if (!IsOpened)
                return;
            IsOpened = false;

            NeedsAdvance = true;
            // Same tween as Open but toward 1, the hidden position; OnOpen is not raised here.
            _transition = new Tween<float>(_toggleDuration, _normalizedValue, 1, Interpolation.Lerp, Easing.Quadratic.EaseInOut);
            _transition.OnUpdate += UpdatePosition;

            OnChangeState?.Invoke(IsOpened);
        }

        /// <summary>
        /// Click handler: picks the target from the state before flipping it, so an open panel
        /// slides to 1 and a closed one slides to 0 after raising OnOpen.
        /// </summary>
        private void OnToggle()
        {
            NeedsAdvance = true;
            if (IsOpened)
                _transition = new Tween<float>(_toggleDuration, _normalizedValue, 1, Interpolation.Lerp, Easing.Quadratic.EaseInOut);
            else
            {
                OnOpen?.Invoke(this);
                _transition = new Tween<float>(_toggleDuration, _normalizedValue, 0, Interpolation.Lerp, Easing.Quadratic.EaseInOut);
            }
            IsOpened = !IsOpened;

            _transition.OnUpdate += UpdatePosition;

            OnChangeState?.Invoke(IsOpened);
        }

        /// <summary>
        /// Stores the value and moves the container along the direction's axis by that share of its
        /// own size; progress is ignored. For Left with width 300 and a button 40 wide, value 1
        /// puts the container at X = 300, the content spans 300 to 600 and the button at local -40
        /// lands at 260, inside the panel's right edge; value 0 puts everything back at the origin.
        /// </summary>
        private void UpdatePosition(float value, float progress)
        {
            _normalizedValue = value;
            switch (_direction)
            {
                case Direction.Left:
                    _container.X = _container.AnchorBounds.Width * value;
                    break;
                case Direction.Right:
                    _container.X = -_container.AnchorBounds.Width * value;
                    break;
                case Direction.Up:
                    _container.Y = _container.AnchorBounds.Height * value;
                    break;
                case Direction.Down:
                    _container.Y = -_container.AnchorBounds.Height * value;
                    break;
            }
        }

        /// <summary>
        /// Token map for this class, built once on the first lookup.
        /// </summary>
        [FastAccess(NoChange = true)]
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Synchronized makes concurrent callers wait, so the map is built only once. A key found
        /// here yields its token with the level stored in bits 24 and up: token 9 at level 1 gives
        /// 9 | (1 &lt;&lt; 24) = 16777225. Unknown keys go to the Control lookup with level + 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static new int GetTogglePanelFastToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(14)
                {
                    [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TogglePanel", "OnOpen")] = 1,
                    [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TogglePanel", "OnChangeState")] = 2,
                    [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TogglePanel", "_xButtonOffset")] = 3,
                    [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TogglePanel", "_yButtonOffset")] = 4,
                    [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TogglePanel", "_container")] = 5,
                    [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TogglePanel", "_direction")] = 6,
                    [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TogglePanel", "_toggleDuration")] = 7,
                    [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TogglePanel", "_normalizedValue")] = 8,
                    [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TogglePanel", "_transition")] = 9,
                    [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TogglePanel", "XButtonOffset")] = 10,
                    [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TogglePanel", "YButtonOffset")] = 11,
                    [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TogglePanel", "Content")] = 12,
                    [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TogglePanel", "ToggleButton")] = 13,
                    [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TogglePanel", "IsOpened")] = 14,
                };
            }
            int returnValue;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out returnValue))
            {
                returnValue = Ixtarex.Engine.UI.Controls.Control.GetFastTokenAtLevel(fastTokenKey, level + 1);
            }
            else
            {
                returnValue |= level << 24;
            }
            return returnValue;
        }

        /// <summary>
        /// A nonzero level passes the write to the base class with one level fewer. Tokens 3 and 4
        /// write the offset fields without moving the button, while 10 and 11 go through the
        /// properties and re-align it; token 14 sets IsOpened without starting any tween or
        /// callback.
        /// </summary>
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                this.SetFastValueAtLevel(token, level - 1, value);
            }
            else
            {
                switch (token)
                {
                    case 1:
                        this.OnOpen = (global::UserInterface.Widgets.TogglePanel.PanelOpen)value;
                        break;
                    case 2:
                        this.OnChangeState = (global::UserInterface.Widgets.TogglePanel.ChangeState)value;
                        break;
                    case 3:
                        this._xButtonOffset = (System.Single)value;
                        break;
                    case 4:
                        this._yButtonOffset = (System.Single)value;
                        break;
                    case 5:
                        this._container = (global::Ixtarex.Engine.UI.Controls.ContainerControl)value;
                        break;
                    case 6:
                        this._direction = (global::UserInterface.Widgets.TogglePanel.Direction)value;
                        break;
                    case 7:
                        this._toggleDuration = (System.TimeSpan)value;
                        break;
                    case 8:
                        this._normalizedValue = (System.Single)value;
                        break;
                    case 9:
                        this._transition = (global::Game.Motion.Tween<System.Single>)value;
                        break;
                    case 10:
                        this.XButtonOffset = (System.Single)value;
                        break;
                    case 11:
                        this.YButtonOffset = (System.Single)value;
                        break;
                    case 12:
                        this.Content = (global::Ixtarex.Engine.UI.Controls.ContainerControl)value;
                        break;
                    case 13:
                        this.ToggleButton = (global::UserInterface.Widgets.FancyButton)value;
                        break;
                    case 14:
                        this.IsOpened = (System.Boolean)value;
                        break;
                    default:
                        // Any token outside 1 to 14 at this level throws.
                        throw new Ixtarex.Aspects.FastAccessException(token);
                }
            }
        }

        /// <summary>
        /// Mirrors SetFastValue for reads: a nonzero level reads from the base class, level 0
        /// returns the member for the token, with value types boxed.
        /// </summary>
        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
            {
                return this.GetFastValueAtLevel(token, level - 1);
            }
            else
            {
                switch (token)
                {
                    case 1:
                        return this.OnOpen;
                    case 2:
                        return this.OnChangeState;
                    case 3:
                        return this._xButtonOffset;
                    case 4:
                        return this._yButtonOffset;
                    case 5:
                        return this._container;
                    case 6:
                        return this._direction;
                    case 7:
                        return this._toggleDuration;
                    case 8:
                        return this._normalizedValue;
                    case 9:
                        return this._transition;
                    case 10:
                        return this.XButtonOffset;
                    case 11:
                        return this.YButtonOffset;
                    case 12:
                        return this.Content;
                    case 13:
                        return this.ToggleButton;
                    case 14:
                        return this.IsOpened;
                    default:
                        throw new Ixtarex.Aspects.FastAccessException(token);
                }
            }
        }

    } // class TogglePanel
} // namespace UserInterface.Widgets
