/*
 * Builds a configurable button for an in-app purchase bundle popup and rebuilds it whenever any
 * appearance setting changes. Each property setter stores its value in a backing field and calls
 * RefreshButton. RefreshButton unloads and detaches the previous inner FancyButton, then builds a
 * new one with one of four MenuUtils factories: animated first, then skip, then price, then
 * nine-slice. It then rewires the click handler and attaches a single reused Notification.
 * SetLabel and SetPriceOnButton write into named children ("Label", "Old", "Line") of the current
 * Button, so they need Button to have been built first. Clicks pass from the inner button through
 * onClickButton to the public onClick delegate.
 */
using System.ComponentModel;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using Game.Components.CRM;
using UserInterface.Assets;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Constants = UserInterface.Config.Constants;

namespace UserInterface.Popups.IAPBundlePopup.Component
{
    public class IAPButton : ContainerControl
    {
        /// <summary>
        /// The inner button, replaced on every rebuild; a reference kept from before a property
        /// change points at an unloaded, detached instance.
        /// </summary>
        public FancyButton Button;
        /// <summary>
        /// Created on the first rebuild and then moved onto each new Button, so its state carries
        /// over between rebuilds.
        /// </summary>
        public DisplayObject Notification;
        /// <summary>
        /// Currency icon, created the first time SetPriceOnButton sees a currency and added to the
        /// additionalContent of the Button current at that moment.
        /// </summary>
        private BitmapBase _icon;
        
        public delegate void OnClick();

        /// <summary>
        /// Called by onClickButton; when null, clicks do nothing.
        /// </summary>
        public OnClick onClick;

        /// <summary>
        /// Reads false while no Button exists, and a value set before the first rebuild is dropped;
        /// the flag lives on the current Button only.
        /// </summary>
        public bool Interactable
        {
            get => Button?.interactable ?? false;
            set { if (Button != null) Button.interactable = value; }
        }

        /// <summary>
        /// Only the animated variant uses this; the price and nine-slice variants always pass
        /// Center.
        /// </summary>
        private TextFormatAlign _textAlign = TextFormatAlign.Center;
        public TextFormatAlign TextAlign
        {
            get
            {
                return _textAlign;
            }
            set
            {
                _textAlign = value;
                RefreshButton();
            }
        }

        private Constants.GreaseFont _fontFamily = Constants.GreaseFont.rajdhani_semibold;
        public Constants.GreaseFont FontFamily
        {
            get
            {
                return _fontFamily;
            }
            set
            {
                _fontFamily = value;
                // Maps the enum to the font name used by the animated and nine-slice factories; an
                // unlisted value leaves the previous name in place.
                switch (_fontFamily)
                {
                    case Constants.GreaseFont.rajdhani_semibold:
                        _fontName = "rajdhani_semibold";
                        break;
                    case Constants.GreaseFont.raleway_semibold:
                        _fontName = "Raleway_SemiBoldItalic";
                        break;
                    case Constants.GreaseFont.saira_semibold:
                        _fontName = "SairaExtraCondensed-SemiBoldItalic";
                        break;
                    case Constants.GreaseFont.saira_bold:
                        _fontName = "SairaExtraCondensed-BoldItalic";
                        break;
                    default:
                        break;
                }

                RefreshButton();
            }
        }

        public uint _textColor = 0x3A3A3A;
        public uint TextColor
        {
            get
            {
                return _textColor;
            }
            set
            {
                _textColor = value;
                RefreshButton();
            }
        }

        /// <summary>
        /// A Color32 view of the same field as TextColor, so setting either one changes both.
        /// </summary>
        public Color32 TextColorSelector
        {
            get
            {
                return Color32.FromARGB(_textColor);
            }
            set
            {
                _textColor = value.ToARGB();
                RefreshButton();
            }
        }


        public uint _borderColor = 0xFFFFFF;
        public Color32 borderColor
        {
            get
            {
                return Color32.FromARGB(_borderColor);
            }
            set
            {
                _borderColor = value.ToARGB();
                RefreshButton();
            }
        }

        /// <summary>
        /// Zero means no tint: RefreshButton tints the animated button's states only when this is
        /// nonzero.
        /// </summary>
        public uint _bgColor = 0x000000;
        public Color32 BgColor
        {
            get
            {
                return Color32.FromARGB(_bgColor);
            }
            set
            {
                _bgColor = value.ToARGB();
                RefreshButton();
            }
        }

