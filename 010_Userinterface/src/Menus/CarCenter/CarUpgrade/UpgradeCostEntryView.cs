/*
 * Shows one upgrade cost item: a background, the item's icon, and an owned/required count coloured
 * by whether the player has enough. SetContent reads the owned amount from the player's inventory,
 * builds a styled span for it, and refreshes the tooltip data and icon layout. Init must run
 * first, because it creates the children and the stylesheet that SetContent relies on. Width and
 * height are fixed at construction and give the anchor box that all layout uses.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using System.Collections.Generic;
using UserInterface.Controls;
using Game.Utils.TokenTables;

using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Utilities;
using Game.Components.PlayerProfile;
using Ixtarex.Util;
using UserInterface.Assets;
using List = System.Collections.Generic.List<object>;
using Dictionary = System.Collections.Generic.Dictionary<string, object>;
using UserInterface.Config;

namespace UserInterface.Menus.CarCenter.CarUpgrade
{
    public class UpgradeCostEntryView : ContainerControl, UserInterface.Components.Info.IToolTippable
    {
        #region vars

        TextBase _quantity;
        BitmapBase _icoToken;

        float _width;
        float _height;
        private BitmapBase _bg;
        private ITokenTableEntry _data;
        #endregion

        const float _icoMargin = 50;
        const float _textMargin = 20;

        public UserInterface.Components.Info.IToolTipData TooltipData { get; private set; }

        public UpgradeCostEntryView( float width, float height )
        {
            _width = width;
            _height = height;

            // Children do not take mouse input, so pointer events land on the view itself.
            MouseChildren = false;

            Init();
        }

        /// <summary>
        /// Example: owning 2 of a required 3 gives "&lt;span class='no_has_requirements'
        /// &gt;2&lt;/span&gt;/3". Owning exactly the required amount counts as meeting the
        /// requirement. Layout is redone after the icon is swapped.
        /// </summary>
        public void SetContent( ITokenTableEntry data )
        {
            _data = data;
            TooltipData = new UserInterface.Components.Info.TokenToolTipData(data.Token);
            TooltipData.ShowDesc = true;

          

            _icoToken.Img = "";
            _icoToken.Img = data.Token.ProductionWheelIcon;

            InventoryComponent profile = Game.GameDll.World.GetInventoryProfile();
            int tokenQuantity = profile.GetToken(data.Token.ID);

            string style = "";

            if (data.Amount > tokenQuantity)
            {
                style = "no_has_requirements";
                
            }
            else
            {
                style = "has_requirements";
            }

            _quantity.Text = "<span class='"+style+"' >"+ tokenQuantity + "</span>/" + data.Amount;
            
            ScaleAndPlaceImage();
        }

        /// <summary>
        /// The icon gets the view width minus 50 and is scaled uniformly, then centred. For a width
        /// of 200 the icon becomes 150 wide at X 25.
        /// </summary>
        void ScaleAndPlaceImage()
        {
            _icoToken.Width = AnchorBounds.Width - _icoMargin;
            _icoToken.ScaleY = _icoToken.ScaleX;
            _icoToken.X = AnchorBounds.Width * 0.5f - _icoToken.Width * 0.5f;
            _icoToken.Y = AnchorBounds.Height * 0.5f - _icoToken.Height * 0.5f;
        }

        void Init()
        {
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            _bg = new BitmapBase();

            _bg.Img = "Menus/assets/png/" + upgrade.bg_required_material;
            _bg.Height = AnchorBounds.Height;
            // ScaleX copies the scale produced by fitting the height, so the background keeps its
            // aspect ratio.
            _bg.ScaleX = _bg.ScaleY;
            _bg.MouseChildren = _bg.MouseEnabled = false;

            AddChild(_bg);


            _icoToken = new BitmapBase();
            _icoToken.MouseChildren = _icoToken.MouseEnabled = false;
            AddChild( _icoToken );
            

            _quantity = new TextBase();
            _quantity.Width = AnchorBounds.Width - _textMargin;
            _quantity.FontSize = 35;
            _quantity.FontName = "rajdhani_semibold";
            // The span classes written by SetContent are looked up in this stylesheet.
            _quantity.StyleSheet = TextColors.GetRequirementsStyleSheet();
            _quantity.Align = TextFormatAlign.Right;
            _quantity.Multiline = false;
            _quantity.MouseEnabled = false;
            _quantity.TextColor = 12120575;
            _quantity.Text = "3" + "/3";
            AddChild( _quantity );
            // This bottom-aligns the count 30 above the bottom edge, using the height of the
            // placeholder "3/3".
            _quantity.Y = AnchorBounds.Height - _quantity.TextHeight - 30;
        }
    }
}
