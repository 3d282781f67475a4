/*
 * Builds a two-state switch: a scrub image slides between a left (off) and right (on) position
 * over two localized labels, and the label for the current side takes the selected color. The
 * constructor stores every setting, then Init creates the background container, the scrub and both
 * labels and works out the two scrub positions. Tap handling is wired when the control is added to
 * the stage and unwired when it is removed; a tap calls Toggle, which goes through SetOn and then
 * raises OnChanged. The token map and IFastAccess methods read and write members by number,
 * passing other tokens to the base class.
 */
using System;
using UserInterface.Controls;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Aspects;
using UserInterface.Menus.PlayerProfile;
using static UserInterface.Menus.PlayerProfile.GameSettingsMenu;

namespace UserInterface.Widgets
{
    public class ToggleSlider : ContainerControl, IFastAccess
    {
        /// <summary>
        /// Receives the new state after a toggle by tap or Toggle; SetOn alone never raises it.
        /// </summary>
        public delegate void Change(bool isOn);
    
        /// <summary>
        /// Empty container added before the scrub and labels, so it comes first in the child order;
        /// nothing in this class draws into it.
        /// </summary>
        public ContainerControl BgContainer { get; private set; }
        
        public Change OnChanged;
        
        /// <summary>
        /// Either a NineSliceSprite or a BitmapBase, chosen in Init by whether a scrub size was
        /// given.
        /// </summary>
        private DisplayObject               _scrub        = null;
        private LanguageChangeRefreshedText _labelLeft    = null;
        private LanguageChangeRefreshedText _labelRight   = null;

        private float _width;
        private float _height;

        private string _scrubPath;

        private uint _textColor;
        private uint _textColorSelected;
        
        /// <summary>
        /// Scrub X positions for the on and off states, computed once in Init from the width, the
        /// scrub width and _scrubOffset.
        /// </summary>
        private float _onPos;
        private float _offPos;

        /// <summary>
        /// When both are 0 the scrub is a bitmap sized to the control height; otherwise it is a
        /// nine-slice sprite of this size.
        /// </summary>
        private float _scrubsWidth;
        private float _scrubHeight;

        private float  _scrubOffset;
        private float  _textOffset;
        private float  _textMargin;
        private string _textOff;
        private string _textOn;
        
        private int _fontSize;

        /// <summary>
        /// Starts off, matching the label colors Init sets; token 20 of SetFastValue can overwrite
        /// it without moving the scrub.
        /// </summary>
        private bool _isOn = false;
        public bool IsOn { get => _isOn; }

        public ToggleSlider(float width, float height, string scrubPath, float scrubOffset = 0, string textOff = "menu.OFF", string textOn = "menu.ON", uint textColor = 0x9EB0C4, uint textColorSelected = 0xFFFCF7, float textOffset = 35f, float scrubWidth = 0f, float scrubHeight = 0f, int fontSize = 40, float textMargin = 0)
        {
            _width            = width;
            _height           = height;
            _scrubPath        = scrubPath;
            _textColor        = textColor;
            _textColorSelected= textColorSelected;
            _scrubOffset      = scrubOffset;
            _scrubsWidth      = scrubWidth;
            _scrubHeight      = scrubHeight;
            _textOff          = textOff;
            _textOn           = textOn; 
            _textOffset       = textOffset;
            _fontSize         = fontSize;
            _textMargin       = textMargin;

            AnchorBounds = new Rectangle(0, 0, _width, _height);

            // Listeners wait for stage addition, while Init runs now so the children exist before
            // any tap can arrive.
            AddedToStage += InitEvent;

            Init();
        }

        private void InitEvent(object sender, EventArgs e)
        {
            AddEventlisteners();
        }

        /// <summary>
        /// Flips the state through SetOn, then raises OnChanged with the new value, so handlers see
        /// the scrub already moved.
        /// </summary>
        public void Toggle()
        {
            SetOn(!_isOn);

            OnChanged?.Invoke(_isOn);
        }

        /// <summary>
        /// Needs Init to have created the scrub and labels. Moves the scrub to the state's position
        /// and gives the selected color to the active side's label: on highlights the right label,
        /// off the left one. Calling it with the current state just reapplies the same layout.
        /// </summary>
        public void SetOn(bool isOn)
        {
            _isOn = isOn;

            if (_isOn)
            {
                _scrub.X = _onPos;
                _labelRight.TextColor = _textColorSelected;
                _labelLeft.TextColor = _textColor;
            }
            else
            {
                _scrub.X = _offPos;
                _labelRight.TextColor = _textColor;
                _labelLeft.TextColor  = _textColorSelected;
            }
        }

