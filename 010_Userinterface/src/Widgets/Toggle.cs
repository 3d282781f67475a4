/*
 * Implements a two-state toggle button by swapping one of four supplied display containers (on,
 * off, pressed and disabled) into a single visuals slot. Another container, which ignores input,
 * sits on top for extra decorations. A touch begin marks a press, and a touch end that follows it
 * flips the value through SetValue with fromInput set, which raises onValueChanged before the
 * release animation plays. A touch out cancels the press without changing the value. The handlers
 * share _isOn, _interactable and _touchBegan, and setting interactable false shows the disabled
 * visuals and stops all animations.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;

namespace UserInterface.Widgets
{
    public class Toggle : AnimatedButton, IFastAccess
    {
        /// <summary>
        /// SetVisuals removes child 0 before adding, so this container holds the current state
        /// container as its only child.
        /// </summary>
        private ContainerControl _visualsContainer;
        /// <summary>
        /// This container is added after the visuals container, and it has mouse input turned off
        /// on itself and its children, so decorations placed here do not receive touches.
        /// </summary>
        private ContainerControl _additionalVisualContainer;
        
        private DisplayObjectContainer _on;
        private DisplayObjectContainer _off;
        private DisplayObjectContainer _pressed;
        private DisplayObjectContainer _disabled;
        
        public OnValueChanged onValueChanged;
        
        /// <summary>
        /// When true, SetVisuals moves each state container it inserts to X and Y 0 inside the
        /// slot.
        /// </summary>
        public bool AlignVisuals = true;
        
        public delegate void OnValueChanged(bool isOn);

        /// <summary>
        /// The setter always goes through the virtual SetInteractability, so assigning the current
        /// value again still reapplies the visuals and restarts the animation.
        /// </summary>
        public bool interactable
        {
            get => _interactable;
            set => SetInteractability(value);
        }
        
        public bool isOn
        {
            get => _isOn;
            // Assigning from code calls SetValue with fromInput false, so the on or idle animation
            // plays.
            set => SetValue(value);
        }
        
        public DisplayObject Off => _off;
        
        public ContainerControl AdditionalVisualContainer => _additionalVisualContainer;
        
        private bool _interactable = true;
        private bool _isOn = false;
        /// <summary>
        /// OnTouchBegin sets this flag, and the end and out handlers clear it, so a touch end only
        /// toggles the value after a begin that was not cancelled.
        /// </summary>
        private bool _touchBegan = false;


        public Toggle(float width, float height, 
            DisplayObjectContainer on, 
            DisplayObjectContainer off, 
            DisplayObjectContainer pressed, 
            DisplayObjectContainer disabled,
            float hitOvershoot = 0f)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);
            // The hit area grows by hitOvershoot on every side; for example, width 100, height 40
            // and overshoot 5 give a rectangle of (-5, -5, 110, 50).
            HitRect = new Rectangle(-hitOvershoot, -hitOvershoot, width + hitOvershoot * 2, height + hitOvershoot * 2);
            
            _visualsContainer = new ContainerControl();
            _visualsContainer.AnchorBounds = new Rectangle(0, 0, width, height);
            AddChild(_visualsContainer);
            
            _additionalVisualContainer = new ContainerControl();
            _additionalVisualContainer.MouseChildren = _additionalVisualContainer.MouseEnabled = false;
            _additionalVisualContainer.AnchorBounds = new Rectangle(0, 0, width, height);
            AddChild(_additionalVisualContainer);

            _on = on;
            _off = off;
            _pressed = pressed;
            _disabled = disabled;
            // _isOn starts false, so the off visuals show first; no animation is started here.
            SetVisuals(_off);

            TouchEnd += OnTouchEnd;
            TouchBegin += OnTouchBegin;
            TouchOut += OnTouchOut;
        }

        /// <summary>
        /// Writes the text into any child named "buttonText" in all four state containers, skipping
        /// a container whose child of that name is missing or is not a Textfield.
        /// </summary>
        public void SetLabel(string text)
        {
            if (_on.GetChildByName("buttonText") is Textfield textfieldOn)
            {
                textfieldOn.Text = text;
            }
            if (_off.GetChildByName("buttonText") is Textfield textfieldOff)
            {
                textfieldOff.Text = text;
            }
            if (_pressed.GetChildByName("buttonText") is Textfield textfieldPressed)
            {
                textfieldPressed.Text = text;
            }
            if (_disabled.GetChildByName("buttonText") is Textfield textfieldDisabled)
            {
                textfieldDisabled.Text = text;
            }
        }

        /// <summary>
        /// Matches a child of any type by name in all four state containers, so an icon stays
        /// consistent whichever state is showing.
        /// </summary>
        public void SetIcoVisibility(string icoName, bool isVisible)
        {
            if (_on.GetChildByName(icoName) is { } visualOn) visualOn.Visible = isVisible;
            if (_off.GetChildByName(icoName) is { } visualOff) visualOff.Visible = isVisible;
            if (_pressed.GetChildByName(icoName) is { } visualPressed) visualPressed.Visible = isVisible;
            if (_disabled.GetChildByName(icoName) is { } visualDisabled) visualDisabled.Visible = isVisible;
        }

        /// <summary>
        /// Re-enabling picks the on or off visuals from _isOn and restarts the matching animation;
        /// disabling shows the disabled visuals and stops animations through the virtual
        /// KillAllAnim.
        /// </summary>
        protected virtual void SetInteractability(bool value)
        {
            _interactable = value;
            if (_interactable)
            {
                SetVisuals(_isOn ? _on : _off);
                if (_isOn)
                {
                    PlayOnAnim();
                }
                else
                {
                    PlayIdleAnim();
                }
            }
            else
            {
                SetVisuals(_disabled);
                KillAllAnim();
            }
        }
        
        /// <summary>
        /// The callback fires only on an actual change; visuals are reapplied whenever interactable.
        /// Input-driven changes skip the state animation because the touch handler plays the
        /// release animation instead.
        /// </summary>
        private void SetValue(bool isOn, bool fromInput = false)
        {
            if (isOn != _isOn)
            {
                _isOn = isOn;
                onValueChanged?.Invoke(_isOn);
            }
            // While disabled, the value still changes and the callback still fires, but the
            // disabled visuals stay until SetInteractability(true) picks the on or off visuals.
            if (!_interactable) return;
            SetVisuals(_isOn ? _on : _off);
            
            if (!fromInput)
            {
                if (_isOn)
                {
                    PlayOnAnim();
                }
                else
                {
                    PlayIdleAnim();
                }
            }
        }

        private void SetVisuals(DisplayObject visuals)
        {
            if (_visualsContainer.NumChildren > 0)
            {
                _visualsContainer.RemoveChildAt(0);
            }
            _visualsContainer.AddChild(visuals);
            if (AlignVisuals)
            {
                visuals.X = 0;
                visuals.Y = 0;
            }
        }
        
        private void OnTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            // A touch end without a prior begin, or one that comes while the toggle is disabled,
            // does nothing; for example, a begin and then an end turn an off toggle on.
            if (!interactable || !_touchBegan) return;
            _touchBegan = false;
            // SetValue runs before PlayReleaseAnim so that overrides reading isOn in the release
            // animation see the new value.
            SetValue(!_isOn, true);
            PlayReleaseAnim();
        }

        private void OnTouchBegin(object sender, TouchEventArgs touchEvent)
        {
            if (!interactable) return;
            _touchBegan = true;
            PlayPressAnim();
            // When the toggle is on, the on visuals stay during the press; the pressed visuals
            // appear only when pressing from off.
            SetVisuals(_isOn ? _on : _pressed);
        }
        
        private void OnTouchOut(object sender, TouchEventArgs touchEvent)
        {
            if (!interactable) return;
            // Clearing the flag stops a later touch end from toggling the value; the visuals
            // return to the current state without any change in value.
            _touchBegan = false;
            SetVisuals(_isOn ? _on : _off);
            PlayReleaseAnim();
        }
    }
}
