/*
 * Shows one boat order entry: the requested token's icon, how many the player owns against how
 * many are needed, the XP and soft-currency rewards, and a fill button. The constructor builds the
 * display tree once, and SetContent fills it from an entry and an inventory bridge. SetContent
 * also stores the entry and the _canAfford flag that Fullfill reads. Until SetContent runs, entry
 * is null and _canAfford is false, so a click would pass null to onFullfill.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Widgets;
using UserInterface.Utilities;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Config;
using UserInterface.Bridges.Inventory;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using Ixtarex.Engine.UI.Layout;
using Game.Utils;
using static Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent;
using Game.Data.Extensions;

namespace UserInterface.Menus.Orders.Boat
{
    class BoatOrderEntryContent : Control
    {
        public delegate void OnFullfill(IOrderEntry data);
        /// <summary>
        /// Raised on every click of the fill button, whether or not the player can afford the
        /// order, so listeners must do their own check.
        /// </summary>
        public OnFullfill onFullfill;

        public IOrderEntry entry { get; private set; } = null;
        TextWithIcon _anchor;
        TextWithIcon _exp;
        TextWithIcon _coins;
        private FancyButton _fullfillButton;
        private ContainerControl _icoContainer = null;
        private BitmapBase _icon = null;
        private TextBase _tokenName = null;
        private TextBase _tokenAmount = null;
        private ToolTipHitZone _toolTipHitZone = null;

        const float _rewardHeight = 80f;
        const float _hMargins = 35f;
        const float _vMargins = 25f;
        const float _iconHeight = 280f;
        /// <summary>
        /// Recomputed by SetContent only for entries that are not fulfilled; for a fulfilled entry
        /// it keeps the value from the previous call.
        /// </summary>
        bool _canAfford = false;

        public BoatOrderEntryContent(float width, float height)
        {
            AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width, height);
            // A nearly transparent rectangle with mouse input disabled, so the control has a drawn
            // child covering its full bounds without it being visible or catching clicks.
            RectangleSprite rect = new RectangleSprite(AnchorBounds, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1, -1, -1);
            rect.Alpha = 0.000001f;
            rect.MouseChildren = rect.MouseEnabled = false; 
            AddChild(rect);

            _fullfillButton = MenuUtils.CreateNineSliceButton(300f, 90f, "Menus/assets/png/" + Assets.common.btn_generique_green, "menu.FILL_BOX".LocString(), 40, 0x3A3532, TextFormatAlign.CENTER, null, 0, 20, 20);
            // Centres the button horizontally and places it 5 px above the bottom edge; e.g. a
            // 300-wide button in a 960-wide control gets X = 330.
            _fullfillButton.X = (width - _fullfillButton.AnchorBounds.Width) / 2;
            _fullfillButton.Y = height - _fullfillButton.AnchorBounds.Height -5;
            _fullfillButton.onClick += Fullfill;
            AddChild(_fullfillButton);
            
            // Called for its side effect of assigning _icoContainer, _icon, _tokenAmount and
            // _tokenName, which the following lines and SetContent depend on.
            CreateTokenIcon(AnchorBounds.Width, height, 40, 20);
            _icoContainer.Y = _vMargins;
            this.AddChild(_icoContainer);
            
            // Tooltip zone for the requested token; SetContent later resizes and moves it to cover
            // the icon.
            _toolTipHitZone = new Components.Generic.ToolTipHitZone(base.AnchorBounds.Width, AnchorBounds.Height - _rewardHeight, null);
            _icoContainer.AddChild(_toolTipHitZone);

            ContainerControl panel = new ContainerControl();
            panel.AnchorBounds = new Rectangle(0, 0, 735, _rewardHeight);
            panel.X = 225;
            // The container is as tall as the control and sits at Y = 25, so for a height of 600
            // the panel's top is at 390 + 25 = 415 in control space.
            panel.Y = _icoContainer.AnchorBounds.Height - 210;
            panel.MouseEnabled = false;
            _icoContainer.AddChild(panel);
            // Each reward widget takes a third of the 735-wide panel, about 245 px.
            _exp = new TextWithIcon(panel.AnchorBounds.Width / 3, _rewardHeight, "rajdhani_semibold", 50, "Menus/assets/png/newUIAssets/icons/xp_icon_64.png", 75, 5, TextFormatAlign.LEFT, TextFormatVAlign.CENTER);
  
            _exp.SetTextColor(0xEAECF6);
            panel.AddChild(_exp);
            

            ToolTipHitZone expHitZone = new ToolTipHitZone(panel.AnchorBounds.Width / 3, _rewardHeight, null);
            expHitZone.TooltipData = new TokenToolTipData("playerxp_xp".ToToken());
            expHitZone.TooltipData.ShowDesc = true;
            _exp.AddChild(expHitZone);

            _coins = new TextWithIcon(panel.AnchorBounds.Width / 3, _rewardHeight, "rajdhani_semibold", 50, "Menus/assets/png/newUIAssets/icons/coin_icon_64.png", 65, 5, TextFormatAlign.LEFT, TextFormatVAlign.CENTER);
   
            _coins.SetTextColor(0xEAECF6);
            panel.AddChild(_coins);

            ToolTipHitZone coinHitZone = new ToolTipHitZone(panel.AnchorBounds.Width / 3, _rewardHeight, null);
            coinHitZone.TooltipData = new TokenToolTipData(Constants.CURRENCYID_SOFT.ToToken());
            coinHitZone.TooltipData.ShowDesc = true;
            _coins.AddChild(coinHitZone);

            // Lays out the two reward widgets side by side, overlapping by 10 px, centred and
            // bottom-aligned. UpdateLayout runs only here, so hiding _coins later does not
            // re-centre _exp.
            HorizontalLayout layout = new HorizontalLayout();
            layout.HSpacing = -10;
            layout.HAnchor = HorizontalAnchor.Center;
            layout.VAnchor = VerticalAnchor.Bottom;
            layout.Container = panel;
            layout.UpdateLayout();
        }

        /// <summary>
        /// Builds the icon container and assigns the three content fields as side effects.
        /// _tokenAmount's width reads this control's AnchorBounds, so those bounds must be set
        /// before the call, as the constructor does.
        /// </summary>
        ContainerControl CreateTokenIcon(float width, float height, float footer, float margins)
        {
            _icoContainer = new ContainerControl();
            _icoContainer.MouseEnabled = false;
            _icoContainer.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width, height);

            _icon = new BitmapBase();
            _icon.X = margins;
            _icoContainer.AddChild(_icon);

            _tokenAmount = new TextBase();
            _tokenAmount.FontName = "rajdhani_semibold";
            _tokenAmount.Filters = TextColors.BlueShadow;
            _tokenAmount.TextColor = 0xB8F1FF;
            _tokenAmount.StyleSheet = TextColors.GetRequirementsStyleSheet();
            _tokenAmount.Align = TextFormatAlign.RIGHT;
            _tokenAmount.FontSize = 90;
            _tokenAmount.Width = AnchorBounds.Width - 145f;
            _tokenAmount.MouseEnabled = false;
            _icoContainer.AddChild(_tokenAmount);

            _tokenName = new TextBase();
            _tokenName.Width = _icoContainer.AnchorBounds.Width;
            _tokenName.FontSize = 40;
            _tokenName.FontName = "Raleway_SemiBoldItalic";

            _tokenName.TextColor = 0xEAECF6;
            _tokenName.AntiSpillType = AntiSpillType.None;
            _tokenName.Align = TextFormatAlign.CENTER;
            _tokenName.VAlign = TextFormatVAlign.TOP;
            _tokenName.Text = "menu.REWARDS".LocString();
            _tokenName.MouseEnabled = false;
            _icoContainer.AddChild(_tokenName);

            return _icoContainer;
        }

        FancyButton CreateFullfillButton()
        {
            // The disabled state uses a tinted copy of the same bitmap.
            BitmapBase btnEnabled = new BitmapBase(Assets.common.bluebutton, false, 50, 50);
            BitmapBase btnDisabled = new BitmapBase(Assets.common.bluebutton, false, 50, 50);
            Colorize.Tint(btnDisabled, 0, 20);
            FancyButton btn = new FancyButton(btnEnabled.Width, btnEnabled.Height, btnEnabled, btnDisabled, btnDisabled);

            Textfield text = new Textfield();
            text.FontName = "rajdhani_semibold";
            text.TextColor = 0x3A3532;
            text.Align = TextFormatAlign.CENTER;
            text.VAlign = TextFormatVAlign.CENTER;
            text.FontSize = 40;
            text.Width = btn.AnchorBounds.Width;
            text.Height = btn.AnchorBounds.Height;
            text.Text = "menu.FILL_BOX".LocString();
            btn.AddChild(text);

            return btn;
        }

        void Fullfill()
        {
            // Hides the panel only when the last SetContent found enough owned tokens.
            if (_canAfford)
                Visible = false;

            onFullfill?.Invoke(entry);
        }

        public void SetContent(IOrderEntry entry, InventoryBridge inventory)
        {
            this.entry = entry;
            _toolTipHitZone.TooltipData = new Components.Info.TokenToolTipData(entry.Token);
            _toolTipHitZone.TooltipData.ShowDesc = true;

            _tokenName.Text = entry.Token.Name.ToLocalUpper();
            // Resets both rewards to 0, so an entry that lacks one of them does not show the
            // previous entry's value.
            _exp.SetText("0", 2000);
            _coins.SetText("0", 2000);

            // Only the primary XP token and the SC token are shown; other rewards are ignored, and
            // if one token appears twice, the last amount wins.
            foreach(var reward in entry.Rewards)
            {
                if (reward.Token.ID == Game.Data.Token.PrimaryXPToken.ID)
                {
                    _exp.SetText(reward.Amount.ToString(), 2000);
                }
                else if (reward.Token.ID == Game.Data.Token.SCToken.ID)
                {
                    // Coins are hidden for a zero amount. If the entry has no SC reward at all,
                    // the visibility stays as the previous call left it.
                    _coins.Visible = reward.Amount!=0;
                    _coins.SetText(reward.Amount.ToString(), 2000);
                }
            }

            _icon.Img = entry.Token.ProductionWheelIcon;
            // Fixes the icon's height at 280, then copies ScaleY to ScaleX so the width scales by
            // the same factor and keeps the image's aspect ratio.
            _icon.Height = _iconHeight;
            _icon.ScaleX = _icon.ScaleY;
            _icon.X = AnchorBounds.Width * 0.5f - _icon.Width * 0.5f;
            // Centres the icon vertically, then lifts it by 85 px; for a height of 600: 300 - 140
            // - 85 = 75.
            _icon.Y = AnchorBounds.Height * 0.5f - _iconHeight * 0.5f - 85f;
            // The hit zone shares _icoContainer with the icon, so copying the icon's rectangle
            // makes it cover exactly the icon.
            _toolTipHitZone.Width = _icon.Width;
            _toolTipHitZone.Height = _icon.Height;
            _toolTipHitZone.X = _icon.X;
            _toolTipHitZone.Y = _icon.Y;

            if (entry.State == EEntryState.Fulfilled)
            {
                _tokenAmount.Visible = false;
            }
            else
            {
                _tokenAmount.Visible = true;
                int owned = inventory.Inventory.GetToken(entry.Token.Id);
                // The CSS class picks the owned-count colour from the requirements stylesheet. For
                // example, owned 3 with amount 5 gives "<span class='no_has_requirements'
                // >3</span>/5" and _canAfford false, while owned 5 gives has_requirements and
                // true.
                _canAfford = (owned >= entry.Amount);
                var isOwned = entry.Amount > owned ? "no_has_requirements" : "has_requirements";
                _tokenAmount.HtmlText = "<span class='" + isOwned + "' >" + owned.ToString() + "</span>/" + entry.Amount.ToString();
            }

            // Runs after the text is set so TextHeight reflects the new text; this puts the
            // count's bottom on the icon's bottom edge, and the token name starts 10 px above that
            // edge.
            _tokenAmount.Y = _icon.Y + _iconHeight - _tokenAmount.TextHeight;
            _tokenName.Y = _icon.Y + _iconHeight - 10;
        }
    }
}