        private void Init()
        {
            BgContainer = new ContainerControl();
            
            this.AddChild(BgContainer);
                        
            // A nonzero width or height picks the nine-slice scrub; both 0 fall back to a bitmap
            // loaded from the same path.
            if (_scrubsWidth != 0f || _scrubHeight != 0f)
            {
                // Nine-slice with fixed insets of 10 on every side, so the corners keep their size
                // while the middle stretches to the given width and height.
                _scrub         = new NineSliceSprite(_scrubPath, _scrubsWidth, _scrubHeight, 10, 10, 10, 10);
                AddChild(_scrub);
                // Centers the scrub vertically: a control 60 high and a scrub 40 high give Y = 30
                // - 20 = 10.
                _scrub.Y       = AnchorBounds.Height * 0.5f - _scrub.Height * 0.5f;
                // With width 200, scrub width 80 and offset 5, _onPos = 200 - 80 - 5 = 115, so the
                // scrub's right edge sits 5 inside the control.
                _onPos         = _width - _scrub.Width - _scrubOffset;
            }
            else
            {
                _scrub         = new BitmapBase();
                (_scrub as BitmapBase).Img = _scrubPath;
                // Setting Height scales the bitmap to the control height; copying ScaleY into
                // ScaleX keeps its aspect ratio.
                _scrub.Height  = _height;
                _scrub.ScaleX  = _scrub.ScaleY;
                AddChild(_scrub);
                // Here the offset is added: width 200, a scaled bitmap 80 wide and offset 5 give
                // 200 - 80 + 5 = 125.
                _onPos         = _width - _scrub.Width + _scrubOffset;
            }

            // Off position is the left edge shifted by the offset, for both scrub kinds.
            _offPos         = 0f + _scrubOffset;
            
            
            _labelLeft                   = new LanguageChangeRefreshedText();
            _labelLeft.Name              = "_labelLeft";
            _labelLeft.FontSize          = _fontSize;
            // Each label is half the control width minus twice the margin: width 400 and margin 5
            // give 190. The left label then starts at _textOffset + margin, 35 + 5 = 40 with the
            // default offset.
            _labelLeft.Width             = AnchorBounds.Width * 0.5f - _textMargin * 2f;
            _labelLeft.Height            = AnchorBounds.Height;
            _labelLeft.FontName          = "rajdhani_semibold";
            // The left label is the off label, so it starts in the selected color to match the
            // initial off state.
            _labelLeft.TextColor         = _textColorSelected;
            _labelLeft.Align             = TextFormatAlign.LEFT;
            _labelLeft.VAlign            = TextFormatVAlign.MIDDLE;
            _labelLeft.MouseEnabled      = false;
            _labelLeft.LocID             = _textOff;
            _labelLeft.X                 = _textOffset + _textMargin;
            _labelLeft.AntiSpillType     = AntiSpillType.None;
            AddChild(_labelLeft);
            
            _labelRight                  = new LanguageChangeRefreshedText();
            _labelRight.Name             = "_labelRight";
            _labelRight.FontSize         = _fontSize;
            _labelRight.Width            = AnchorBounds.Width * 0.5f - _textMargin * 2f;
            _labelRight.Height           = AnchorBounds.Height;
            _labelRight.FontName         = "rajdhani_semibold";
            _labelRight.TextColor        = _textColor;
            _labelRight.Align            = TextFormatAlign.LEFT;
            _labelRight.VAlign           = TextFormatVAlign.MIDDLE;
            _labelRight.MouseEnabled     = false;
            _labelRight.Text             = "30 000 PR"; 
            _labelRight.LocID            = _textOn;
            // Placed from the right: width 400, label width 190, text offset 35 and margin 5 give
            // X = 400 - 190 - 35 - 5 = 170, so it ends 40 from the right edge, mirroring the left
            // label.
            _labelRight.X                = AnchorBounds.Width - _labelRight.Width - _textOffset - _textMargin;
            _labelRight.AntiSpillType    = AntiSpillType.None;
            AddChild(_labelRight);
        }

        /// <summary>
        /// Any tap on the control flips the state; the tap position is not used.
        /// </summary>
        private void OnTouchTap(object sender, TouchEventArgs touchEvent)
        {
            Toggle();
        }

        /// <summary>
        /// Runs on each stage addition; Destroy unsubscribes both handlers on removal, so each
        /// stage visit holds one subscription of each.
        /// </summary>
        private void AddEventlisteners()
        {
            RemovedFromStage += Destroy;
            TouchTap         += OnTouchTap;
        }
        
        private void RemoveEventListeners()
        {
            TouchTap         -= OnTouchTap;
        }

        /// <summary>
        /// Detaches itself and the tap handler; the AddedToStage subscription from the constructor
        /// stays, so re-adding the control wires taps again.
        /// </summary>
        private void Destroy(object sender, EventArgs e)
        {
            RemovedFromStage -= Destroy;
            RemoveEventListeners();
        }
        
