/*
 * A fixed-size 435 by 85 inbox list row that shows how long ago a message arrived and its title,
 * over one of two backgrounds: a toggle for ordinary messages or a nine-slice pinned background.
 * The constructor builds every child once through Init and CreateBG. SetContent is then called per
 * message to choose the background, fill both texts and place the gift and pin icons. The Selected
 * setter restyles whichever background SetContent left visible, so setting it before SetContent
 * treats the row as unpinned.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game;
using Game.Utils;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.Inbox.Components
{
    public class InboxMessageView : ContainerControl, IFastAccess
    {
        private Toggle _bg;
        private NineSliceSprite _pinnedBg;
        private TextBase _date;
        private TextBase _message;
        private BitmapBase _giftIco;
        private BitmapBase _pinnedIco;

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;

                // Pinned rows leave the toggle alone: selection only widens the pinned background
                // 12 px to the left, matching the over skin offset in CreateBG, and the date keeps
                // the dark selected color either way.
                if (_pinnedBg.Visible)
                {
                    _date.TextColor = _selectedDataColor;

                    if (value)
                    {
                        _pinnedBg.X = -12;
                        _pinnedBg.Width = AnchorBounds.Width + 12;
                    }
                    else
                    {
                        _pinnedBg.X = 0;
                        _pinnedBg.Width = AnchorBounds.Width;
                    }
                }
                else
                {
                    // Ordinary rows mirror selection into the toggle's state and switch the date
                    // between the grey and dark blue colors.
                    _bg.isOn = _selected;
                    _date.TextColor = _selected ? _selectedDataColor : _notSelectedDataColor;
                }
            }
        }

        private bool _selected = false;
        public string VideoFile = "bmw.webm";
        public string Title = "";
        public string Message = "";
        /// <summary>
        /// Stays -1 until SetContent assigns the row's position.
        /// </summary>
        public int Index = -1;
        private InboxMessageInstance _data;
        public InboxMessageInstance Data { get { return _data; } }

        /// <summary>
        /// Left edge shared by both text fields, whose width is the row width minus 52, so 435 - 52
        /// = 383 px.
        /// </summary>
        const float _textMargin = 26F;

        const uint _notSelectedDataColor = 0x999DA2;
        const uint _selectedDataColor = 0x032E58;

        public InboxMessageView()
        {
            Init();
            // With children ignoring the mouse, input reaches the row itself through its HitRect.
            MouseChildren = false;
        }

        /// <summary>
        /// Expects non-null data, since its fields are read straight away.
        /// </summary>
        public void SetContent(InboxMessageInstance data, int index, string text = "")
        {
            _data = data;
            // The pinned and toggle backgrounds are kept mutually exclusive.
            _pinnedIco.Visible = _pinnedBg.Visible = _data.IsPinned;
            _bg.Visible = !_pinnedBg.Visible;
            Index = index;
            string title = "";
            // A fallback title key is picked only for gift messages, by their source; any other
            // source leaves the key empty.
            if (data.HasGifts)
            {
                switch (data.GiftMessage.MessageSource)
                {
                    case EMessageSource.Unknown:
                        title = "menu.SOURCE_UNKNOWN";
                        break;
                    case EMessageSource.HackerRedeem:
                        title = "menu.SOURCE_HACKER_REDEEM";
                        break;
                    case EMessageSource.CustomerCare:
                        title = "menu.SOURCE_CUSTOMER_CARE";
                        break;
                    case EMessageSource.CRM:
                        title = "menu.SOURCE_CRM";
                        break;
                }
            }

            // The message's own title takes precedence, and the localized source key is used only
            // when that title is empty.
            _message.HtmlText = _data.Title == "" ? title.LocString() : _data.Title;

            DateTime currentTime = ServerTime.Now;
            TimeSpan timeDiff = TimeSpan.Zero;

            // Age is server time minus received time; a message received 90 minutes ago yields
            // 5,400,000 ms for FormatChatTime.
            timeDiff = (currentTime - _data.ReceivedDateTime);
            _date.Text = TextUtilities.FormatChatTime(Time.FromMilliseconds((float)timeDiff.TotalMilliseconds));

            // Shown only for unclaimed gift messages that carry at least one gift.
            _giftIco.Visible = _data.HasGifts && _data.GiftMessage.Gifts.Count != 0 && !_data.IsClaimed;

            // When the gift icon occupies the top right, the pin icon drops to 10 px above the
            // bottom; for a 24 px tall icon that is 85 - 24 - 10 = 51, otherwise it is centered at
            // 42.5 - 12 = 30.5.
            if (_giftIco.Visible)
            {
                _pinnedIco.Y = AnchorBounds.Height - _pinnedIco.Height - 10;
            }
            else
            {
                _pinnedIco.Y = AnchorBounds.Height * 0.5f - _pinnedIco.Height * 0.5f;
            }
        }

        private void Init()
        {
            AnchorBounds = new Rectangle(0, 0, 435, 85);
            HitRect = new Rectangle(0, 0, 435, 85);

            CreateBG();

            // Hidden until SetContent finds a pinned message.
            _pinnedBg = new NineSliceSprite("Menus/assets/png/" + Assets.iap.pin_mail, this.AnchorBounds.Width, this.AnchorBounds.Height, 0, 20, 0, 20);
            _pinnedBg.Visible = false;
            AddChild(_pinnedBg);

            _giftIco = new BitmapBase();
            _giftIco.Name = "giftIco";
            _giftIco.Img = "Menus/assets/png/" + Assets.iap.rewad_inbox_icon;
            _giftIco.Visible = false;
            _giftIco.MouseChildren = _giftIco.MouseEnabled = false;
            // Right-aligned 12 px from the edge; the negative Y lets it stick up above the row.
            _giftIco.X = AnchorBounds.Width - _giftIco.Width - 12;
            _giftIco.Y = -26;
            AddChild(_giftIco);

            _pinnedIco = new BitmapBase();
            _pinnedIco.Name = "pinnedIco";
            _pinnedIco.Img = "Menus/assets/png/" + Assets.iap.pin_icon;
            _pinnedIco.Visible = false;
            _pinnedIco.Width = 24;
            // Copying ScaleX to ScaleY keeps the icon's proportions after its width was forced to
            // 24.
            _pinnedIco.ScaleY = _pinnedIco.ScaleX;
            _pinnedIco.MouseChildren = _pinnedIco.MouseEnabled = false;
            // 435 - 24 - 28 = 383, so its right edge sits 28 px from the row's edge.
            _pinnedIco.X = AnchorBounds.Width - _pinnedIco.Width - 28;
            AddChild(_pinnedIco);

            _date = new TextBase();
            _date.Name = "_date";
            _date.Width = (this.AnchorBounds.Width - 52);
            _date.X = _textMargin;
            _date.Height = 35;
            _date.FontName = Config.Constants.RAJDHANI_SEMIBOLD;
            _date.Align = TextFormatAlign.Left;
            _date.VAlign = TextFormatVAlign.Center;
            _date.TextColor = _notSelectedDataColor;
            _date.FontSize = 30;
            _date.AntiSpillType = AntiSpillType.None;
            _date.Multiline = false;
            _date.MouseEnabled = false;
            _date.Y = 10;
            AddChild(_date);

            _message = new TextBase();
            _message.Name = "_message";
            _message.Width = (this.AnchorBounds.Width - 52);
            _message.X = _textMargin;
            _message.Height = 35;
            _message.FontName = Config.Constants.RAJDHANI_SEMIBOLD;
            _message.Align = TextFormatAlign.Left;
            _message.VAlign = TextFormatVAlign.Center;
            _message.TextColor = 0xFFFFFF;
            _message.FontSize = 30;
            _message.AntiSpillType = AntiSpillType.None;
            _message.Multiline = false;
            _message.MouseEnabled = false;
            // Places the message 5 px into the date's box: 10 + 35 - 5 = 40.
            _message.Y = _date.Y + _date.Height - 5;
            _message.StyleSheet = TextColors.GetInboxStyleSheet(35, 40, 42);
            AddChild(_message);
        }

        private void CreateBG()
        {
            int cornerRadius = 25;

            // The over skin is 12 px wider than the row and is moved left at the end of this
            // method, so the highlighted state extends past the row's left edge.
            NineSliceSprite overSkin = new NineSliceSprite("Menus/assets/png/" + Assets.common.tab_selected_not_slanted, this.AnchorBounds.Width + 12, this.AnchorBounds.Height, 0, cornerRadius, 0, cornerRadius);
            NineSliceSprite upSkin = new NineSliceSprite("Menus/assets/png/" + Assets.common.tab_notselected_square, this.AnchorBounds.Width, this.AnchorBounds.Height, 0, cornerRadius, 0, cornerRadius);
            NineSliceSprite pressedSkin = new NineSliceSprite("Menus/assets/png/" + Assets.common.tab_notselected_square, this.AnchorBounds.Width, this.AnchorBounds.Height, 0, cornerRadius, 0, cornerRadius);
            // The pressed skin is the up skin darkened with a 20% black tint, and the disabled
            // skin is a desaturated copy.
            Colorize.Tint(pressedSkin, 0x000000, 0.2f);
            NineSliceSprite disabledSkin = new NineSliceSprite("Menus/assets/png/" + Assets.common.tab_notselected_square, this.AnchorBounds.Width, this.AnchorBounds.Height, 0, cornerRadius, 0, cornerRadius);
            Colorize.Desaturate(disabledSkin);

            _bg = new Toggle(this.AnchorBounds.Width, this.AnchorBounds.Height, overSkin, upSkin, pressedSkin, disabledSkin);
            // The toggle takes no input itself; only the Selected setter changes its state.
            _bg.MouseEnabled = _bg.MouseChildren = false;
            _bg.AlignVisuals = false;
            this.AddChild(_bg);

            // Applied after the Toggle is built from the skins.
            overSkin.X = -12;
        }
    }
}
