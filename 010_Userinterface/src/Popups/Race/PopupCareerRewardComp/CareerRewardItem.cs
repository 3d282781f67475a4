/*
 * Builds a fixed 110×80 reward tile showing a token image, an amount label and a tooltip zone over
 * the whole tile. The constructor runs Init, which creates every child with a placeholder image
 * and "99" text. SetContent must then be called to swap in the real token's image, amount and
 * tooltip.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Data;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Components.Generic;

namespace UserInterface.Popups.Race.PopupCareerRewardComp
{
    [FastAccess]
    internal class CareerRewardItem : ContainerControl
    {
        #region Fields
        [FastToken] 
        private BitmapBase _rewardImage = null;
        [FastToken]
        private TextBase _label = null;
        [FastToken]
        private Token _data = null;       
        [FastToken]
        private ToolTipHitZone _tooltipZone = null;
        private const float _icoMargin = 5f;

        #endregion //Fields

        #region Constructors

        public CareerRewardItem() : base()
        {
            Init();
        }
        #endregion // Constructors

        #region Public methods
        /// <summary>
        /// The new image can have a different aspect ratio, so its scale and centring are redone
        /// here. The label keeps the position Init computed from the placeholder image.
        /// </summary>
        public void SetContent(Token token, int amount)
        {           
            _data = token;

            _rewardImage.Img = token.BubbleImagePath;
            // Setting Height to the tile height changes ScaleY, and copying it into ScaleX keeps
            // the image's aspect ratio.
            _rewardImage.Height = AnchorBounds.Height;
            _rewardImage.ScaleX = _rewardImage.ScaleY; 
            // Centres the image horizontally: with a scaled width of 80, X = 55 − 40 = 15.
            _rewardImage.X = (AnchorBounds.Width * 0.5f - _rewardImage.Width * 0.5f);        

            _label.Text = amount.ToString();

            // Each call builds fresh tooltip data that shows the description but not the find
            // section, replacing the previous tooltip.
            TokenToolTipData tooltipData = new TokenToolTipData(_data);
            tooltipData.ShowDesc = true;
            tooltipData.ShowFind = false;
            _tooltipZone.TooltipData = tooltipData;
        }
        #endregion // Public methods

        #region Private methods
        private void Init()
        {
            AnchorBounds = new Rectangle(0, 0, 110, 80);

            _rewardImage = new BitmapBase();
            // The placeholder image gives the layout below real dimensions before SetContent runs.
            _rewardImage.Img = "Menus/assets/png/" + UserInterface.Assets.tokens.token_currency_hardcurrency;
            _rewardImage.Height = AnchorBounds.Height;
            _rewardImage.ScaleX = _rewardImage.ScaleY;            
            _rewardImage.X = (AnchorBounds.Width * 0.5f - _rewardImage.Width * 0.5f);
            AddChild(_rewardImage);

            _label = new TextBase();
            _label.Name = "_label"; ;
            _label.FontSize = 25;
            _label.Width = AnchorBounds.Width * 0.4f;
            _label.Height = 32;
            _label.FontName = "rajdhani_semibold";
            _label.TextColor = 0xB8F1FF;
            _label.Filters = UserInterface.Config.TextColors.LightBlueShadow;
            _label.Align = TextFormatAlign.CENTER;
            _label.VAlign = TextFormatVAlign.MIDDLE;
            _label.MouseEnabled = false;
            _label.Text = "99";
            AddChild(_label);

            // Places the label at 65% across and 55% down the image, overlapping its lower right.
            _label.X = _rewardImage.X + _rewardImage.Width * 0.65f;
            _label.Y = _rewardImage.Y + _rewardImage.Height * 0.55f;

            // Added last so it sits above the image and label, and covers the whole tile.
            _tooltipZone = new ToolTipHitZone(AnchorBounds.Width, AnchorBounds.Height, null, 0f);
            AddChild(_tooltipZone);
        }


        #endregion // Private methods
    }
}
