/*
 * Builds a tappable newspaper advert card: a tilted red pack on the left shows the offer title,
 * the discount and a struck-through previous price, and the right half shows a token icon, a
 * quantity badge and a buy button. The constructor lays out all children once from the given width
 * and height, then calls SetContent to fill in text and the icon from the ad data. SetContent can
 * be called again later to refill the same controls. A tap raises onSelected only while the view
 * holds data.
 */
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using UserInterface.Assets;
using UserInterface.Bridges.Market;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Color32 = Ixtarex.Engine.Color32;

namespace UserInterface.Menus.Newspaper
{
    [FastAccessAspect]
    internal class NewspaperAdBigView : Control
    {
        /// <summary>
        /// Callback signature for taps; the handler receives the view itself, so it can read data
        /// from it.
        /// </summary>
        public delegate void OnSelected(NewspaperAdBigView ad);
        public OnSelected onSelected;
        /// <summary>
        /// Offer shown by this view; only SetContent assigns it, and it may be null when the ad
        /// carries no offer.
        /// </summary>
        public AdVO data { get; private set; }
        private Textfield _offerTitle;
        private Textfield _offerReduction;
        private TextWithIcon _offerPreviousPrice;
        private BitmapBase _token;
        private Textfield _tokenAmount;
        private FancyButton _buyButton;
        private TextWithIcon _buyButtonPrice;
        
        /// <summary>
        /// The children must be built in this order: SetContent at the end reads _token.Parent, so
        /// _token has to be inside rightHalf before that call.
        /// </summary>
        public NewspaperAdBigView(float width, float height, AdData adData)
        {
            AnchorBounds = new Rectangle(0f, 0f, width, height);

            NineSliceSprite bg = new NineSliceSprite($"Menus/assets/png/{UserInterface.Assets.magazine.bg_slot_offer}", width, height, 0f, 0f, 0f, 0f);
            AddChild(bg);
            
            BitmapBase redpack = new BitmapBase(UserInterface.Assets.magazine.img_red_offer,false);
            
            // Only the width is set directly; copying ScaleX into ScaleY keeps the image's aspect
            // ratio.
            redpack.Width = width * 0.435f;
            redpack.ScaleY = redpack.ScaleX;
            redpack.X = redpack.Y = -width * 0.02f;
            AddChild(redpack);
            
            ContainerControl packLayer = new ContainerControl();
            // packLayer is sized to the scaled red pack, so the text rows below are laid out as
            // fractions of the pack's height.
            packLayer.AnchorBounds = new Rectangle(0f, 0f, redpack.Width,redpack.Height);
            AddChild(packLayer);

            _offerTitle = new Textfield();
            _offerTitle.Width = redpack.Width;
            _offerTitle.Height = redpack.Height * 0.2f;
            _offerTitle.FontSize = 45;
            _offerTitle.FontName = "Raleway_SemiBoldItalic";
            _offerTitle.TextColor = 15396086;
            _offerTitle.AntiSpillType = AntiSpillType.None;
            _offerTitle.Align = TextFormatAlign.Center;
            _offerTitle.VAlign = TextFormatVAlign.Middle;
            _offerTitle.Text = "GREAT OFFER!";
            packLayer.AddChild(_offerTitle);
            
            
            _offerReduction = new Textfield();
            _offerReduction.Width = redpack.Width;
            _offerReduction.Height = redpack.Height * 0.3f;
            // The title, reduction and previous-price rows stack from the top at 20%, 30% and 25%
            // of the pack height. For a pack 200 high, the reduction row starts at Y 40 and the
            // previous price at Y 100.
            _offerReduction.Y = _offerTitle.Y + _offerTitle.Height;
            _offerReduction.FontSize = 120;
            _offerReduction.FontName = "rajdhani_semibold";
            _offerReduction.TextColor = 15396086;
            _offerReduction.AntiSpillType = AntiSpillType.None;
            _offerReduction.Align = TextFormatAlign.Center;
            _offerReduction.VAlign = TextFormatVAlign.Middle;
            _offerReduction.Text = "-50%";
            packLayer.AddChild(_offerReduction);

            _offerPreviousPrice = new TextWithIcon(redpack.Width, redpack.Height * 0.25f, "rajdhani_semibold", 72,
                "Menus/assets/png/newUIAssets/icons/cash_icon_32.png", redpack.Width * 0.2f, 5f, TextFormatAlign.Center, TextFormatVAlign.Middle);
            _offerPreviousPrice.SetText("100",2000f);
            _offerPreviousPrice.SetTextColor(2961729);
            _offerPreviousPrice.Y = _offerReduction.Y + _offerReduction.Height;
            packLayer.AddChild(_offerPreviousPrice);
            
            // A thin white bar drawn over the previous price and tilted 10 degrees, so that price
            // reads as crossed out.
            BitmapBase whiteSlash = new BitmapBase();
            whiteSlash.Graphics.BeginFill(Color32.White);
            whiteSlash.Graphics.DrawRect(new Rectangle(0f, 0f, redpack.Width * 0.55f, redpack.Height * 0.015f));
            whiteSlash.Graphics.EndFill();
            whiteSlash.X = (packLayer.Width - whiteSlash.Width) * 0.5f;
            // With a pack 200 high, the price row starts at 100 and is 50 high, so the bar sits at
            // about 100 + 50/4.5 ≈ 111.
            whiteSlash.Y = _offerPreviousPrice.Y + (_offerPreviousPrice.Height / 4.5f);
            whiteSlash.Graphics.EnableAntiAliasing = true;
            whiteSlash.RotationZ = 10f;
            packLayer.AddChild(whiteSlash);
            
            // The whole pack block is tilted -20 degrees and moved left and down as one group.
            packLayer.RotationZ = -20f;
            packLayer.X = -packLayer.AnchorBounds.Width * 0.14f;
            packLayer.Y = packLayer.AnchorBounds.Height * 0.27f;
            
            ContainerControl rightHalf = new ContainerControl();
            // The right-hand container covers the second half of the card, and the token, button
            // and badge are placed as fractions of its size.
            rightHalf.AnchorBounds = new Rectangle(0f, 0f, width / 2f, height);
            rightHalf.X = width / 2f;
            AddChild(rightHalf);
            
            _token = new BitmapBase();
            rightHalf.AddChild(_token);
            
            _buyButton = MenuUtils.CreatePayButton(rightHalf.AnchorBounds.Width * 0.85f, rightHalf.AnchorBounds.Height * 0.23f, out _buyButtonPrice,
                "Menus/assets/png/newUIAssets/icons/cash_icon_32.png",common.btn_generique_green, 60, 30f);
            // Centres the button horizontally. With a card 800 wide, rightHalf is 400 wide and the
            // button 340 wide, so X is 30.
            _buyButton.X = (rightHalf.AnchorBounds.Width - _buyButton.Width) / 2f;
            _buyButton.Y = rightHalf.AnchorBounds.Height * 0.63f;
            rightHalf.AddChild(_buyButton);
            
            NineSliceSprite amountCont = new NineSliceSprite($"Menus/assets/png/{common.img_skewed}", rightHalf.AnchorBounds.Width * 0.3f, rightHalf.AnchorBounds.Height * 0.2f, 0f, 11f, 0f, 11f);
            amountCont.Tint(2119825, 100);
            amountCont.X =  rightHalf.AnchorBounds.Width * 0.66f;
            amountCont.Y = rightHalf.AnchorBounds.Height * 0.36f;
            rightHalf.AddChild(amountCont);
            
            
            // The quantity text takes the badge's position and size so that it is drawn on top of
            // it.
            _tokenAmount = new Textfield();
            _tokenAmount.Width = amountCont.Width;
            _tokenAmount.Height = amountCont.Height;
            _tokenAmount.X = amountCont.X;
            _tokenAmount.Y = amountCont.Y;
            _tokenAmount.FontSize = 65;
            _tokenAmount.FontName = "rajdhani_semibold";
            _tokenAmount.TextColor = 15396086;
            _tokenAmount.AntiSpillType = AntiSpillType.None;
            _tokenAmount.Align = TextFormatAlign.Center;
            _tokenAmount.VAlign = TextFormatVAlign.Middle;
            _tokenAmount.Text = "x2";
            rightHalf.AddChild(_tokenAmount);
            
            TouchTap += Select;
            
            SetContent(adData);
        }

