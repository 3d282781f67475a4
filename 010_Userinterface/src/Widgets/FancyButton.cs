/*
 * A touch button that swaps between released, pressed and disabled visuals and calls a click
 * delegate. The sized constructor builds an enlarged hit area, a center-pivoted content container
 * with background, state and extra layers, and an optional scale-up/scale-down tap clip. The
 * parameterless constructor relies on the public state and container properties instead and shows
 * the released visual once the button is on the stage. Touch begin shows pressed, while end and
 * out show released. A tap fires onClick either at once or when the tap clip, driven by Advance,
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game.Motion;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Utilities;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;
using static Ixtarex.Engine.UI.Animation.Tween;

namespace UserInterface.Widgets
{
    /// <summary>
    /// Helper base class for managing both custom button sprites and button click delagates.
    /// The prefered way to define an interactive button is the following:
    /// Create display objects for the possible button states, i.e. "RELEASED", "PRESSED" and "DISABLED".
    /// then compose a nice usable button with exactly these visuals like so:
    /// var button = new FancyButton(200, 100, new RectangleSprite(200, 100, Color.White),
    ///							 new RectangleSprite(200, 100, Color.CornflowerBlue),
    ///							 new RectangleSprite(200, 100, 0x101010),
    ///							 15f	//<--15 pixel overlapping into all directions for easier touch handling
    ///							 );
    /// </summary>
    public class FancyButton : AnimatedButton, IFastAccess
    {
        /// <summary>
        /// Backing field for interactable. Only the property setter also updates visuals and
        /// animations. Fast-access token 2 writes the field directly.
        /// </summary>
        private bool _interactable = true;
        public float TutoOffet = 0;

        public ContainerControl additionalContent { get; private set; }

        public ContainerControl backgroundContent { get; private set; }
        /// <summary>
        /// Every write runs SetInteractability, even when the value is unchanged. Each write
        /// therefore resets the pressed flag, the shown visual and the animations.
        /// </summary>
        public bool interactable { get { return _interactable; } set { SetInteractability(value); } }

        public delegate void OnClick();

        public float AnimAmplitude = 1.0f;

        [System.ComponentModel.Category("Sprites")]
        public DisplayObject ReleasedState { get; set; }

        [System.ComponentModel.Category("Sprites")]
        public DisplayObject PressedState { get; set; }

        [System.ComponentModel.Category("Sprites")]
        public DisplayObject DisabledState { get; set; }

        /// <summary>
        /// With the defaults the content scales from 1 to 1.1 in 0.04 s, then back to 1 in 0.04 s.
        /// A tap's click therefore arrives about 0.08 s after the tap.
        /// </summary>
        public class TapAnimationParams
        {
            public EaseDelegate scaleUpEasing = Quadratic.EaseOut;
            public EaseDelegate scaleDownEasing = Quadratic.EaseIn;

            public TimeSpan scaleUpDuration = TimeSpan.FromSeconds(0.04);
            public TimeSpan scaleDownDuration = TimeSpan.FromSeconds(0.04);

            public float scale = 1.1f;
        }

        /// <summary>
        /// With no tap clip, OnTouchTap calls this directly. Otherwise InvokeClick calls it when
        /// the clip's scale-down finishes.
        /// </summary>
        public OnClick onClick;

        ContainerControl _content;
        ContainerControl _statesContainer;
        /// <summary>
        /// True from a touch begin until the matching end or out. OnTouchEnd restores the released
        /// visual only while this is set.
        /// </summary>
        bool _touchhBegin = false;
        [System.ComponentModel.Category("Sprites")]
        public ContainerControl StateContainer { get; set; }

        [System.ComponentModel.Category("Sprites")]
        public TextBase Label { get; set; }

        /// <summary>
        /// These accessors prefer the public properties and fall back to the objects the sized
        /// constructor created, so the button can be set up either way.
        /// </summary>
        public ContainerControl StatesContainer => StateContainer ?? _statesContainer;
        public ClipSequence TapClip { get { return _tapClip; } set { _tapClip = value; } }
        public DisplayObject Released => ReleasedState ?? _released;
        public DisplayObject Pressed => PressedState ?? _pressed;
        public DisplayObject Disabled => DisabledState ?? _disabled;

        ClipSequence _tapClip;

        DisplayObject _released;
        DisplayObject _pressed;
        DisplayObject _disabled;

        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Creates no containers or visuals itself. They come from the public properties, and Init
        /// shows Released once the button reaches the stage.
        /// </summary>
        public FancyButton()
        {
            TouchTap += OnTouchTap;
            TouchEnd += OnTouchEnd;
            TouchBegin += OnTouchBegin;
            TouchOut += OnTouchOut;
            AddedToStage += Init;
        }

        void Init(object sender, EventArgs e)
        {
            // Unsubscribes first, so adding the button to the stage again does not reset its
            // visual again.
            AddedToStage -= Init;
            SetState(Released);
        }

        public FancyButton(float width, float height, DisplayObject released, DisplayObject pressed, DisplayObject disabled, float hitOvershoot = 0, TapAnimationParams tapAnimation = null)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);
            // Grows the touch area by hitOvershoot on every side. For example, 200 × 100 with an
            // overshoot of 15 gives (−15, −15, 230, 130).
            HitRect = new Rectangle(-hitOvershoot, -hitOvershoot, width + hitOvershoot * 2, height + hitOvershoot * 2);
            // A rectangle covering the whole enlarged hit area at near-zero alpha, so it draws
            // nothing visible.
            var rect = new RectangleSprite(HitRect, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1, -1, -1);
            rect.Alpha = 0.000001f;
            AddChild(rect);

            if (tapAnimation != null)
            {
                // One tween goes from 1 to the target scale and the other comes back. Both send
                // each value to OnTapClipUpdate, and the click fires only when the scale-down
                // ends.
                Tween<float> scaleUp = new Tween<float>(tapAnimation.scaleUpDuration, 1, tapAnimation.scale, Interpolation.Lerp, tapAnimation.scaleUpEasing);
                Tween<float> scaleDown = new Tween<float>(tapAnimation.scaleDownDuration, tapAnimation.scale, 1, Interpolation.Lerp, tapAnimation.scaleDownEasing);

                _tapClip = new ClipSequence();
                _tapClip.Append(scaleUp);
                _tapClip.Append(scaleDown);

                scaleUp.OnUpdate += OnTapClipUpdate;
                scaleDown.OnUpdate += OnTapClipUpdate;
                scaleDown.OnFinish += InvokeClick;
            }

            _content = new ContainerControl();
            _content.AnchorBounds = new Rectangle(0, 0, width, height);
            // A center pivot makes the tap scaling grow and shrink around the middle of the
            // button.
            _content.Pivot = new Vector2(width / 2.0f, height / 2.0f);
            AddChild(_content);

            backgroundContent = new ContainerControl();
            backgroundContent.AnchorBounds = new Rectangle(0, 0, width, height);
            // The layers are added to _content in the order background, states, additional
            // content, which fixes their stacking order.
            _content.AddChild(backgroundContent);

            _statesContainer = new ContainerControl();
            _statesContainer.AnchorBounds = new Rectangle(0, 0, width, height);
            _content.AddChild(_statesContainer);

            additionalContent = new ContainerControl();
            additionalContent.AnchorBounds = new Rectangle(0, 0, width, height);
            _content.AddChild(additionalContent);

            _released = released;
            _pressed = pressed;
            _disabled = disabled;

            // All three visuals stay in the states container. SetState only switches which of its
            // children is visible.
            _statesContainer.AddChild(_released);
            _statesContainer.AddChild(_pressed);
            _statesContainer.AddChild(_disabled);

            SetState(_released);

            // Unlike the parameterless constructor, this one adds no AddedToStage hook, because
            // the released visual is already shown above.
            TouchTap += OnTouchTap;
            TouchEnd += OnTouchEnd;
            TouchBegin += OnTouchBegin;
            TouchOut += OnTouchOut;
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);

            //animation stuff for tap clip only
            NeedsAdvance = true;
            if (_tapClip != null)
            {
                if (!_tapClip.Play(dt, false))
                {
                    //animation done, we don't need to advance anymore.
                    NeedsAdvance = false;
                }
            }
        }

        void OnTapClipUpdate(float value, float progress)
        {
            // Applies the tweened value to both axes of _content only. The hit rectangle and the
            // transparent rectangle are direct children of the button, so they keep their size.
            _content.ScaleX = _content.ScaleY = value;
        }

        public void InvokeClick()
        {
            // The delegate is copied to a local before the null check, so the call uses the same
            // instance that was checked.
            var handler = onClick;
            if (handler != null)
            {
                handler();
            }
        }

        protected virtual void SetInteractability(bool value)
        {
            // Clears the pressed flag, so a touch end that arrives after this change does not
            // switch the visual back to released.
            _touchhBegin = false;
            _interactable = value;
            SetState(_interactable ? Released : Disabled);
            if (_interactable)
            {
                PlayIdleAnim();
            }
            else
            {
                KillAllAnim();
            }
        }

        void SetState(DisplayObject visuals)
        {
            // Hides every child of the states container, then shows only the given visuals at (0,
            // 0). A null argument leaves everything hidden, and visuals outside the container are
            // still made visible.
            if (StatesContainer != null)
            {
                foreach (var child in StatesContainer.Children)
                {
                    child.Visible = false;
                }
            }

            if (visuals != null)
            {
                visuals.Visible = true;
                visuals.X = 0;
                visuals.Y = 0;
            }
        }

        protected virtual void OnTouchTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            // While not interactable, none of the touch handlers change the visual, so Disabled
            // stays shown.
            if (!interactable)
                return;
            if (_tapClip != null)
            {
                // Restarts the clip from the beginning and requests advances. onClick is called
                // later by the clip's finish handler, not here.
                _tapClip.Seek(0);
                NeedsAdvance = true;
            }
            else
            {
                // Without a clip, the AnimatedButton tap animation starts and the click fires in
                // this same call.
                PlayTapAnim();
                if (onClick != null)
                {
                    onClick();
                }
            }
        }

        void OnTouchEnd(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            if (!interactable)
                return;
            // Ignores an end with no matching begin, for example after TouchOut has already
            // restored the released visual.
            if (!_touchhBegin)
                return;
            _touchhBegin = false;
            SetState(Released);
        }

        void OnTouchBegin(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            if (!interactable)
                return;
            _touchhBegin = true;
            PlayPressAnim();
            SetState(Pressed);
        }

        protected void OnTouchOut(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            if (!interactable)
                return;
            // Cancels the press. The flag is cleared so the later touch end is ignored, and the
            // release animation plays here, which OnTouchEnd does not do.
            _touchhBegin = false;
            SetState(Released);
            PlayReleaseAnim();
        }

        public void UnloadImages()
        {
            // Only states that are DisplayObjectContainers get unloaded. The as cast gives null
            // for other types, and UnloadState skips null.
            if (Released != null)
            {
                UnloadState(Released as DisplayObjectContainer);
            }
            if (Pressed != null)
            {
                UnloadState(Pressed as DisplayObjectContainer);
            }
            if (Disabled != null)
            {
                UnloadState(Disabled as DisplayObjectContainer);
            }
        }

        void UnloadState(DisplayObjectContainer container)
        {
            if (container != null)
            {
                MenuUtils.UnloadImages(container);
            }
        }

        #region IFastAccess implementation

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Same level scheme as the other IFastAccess members. At level 0 the token picks one
            // member from the map below.
            if (level != 0)
                base.SetFastValueAtLevel(token, level - 1, value);
            else
                switch (token)
                {
                    // Tokens 20 and 22–24 name get-only fallback properties, so writes to them are
                    // accepted and ignored.
                    case 20:
                    case 22:
                    case 23:
                    case 24:
                        break;
                    case 1:
                        onClick = (OnClick)value;
                        break;
                    case 2:
                        _interactable = (bool)value;
                        break;
                    case 3:
                        _content = (ContainerControl)value;
                        break;
                    case 4:
                        _statesContainer = (ContainerControl)value;
                        break;
                    case 5:
                        _tapClip = (ClipSequence)value;
                        break;
                    case 6:
                        _released = (DisplayObject)value;
                        break;
                    case 7:
                        _pressed = (DisplayObject)value;
                        break;
                    case 8:
                        _disabled = (DisplayObject)value;
                        break;
                    case 9:
                        TutoOffet = (float)value;
                        break;
                    case 10:
                        AnimAmplitude = (float)value;
                        break;
                    case 11:
                        _touchhBegin = (bool)value;
                        break;
                    case 12:
                        additionalContent = (ContainerControl)value;
                        break;
                    case 13:
                        backgroundContent = (ContainerControl)value;
                        break;
                    // Unlike token 2, which writes the field directly, token 14 goes through the
                    // property and so also resets visuals and animations.
                    case 14:
                        interactable = (bool)value;
                        break;
                    case 15:
                        ReleasedState = (DisplayObject)value;
                        break;
                    case 16:
                        PressedState = (DisplayObject)value;
                        break;
                    case 17:
                        DisabledState = (DisplayObject)value;
                        break;
                    case 18:
                        StateContainer = (ContainerControl)value;
                        break;
                    case 19:
                        Label = (TextBase)value;
                        break;
                    case 21:
                        TapClip = (ClipSequence)value;
                        break;
                    default:
                        throw (new FastAccessException(token));
                }
        }

        /// <summary>
        /// Tokens 20 and 22–24 return the fallback values, for example ReleasedState if it is set
        /// and _released otherwise.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
                return base.GetFastValueAtLevel(token, level - 1);
            else
                switch (token)
                {
                    case 1:
                        return onClick;
                    case 2:
                        return _interactable;
                    case 3:
                        return _content;
                    case 4:
                        return _statesContainer;
                    case 5:
                        return _tapClip;
                    case 6:
                        return _released;
                    case 7:
                        return _pressed;
                    case 8:
                        return _disabled;
                    case 9:
                        return TutoOffet;
                    case 10:
                        return AnimAmplitude;
                    case 11:
                        return _touchhBegin;
                    case 12:
                        return additionalContent;
                    case 13:
                        return backgroundContent;
                    case 14:
                        return interactable;
                    case 15:
                        return ReleasedState;
                    case 16:
                        return PressedState;
                    case 17:
                        return DisabledState;
                    case 18:
                        return StateContainer;
                    case 19:
                        return Label;
                    case 20:
                        return StatesContainer;
                    case 21:
                        return TapClip;
                    case 22:
                        return Released;
                    case 23:
                        return Pressed;
                    case 24:
                        return Disabled;
                    default:
                        throw (new FastAccessException(token));
                }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetFancyButtonFastToken(FastTokenKey fastTokenKey, int level)
        {
            // Built once under the type lock, with capacity for its 24 entries, whose tokens match
            // the Set/Get switches above. A hit returns token | (level << 24), so Label (19) at
            // level 0 is just 19. A miss asks AnimatedButton, with level + 1.
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(24)
                {
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "onClick")] = 1,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "_interactable")] = 2,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "_content")] = 3,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "_statesContainer")] = 4,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "_tapClip")] = 5,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "_released")] = 6,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "_pressed")] = 7,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "_disabled")] = 8,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "TutoOffet")] = 9,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "AnimAmplitude")] = 10,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "_touchhBegin")] = 11,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "additionalContent")] = 12,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "backgroundContent")] = 13,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "interactable")] = 14,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "ReleasedState")] = 15,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "PressedState")] = 16,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "DisabledState")] = 17,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "StateContainer")] = 18,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "Label")] = 19,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "StatesContainer")] = 20,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "TapClip")] = 21,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "Released")] = 22,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "Pressed")] = 23,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.FancyButton", "Disabled")] = 24
                };
            int value;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out value))
                return AnimatedButton.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                return value | (level << 24);
        }

        #endregion IFastAccess implementation
    }
}