        /// <summary>
        /// Takes effect only when HasAnimation and IsSkip are both false.
        /// </summary>
        public bool _hasPrice = false;
        public bool HasPrice
        {
            get
            {
                return _hasPrice;
            }
            set
            {
                _hasPrice = value;
                RefreshButton();
            }
        }

        private bool _hasAnimation = false;
        public bool HasAnimation
        {
            get
            {
                return _hasAnimation;
            }
            set
            {
                _hasAnimation = value;
                RefreshButton();
            }
        }

        /// <summary>
        /// Takes effect only when HasAnimation is false, and it wins over HasPrice.
        /// </summary>
        public bool _isSkip = false;
        public bool IsSkip
        {
            get
            {
                return _isSkip;
            }
            set
            {
                _isSkip = value;
                RefreshButton();
            }
        }
        /// <summary>
        /// Private and set only through FontFamily, which writes the field directly so that there
        /// is a single rebuild per change.
        /// </summary>
        private string _fontName = "rajdhani_semibold";
        private string FontName
        {
            get
            {
                return _fontName;
            }
            set
            {
                _fontName = value;
                RefreshButton();
            }
        }

        /// <summary>
        /// Slice borders passed to the price and nine-slice factories only.
        /// </summary>
        public Borders _borders = new Borders(0,26,0,26);
        public Borders Borders
        {
            get
            {
                return _borders;
            }
            set
            {
                _borders = value;
                RefreshButton();
            }
        }