        /// <summary>
        /// Taps are ignored while data is null, so listeners never receive a view without an offer.
        /// </summary>
        void Select(object sender, TouchEventArgs touchEvent)
        {
            if (data != null)
            {
                onSelected?.Invoke(this);                
            }
        }

        /// <summary>
        /// Dereferences adData without a check, so adData itself must not be null. The discount
        /// text is never touched here and keeps its constructor value.
        /// </summary>
        public void SetContent(AdData adData)
        {
            data = adData.data;
            if (data != null)
            {
                // Both lookups use null-conditional access, so a missing token entry yields a null
                // image instead of throwing.
                _token.Img = Game.Data.Tokens.Table.GetByKey(data.TokenId)?.Data?.ProductionWheelIcon;
                // Height is set first and ScaleX then copies ScaleY, so the icon keeps its aspect
                // ratio. The cast assumes the token's parent is the rightHalf container added in the
                // constructor.
                _token.Height = (_token.Parent as ContainerControl).AnchorBounds.Height * 0.7f;
                _token.ScaleX = _token.ScaleY;
                _token.X = ((_token.Parent as ContainerControl).AnchorBounds.Width - _token.Width) / 2f;
                // Centres the icon vertically within the top 70% of rightHalf, above the button
                // placed at 63%.
                _token.Y = ((_token.Parent as ContainerControl).AnchorBounds.Height * 0.7f - _token.Height) / 2f;
                    
                    _buyButtonPrice.SetText(data.Price.ToString(),2000f);
                    _tokenAmount.Text = "x" + data.Quantity;
                    _offerTitle.Text = data.DisplayName.ToLocalUpper() + "!"; 
                    // The previous price comes from the token's default price rather than from the
                    // ad, and it is passed as null when the token lookup fails.
                    _offerPreviousPrice.SetText(Game.Data.Tokens.Table.GetByKey(data.TokenId)?.Data?.DefaultPrice.ToString(),2000f);
            }
            else
            {
                // Without data, the card shows a fixed placeholder icon and "999" values. The
                // previous price is not reset, so it keeps whatever was set before.
                _token.Img = $"Menus/assets/png/{tokens.token_engineblock}";
                _token.Height = (_token.Parent as ContainerControl).AnchorBounds.Height * 0.7f;
                _token.ScaleX = _token.ScaleY;
                _token.X = ((_token.Parent as ContainerControl).AnchorBounds.Width - _token.Width) / 2f;
                _token.Y = ((_token.Parent as ContainerControl).AnchorBounds.Height * 0.7f - _token.Height) / 2f;
                    
                 _buyButtonPrice.SetText("999",2000f);
                 _tokenAmount.Text = "x999";
                _offerTitle.Text = "No data!".ToLocalUpper(); 
            }
            
            
        }
    }
}