        /// <summary>
        /// Token map for this class, built once on the first lookup.
        /// </summary>
        [global::Ixtarex.Aspects.FastAccess(NoChange=true)]
        private static System.Collections.Generic.Dictionary<global::Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Synchronized makes concurrent callers wait, so the map is built only once. A match
        /// yields its token with the level in bits 24 and up: token 20 at level 2 becomes 20 | (2
        /// &lt;&lt; 24) = 33554452. Unknown keys go to the ContainerControl lookup with level + 1.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static new int GetToggleSliderFastToken(global::Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new System.Collections.Generic.Dictionary<global::Ixtarex.Aspects.FastTokenKey, int>(22) {
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "OnChanged")] = 1,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_scrub")] = 2,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_labelLeft")] = 3,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_labelRight")] = 4,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_width")] = 5,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_height")] = 6,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_scrubPath")] = 7,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_textColor")] = 8,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_textColorSelected")] = 9,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_onPos")] = 10,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_offPos")] = 11,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_scrubsWidth")] = 12,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_scrubHeight")] = 13,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_scrubOffset")] = 14,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_textOffset")] = 15,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_textMargin")] = 16,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_textOff")] = 17,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_textOn")] = 18,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_fontSize")] = 19,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "_isOn")] = 20,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "BgContainer")] = 21,
                    [new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Widgets.ToggleSlider", "IsOn")] = 22,
                };
            }
			int returnValue;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out returnValue))
			{
                returnValue = Ixtarex.Engine.UI.Controls.ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
            else
			{
                returnValue |= level << 24;
            }
            return returnValue;
        }

        /// <summary>
        /// A nonzero level hands the write to the base class with one level fewer. At level 0 each
        /// token assigns its field or property directly, with no scrub move, recoloring or
        /// OnChanged, so token 20 changes the state without touching the display.
        /// </summary>
        void global::Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                this.SetFastValueAtLevel(token, level - 1, value);
            }
            else
            {
                switch (token)
                {
                    // IsOn has only a getter, so writing its token is accepted and ignored instead
                    // of throwing.
                    case 22:
                        break;
                    case 1:
                        this.OnChanged = (global::UserInterface.Widgets.ToggleSlider.Change)value;
                        break;
                    case 2:
                        // Replaces the stored reference only; the display tree keeps whatever
                        // child Init added.
                        this._scrub = (global::Ixtarex.Engine.UI.Flash.Display.DisplayObject)value;
                        break;
                    case 3:
                        this._labelLeft = (global::UserInterface.Menus.PlayerProfile.GameSettingsMenu.LanguageChangeRefreshedText)value;
                        break;
                    case 4:
                        this._labelRight = (global::UserInterface.Menus.PlayerProfile.GameSettingsMenu.LanguageChangeRefreshedText)value;
                        break;
                    case 5:
                        this._width = (System.Single)value;
                        break;
                    case 6:
                        this._height = (System.Single)value;
                        break;
                    case 7:
                        this._scrubPath = (System.String)value;
                        break;
                    case 8:
                        this._textColor = (System.UInt32)value;
                        break;
                    case 9:
                        this._textColorSelected = (System.UInt32)value;
                        break;
                    case 10:
                        this._onPos = (System.Single)value;
                        break;
                    case 11:
                        this._offPos = (System.Single)value;
                        break;
                    case 12:
                        this._scrubsWidth = (System.Single)value;
                        break;
                    case 13:
                        this._scrubHeight = (System.Single)value;
                        break;
                    case 14:
                        this._scrubOffset = (System.Single)value;
                        break;
                    case 15:
                        this._textOffset = (System.Single)value;
                        break;
                    case 16:
                        this._textMargin = (System.Single)value;
                        break;
                    case 17:
                        this._textOff = (System.String)value;
                        break;
                    case 18:
                        this._textOn = (System.String)value;
                        break;
                    case 19:
                        this._fontSize = (System.Int32)value;
                        break;
                    case 20:
                        this._isOn = (System.Boolean)value;
                        break;
                    case 21:
                        this.BgContainer = (global::Ixtarex.Engine.UI.Controls.ContainerControl)value;
                        break;
                    default:
                        throw new global::Ixtarex.Aspects.FastAccessException(token);
                }
            }
        }
        
        /// <summary>
        /// Mirrors SetFastValue for reads; token 22 returns IsOn, which reads the same field as
        /// token 20.
        /// </summary>
        object global::Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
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
                        return this.OnChanged;
                    case 2:
                        return this._scrub;
                    case 3:
                        return this._labelLeft;
                    case 4:
                        return this._labelRight;
                    case 5:
                        return this._width;
                    case 6:
                        return this._height;
                    case 7:
                        return this._scrubPath;
                    case 8:
                        return this._textColor;
                    case 9:
                        return this._textColorSelected;
                    case 10:
                        return this._onPos;
                    case 11:
                        return this._offPos;
                    case 12:
                        return this._scrubsWidth;
                    case 13:
                        return this._scrubHeight;
                    case 14:
                        return this._scrubOffset;
                    case 15:
                        return this._textOffset;
                    case 16:
                        return this._textMargin;
                    case 17:
                        return this._textOff;
                    case 18:
                        return this._textOn;
                    case 19:
                        return this._fontSize;
                    case 20:
                        return this._isOn;
                    case 21:
                        return this.BgContainer;
                    case 22:
                        return this.IsOn;
                    default:
                        // Tokens outside 1 to 22 at level 0 throw FastAccessException.
                        throw new Ixtarex.Aspects.FastAccessException(token);
                }
            }
        }

    } // class ToggleSlider
} // namespace UserInterface.Widgets