        public int _fontSize = 40;
        public int FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                _fontSize = value;
                RefreshButton();
            }
        }

        /// <summary>
        /// Passed as-is, including -1, to the animated factory only; the same holds for
        /// BorderBorder, BorderWidth and BorderHeight.
        /// </summary>
        public int _bgBorderSize = -1;
        public int BgBorderSize
        {
            get
            {
                return _bgBorderSize;
            }
            set
            {
                _bgBorderSize = value;
                RefreshButton();
            }
        }

        /// <summary>
        /// Used only by the skip variant.
        /// </summary>
        public int _icoMargin = 50;
        public int IcoMargin
        {
            get
            {
                return _icoMargin;
            }
            set
            {
                _icoMargin = value;
                RefreshButton();
            }
        }
        public int _borderBorder = -1;
        public int BorderBorder
        {
            get
            {
                return _borderBorder;
            }
            set
            {
                _borderBorder = value;
                RefreshButton();
            }
        }
        public int _textYOffset = 0;
        public int TextYOffset
        {
            get
            {
                return _textYOffset;
            }
            set
            {
                _textYOffset = value;
                RefreshButton();
            }
        }
        /// <summary>
        /// Passed to the animated and nine-slice factories.
        /// </summary>
        public int _hitzoneOffset = 0;
        public int HitzoneOffset
        {
            get
            {
                return _hitzoneOffset;
            }
            set
            {
                _hitzoneOffset = value;
                RefreshButton();
            }
        }
        /// <summary>
        /// Default background is the generic button image from the shared png folder.
        /// </summary>
        public string _buttonBg = "Menus/assets/png/" + common.btn_generique;
        [FileName("ButtonBg", "*.png;*.tga")]
        [Category("Properties")]
        public string ButtonBg
        {
            get
            {
                return _buttonBg;
            }
            set
            {
                _buttonBg = value;
                RefreshButton();
            }
        }
        /// <summary>
        /// Empty press and inactive images are passed unchanged to the price and nine-slice
        /// factories.
        /// </summary>
        public string _buttonBgPress = "";
        [FileName("ButtonBgPress", "*.png;*.tga")]
        [Category("Properties")]
        public string ButtonBgPress
        {
            get
            {
                return _buttonBgPress;
            }
            set
            {
                _buttonBgPress = value;
                RefreshButton();
            }
        }
        public string _buttonBgInactive = "";
        [FileName("ButtonBgInactive", "*.png;*.tga")]
        [Category("Properties")]
        public string ButtonBgInactive
        {
            get
            {
                return _buttonBgInactive;
            }
            set
            {
                _buttonBgInactive = value;
                RefreshButton();
            }
        }
        /// <summary>
        /// Border image used only by the animated variant.
        /// </summary>
        public string _borderBg = "";
        [FileName("ButtonBgInactive", "*.png;*.tga")]
        [Category("Properties")]
        public string BorderBg
        {
            get
            {
                return _borderBg;
            }
            set
            {
                _borderBg = value;
                RefreshButton();
            }
        }
        /// <summary>
        /// Initial text for every variant except skip; for a price button, SetPriceOnButton later
        /// overwrites the label text.
        /// </summary>
        public string _label = "BUTTON";
        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
                RefreshButton();
            }
        }
        public float _borderHeight = -1f;
        public float BorderHeight
        {
            get
            {
                return _borderHeight;
            }
            set
            {
                _borderHeight = value;
                RefreshButton();
            }
        }
        public float _borderWidth = -1f;
        public float BorderWidth
        {
            get
            {
                return _borderWidth;
            }
            set
            {
                _borderWidth = value;
                RefreshButton();
            }
        }
        public float _buttonHeight = 75f;
        public float ButtonHeight
        {
            get
            {
                return _buttonHeight;
            }
            set
            {
                _buttonHeight = value;
                RefreshButton();
            }
        }
        public float _buttonWidth = 375f;
        public float ButtonWidth
        {
            get
            {
                return _buttonWidth;
            }
            set
            {
                _buttonWidth = value;
                RefreshButton();
            }
        }
        /// <summary>
        /// Applied to the Notification on every rebuild.
        /// </summary>
        private Borders _notificationPadding = new Borders(-15, -10, 0, 0);
        public Borders NotificationPadding
        {
            get
            {
                return _notificationPadding;
            }
            set
            {
                _notificationPadding = value;
                RefreshButton();
            }
        }
        /// <summary>
        /// Applied only in the nine-slice variant. The label's X is set to Left and its width
        /// reduced by Left plus Right. For example, a 300-wide label with Left 10 and Right 20 ends
        /// up at X 10 with width 270; Top and Bottom act the same way vertically.
        /// </summary>
        private Borders _labelPadding;
        public Borders LabelPadding
        {
            get
            {
                return _labelPadding;
            }
            set
            {
                _labelPadding = value;
                RefreshButton();
            }
        }

        private void Init(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Setters call this on every change, so setting several properties builds the button
        /// several times; only the last build stays attached.
        /// </summary>
        private void RefreshButton()
        {
            if (Button != null)
            {
                // The handler is unhooked before removal so the discarded button can no longer
                // raise onClick.
                Button.UnloadImages();
                Button.onClick -= onClickButton;
                RemoveChild(Button);
            }
            // Branch order sets precedence: animation beats skip, skip beats price, and price
            // beats plain nine-slice.
            if (_hasAnimation)
            {
                Button = MenuUtils.CreateCustomAnimatedButton(
                    _label, ButtonBg, _borderBg, _bgBorderSize, _borderBorder, _fontSize, ButtonWidth, ButtonHeight,
                    _borderWidth, _borderHeight, 0xffffff, _textColor, _textAlign, _fontName,
                    _textYOffset, _hitzoneOffset, _borderColor
                );
                // Each state sprite may be null, so each one is tinted separately, and only for a
                // nonzero background colour.
                if (Button.Pressed != null && _bgColor != 0)
                    Colorize.Tint(Button.Pressed, _bgColor, 100);
                if (Button.Released != null && _bgColor != 0)
                    Colorize.Tint(Button.Released, _bgColor, 100);
                if (Button.Disabled != null && _bgColor != 0)
                    Colorize.Tint(Button.Disabled, _bgColor, 100);
            }
            else if (_isSkip)
                Button = MenuUtils.CreateSkipButton(ButtonWidth, ButtonHeight, 10, 60, _icoMargin);
            else if (_hasPrice)
                Button = MenuUtils.CreateIAPButton(
                        ButtonWidth, ButtonHeight, ButtonBg, _borders, _label,
                        _fontSize, _textColor, TextFormatAlign.Center, null, 0, 0,
                        20, false, true, _buttonBgPress, _buttonBgInactive
                    );
            else
            {
                Button = MenuUtils.CreateCustomNineSliceButton(ButtonWidth, ButtonHeight, ButtonBg,
                    _borders, _label, _fontName, _fontSize,
                    _textColor, TextFormatAlign.Center, null, 0, 0, 20,
                    false, true, _buttonBgPress, _buttonBgInactive, _hitzoneOffset
                );
                // Label padding is applied after construction because the factory lays the label
                // out from the button size alone.
                if (Button.additionalContent.GetChildByName("Label") is TextBase label)
                {
                    label.Y = _labelPadding.Top;
                    label.X = _labelPadding.Left;
                    label.Width -= _labelPadding.Left + _labelPadding.Right;
                    label.Height -= _labelPadding.Top + _labelPadding.Bottom;
                }
            }
            // Hooked on every new Button, balancing the unhook at the top.
            Button.onClick += onClickButton;
            
            // An existing Notification is reused; otherwise one is built once, anchored to the
            // parent's bottom-right corner.
            if(Notification != null)
                RemoveChild(Notification);
            else
            {
                var notification = new Notification(70, -1, "rajdhani_semibold", false);
                notification.SetValue(true);
                notification.AnchorReference = AnchorReference.Parent;
                notification.VAnchor = VerticalAnchor.Bottom;
                notification.HAnchor = HorizontalAnchor.Right;
                // SetValue(true) fills it but it stays hidden until a caller sets Visible.
                notification.Visible = false;
                Notification = notification;
            }
            
            (Notification as Notification).Padding = _notificationPadding;
            // The Button is added to this control before the Notification is added to it, so the
            // badge sits in the Button's display list after its content.
            AddChild(Button);
            Button.AddChild(Notification);
            // Copies this control's Name onto the inner button.
            Button.Name = base.Name;
        }

        /// <summary>
        /// Does nothing when the current Button has no "Label" child; sets HtmlText, so the text is
        /// read as markup.
        /// </summary>
        public void SetLabel(string text)
        {
            if (Button.additionalContent.GetChildByName("Label") is TextBase label)
                label.HtmlText = text;
        }

        /// <summary>
        /// Centres the display price on the button, and for a promo shows the struck-out original
        /// price to its left. For example, width 375 with label TextWidth 60 gives label X 157.5.
        /// With a promo whose old text is 50 wide, the line is 60 wide and the total is 130: the
        /// line sits at X 122.5, the old text at 127.5 and the label at 192.5. A promo expects the
        /// "Old" and "Line" children to exist.
        /// </summary>
        public void SetPriceOnButton(GameItemData data, bool forceNoOld = false)
        {
            var child = Button.additionalContent.GetChildByName("Old") as TextBase;
            var strikeline = Button.additionalContent.GetChildByName("Line") as RectangleSprite;
            
            // Old price and line are hidden first so that a non-promo price clears a previous
            // promo.
            if (child != null)
            {
                child.Visible = false;
            }
            if (strikeline != null)
            {
                strikeline.Visible = false;
            }

            var label = Button.additionalContent.GetChildByName("Label") as TextBase;
            var loc = Game.GameDll.World.GetGlobalComponent<LocalizationComponent>();
            label.Text = loc.ApplyVirtualFont(data.Pricing.DisplayPrice, label.FontName);
            label.X = (Button.AnchorBounds.Width * 0.5f) - (label.TextWidth * 0.5f);

            if (data.HasPricePromo() && !forceNoOld)
            {
                // forceNoOld keeps the plain centred layout even when a promo exists.
                child.Visible = strikeline.Visible = true;

                child.Text = data.Pricing.OriginalDisplayPrice;
                strikeline.Width = child.TextWidth + 10;
                var totalWidth = strikeline.Width + 10 + label.TextWidth;
                strikeline.X = (Button.AnchorBounds.Width * 0.5f) - (totalWidth * 0.5f);
                child.X = strikeline.X + 5;
                label.X = strikeline.X + strikeline.Width + 10;
                // Puts the strike line at the vertical middle of the old price text.
                strikeline.Y = child.Y + child.Height * 0.5f;
            }

            // When a currency is present, the icon-plus-label group is re-centred and the label's
            // X from the promo layout is replaced. The line and old text keep their positions.
            if(data.Pricing.Currency != null)
            {
                if(_icon == null)
                {
                    _icon = new BitmapBase();
                    Button.additionalContent.AddChild(_icon);
                }
                _icon.Img = data.Pricing.Currency.ProductionWheelIcon;
                // The icon fits the button height minus 25. Y 12.5 splits that margin evenly, so a
                // 75-high button gives a 50-high icon. Copying the vertical scale to the
                // horizontal keeps its proportions.
                _icon.Height = Button.AnchorBounds.Height - 25;
                _icon.ScaleX = _icon.ScaleY;
                _icon.Y = 12.5f;
                // For example, a 50-wide icon with a 60-wide label makes a 120-wide group: icon X
                // 127.5 and label X 187.5 on a 375-wide button.
                var totalWidth = _icon.Width + 10 + label.TextWidth;
                _icon.X = (Button.AnchorBounds.Width * 0.5f) - (totalWidth * 0.5f);
                label.X = _icon.X + _icon.Width + 10;
            }
        }

        /// <summary>
        /// Handler attached to each inner Button; it forwards to onClick.
        /// </summary>
        public void onClickButton()
        {
            onClick?.Invoke();
        }
    }
}
