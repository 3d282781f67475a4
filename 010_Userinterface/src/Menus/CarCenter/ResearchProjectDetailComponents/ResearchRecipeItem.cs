/*
 * Shows one token requirement as a 200×250 card. The card has a token icon, a quantity text, a
 * centred checkmark and a full-width fulfil button along the bottom. Init builds the card with
 * placeholder content. SetContent then fills in a token table entry and its tooltip, and can be
 * called again to reuse the card. Tapping the button raises PayTapped with the card's Index, so
 * one handler can serve many cards. Checkmark and PayButton are exposed so the owner can change
 * them.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls;
using UserInterface.Assets;
using UserInterface.Widgets;
using UserInterface.Utilities;
using UserInterface.Components.Info;
using Game.Utils;
using Game.Utils.TokenTables;
using Game.Components.PlayerProfile;

namespace UserInterface.Menus.CarCenter.ResearchProjectDetailComponents
{
    public class ResearchRecipeItem : ContainerControl, IToolTippable
    {
        public delegate void OnPayTapped(int index);

        public OnPayTapped PayTapped;
        /// <summary>
        /// The owner must set this field, because it is the only thing that tells handlers which
        /// card was tapped.
        /// </summary>
        public int Index;

        private TextBase _quantity = null;
        private BitmapBase _tokenImage = null;
        private BitmapBase _checkmark = null;
        private FancyButton _payButton = null;
        private ITokenTableEntry _data = null;

        private const float _icoMargin = 30f;

        public BitmapBase Checkmark => _checkmark;
        public FancyButton PayButton => _payButton;
        public IToolTipData TooltipData { get; private set; }

        public ResearchRecipeItem()
        {
            this.Init();
        }

        /// <summary>
        /// In recipe mode the text compares the player's inventory count with the required amount.
        /// For example, with 3 held and 5 required, it shows "&lt;span class='no_has_requirements'
        /// &gt;3&lt;/span&gt;/5". With 5 or more held, it uses the has_requirements class. In other
        /// modes the text is just "X5".
        /// </summary>
        public void SetContent(ITokenTableEntry data, bool isRecipe = false)
        {
            this._data = data;
            this.TooltipData = new TokenToolTipData(data.Token);
            this.TooltipData.ShowDesc = true;

            this._tokenImage.Img = data.Token.ProductionWheelIcon;
            // This runs again because the new icon can have a different size from the previous
            // one.
            this.ScaleAndPlaceImage();
            if(isRecipe)
            {
                int has = Game.GameDll.World.GetInventoryProfile().GetToken(data.Token.ID);
                string strColor = "";
                if (data.Amount > has)
                {
                    strColor = "no_has_requirements";
                }
                else
                {
                    strColor = "has_requirements";
                }
                this._quantity.Text = "<span class='"+strColor+"' >" + has.ToString() + "</span>/" + data.Amount.ToString();
            }
            else
            {
                this._quantity.Text = "X" + data.Amount.ToString();
            }

            if (isRecipe)
            {
                // The recipe layout uses the same 95-pixel lift as Init. The other layout puts the
                // text flush with the bottom edge.
                this._quantity.Y = this.AnchorBounds.Height-this._quantity.TextHeight - 95;
            }
            else
            {
                this._quantity.Y = this.AnchorBounds.Height-this._quantity.TextHeight;
            }
        }

        /// <summary>
        /// Fits the icon to the card width minus the margin, which is 200 − 30 = 170. ScaleY copies
        /// ScaleX to keep the aspect ratio. X is then 100 − 85 = 15, which centres the icon.
        /// </summary>
        private void ScaleAndPlaceImage()
        {
            this._tokenImage.Width = this.AnchorBounds.Width - _icoMargin;
            this._tokenImage.ScaleY = this._tokenImage.ScaleX;
            this._tokenImage.X = this.AnchorBounds.Width*0.5f - this._tokenImage.Width * 0.5f;
            this._tokenImage.Y = 5f;
        }

        private void Init()
        {
            this.AnchorBounds = new Rectangle(0,0, 200, 250);

            this._tokenImage = new BitmapBase();
            // This placeholder icon is replaced by the first SetContent call.
            this._tokenImage.Img = tokens.token_animals_steel_balls;
            this.AddChild(_tokenImage);
            this.ScaleAndPlaceImage();

            this._quantity = new TextBase();
            this._quantity.Name = "_quantity";
            this._quantity.FontSize = 30;
            this._quantity.Width = this.AnchorBounds.Width;
            this._quantity.FontName = "rajdhani_semibold";
            this._quantity.TextColor = 0xD9E9F6;
            this._quantity.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Left;
            this._quantity.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Center;
            this._quantity.MouseEnabled = false;
            this._quantity.Text = "2/2";
            // This style sheet supplies the span classes that SetContent writes into the quantity
            // text.
            this._quantity.StyleSheet = UserInterface.Config.TextColors.GetRequirementsStyleSheet();
            this._quantity.AntiSpillType = AntiSpillType.None;
            this.AddChild(this._quantity);
            // The initial position uses the height of the "2/2" placeholder text.
            this._quantity.Y = this.AnchorBounds.Height-this._quantity.TextHeight-95;

            this._checkmark = new BitmapBase();
            this._checkmark.Img = common.checkmark;

            // The checkmark is centred using its own size, which is read after its image is
            // assigned.
            this._checkmark.X = this.AnchorBounds.Width*0.5f - this._checkmark.Width * 0.5f;
            this._checkmark.Y = this.AnchorBounds.Height*0.5f - this._checkmark.Height * 0.5f;
            this.AddChild(this._checkmark);

            // The button is full width and 75 high, so its Y is 250 − 75 = 175.
            this._payButton = MenuUtils.CreateDefaultNineSliceButton(this.AnchorBounds.Width, 75f, "menu.FULFILL".LocString());
            this._payButton.Y = this.AnchorBounds.Height-this._payButton.AnchorBounds.Height;
            this._payButton.TouchTap += this.OnPay;
            this.AddChild(this._payButton);
        }
        
        private void OnPay(object sender, TouchEventArgs touchEvent)
        {
            // If nothing is subscribed, the null-conditional makes a tap do nothing.
            this.PayTapped?.Invoke(this.Index);
        }
    }
}
