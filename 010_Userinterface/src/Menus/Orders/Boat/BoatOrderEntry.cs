/*
 * A fixed-height tile that shows one entry of a boat order: the token's icon, a have/need count or
 * a tinted checkmark, a selection highlight and a tooltip zone. The constructor builds and stacks
 * every child sprite, sized from the static width, so that width must be set before any tile is
 * created. SetContent then fills the tile from an order entry and the inventory, choosing a
 * preview, fulfilled or pending layout. Select only toggles the highlight.
 */
using System;

using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Data;

using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;

using UserInterface.Bridges.Inventory;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Controls;

using Ixtarex.Engine.UI.Controls;

namespace UserInterface.Menus.Orders.Boat
{
    class BoatOrderEntry : Control
    {

        
        /// <summary>
        /// Shared by every instance and read only in the constructor, so changing it later does not
        /// resize tiles that already exist.
        /// </summary>
        public static float width  { get; set; }
        
        public static float height { get { return _height; } }

        public OrderComponent.IOrderEntry entry { get; private set; }

        NineSliceSprite _bgSelected;

        BitmapBase _icon;

        TextBase _tokenAmount;

        BitmapBase _checkmark;

        ToolTipHitZone _toolTipHitZone;

        Token _data;

        const float _height = 160;
        const float _iconMargins = 20;

        const float _hMargins = 20;
        const float _vMargins = 20;

        const float _footer = 50;

        public bool IsPreview = false;

        

        public BoatOrderEntry()
        {
            AnchorBounds = new Rectangle(0, 0, width, _height);

            // The highlight is 30 units taller than the tile and is moved 15 to the right.
            _bgSelected = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.edit_mode.img_selection,
                                              AnchorBounds.Width,
                                              AnchorBounds.Height + 30,
                                              0,
                                              60,
                                              0,
                                              60);

            _bgSelected.X = 15;

            AddChild(_bgSelected);

            
            _icon = new BitmapBase();
            _icon.Y = 20;
            _icon.MouseEnabled = _icon.MouseChildren = false;

            AddChild(_icon);

            _tokenAmount             = new TextBase();
			_tokenAmount.Filters     = UserInterface.Config.TextColors.BlueShadow;
			_tokenAmount.Width       = AnchorBounds.Width - 45;
            _tokenAmount.Height      = _footer;
            _tokenAmount.TextColor   = 0xB8F2FF;
			_tokenAmount.FontName    = "rajdhani_semibold";
            _tokenAmount.StyleSheet  = UserInterface.Config.TextColors.GetRequirementsStyleSheet();
            _tokenAmount.FontSize    = 50;
            _tokenAmount.Align       = TextFormatAlign.Center;
            _tokenAmount.VAlign      = TextFormatVAlign.Bottom;

            AddChild(_tokenAmount);
			
			_tokenAmount.Y = 125;
            
            // The checkmark sits at the same Y as the count text, so both use the same footer
            // slot, and SetContent never shows them together.
            _checkmark = new BitmapBase(UserInterface.Assets.common.checkmark, false, _footer, _footer);

            _checkmark.Width = 45;
            _checkmark.Height = 45;
            // Centred with the static width: with width 200 the X is (200 - 45) / 2 = 77.5.
            _checkmark.X = (width - _checkmark.Width) / 2;
            _checkmark.Y = _tokenAmount.Y;

            Utilities.Colorize.Tint(_checkmark, 0x00DF9B, 100);
            AddChild(_checkmark);
			
			_checkmark.MouseChildren = _checkmark.MouseEnabled = false;

            // Covers the whole tile and is added last, so it lies above the other children; its
            // tooltip data is filled in SetContent.
            _toolTipHitZone = new ToolTipHitZone(width, _height, null, 0f);
            AddChild(_toolTipHitZone);
        }

        public void Select(bool selected)
        {
            _bgSelected.Visible = selected;
        }


        public void SetContent(OrderComponent.IOrderEntry entry, InventoryBridge inventory,bool isPreview)
        {
            this.entry = entry;
            this.IsPreview = isPreview;

            // With the constants this is 160 - 2 * 20 = 120, and PirateBooster icons get 140.
            var iconSize = AnchorBounds.Height - _vMargins * 2f;

           _icon.Img  = entry.Token.ProductionWheelIcon;

           if (entry.Token.Type==Token.EType.PirateBooster)
           {
            _icon.Height  = iconSize+20;


           }else
           {
           _icon.Height  = iconSize;
            }
           // Copying the height-driven Y scale to X keeps the icon's aspect ratio, and the
           // centring X must come after it because it reads the resulting width.
           _icon.ScaleX = _icon.ScaleY;
           _icon.X      = (AnchorBounds.Width - _icon.Width)/2;

           _data        = entry.Token;
         

            // tooltip
            if (isPreview)
            {
                _toolTipHitZone.TooltipData = new TokenToolTipData(entry.Token);
                _toolTipHitZone.TooltipData.ShowDesc = true;
            }
            else
            {
                // Clearing the data keeps a reused tile from showing the tooltip of the entry it
                // held before.
                _toolTipHitZone.TooltipData = null;
            }
            
            // amount
            if (isPreview) 
            {
                _checkmark.Visible = false;
                _tokenAmount.Visible = false;
            }
            else if (entry.State == OrderComponent.EEntryState.Fulfilled)
            {
                _checkmark.Visible = true;
                _tokenAmount.Visible = false;
            }
            else
            {
                _checkmark.Visible = false;
                _tokenAmount.Visible = true;

                // The colour class compares the required amount with the owned count: needing 5
                // with 3 owned gives "3/5" in the no_has_requirements style, and owning 5 or more
                // uses has_requirements.
                int count = inventory.Inventory.GetToken(entry.Token.Id);

                string col = entry.Amount > count ? "no_has_requirements" : "has_requirements";

                _tokenAmount.HtmlText = "<span class='"+ col + "' >" + count + "</span>" + "/" + entry.Amount;
            }

        }





    }
}
