/*
 * Shows one track piece in the scrolling list: its shop image, and either the owned count, or the
 * price with its token icon, or a free label when the price is zero or below. SetContent runs for
 * each item the list fills and keeps the report for Data.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using static UserInterface.Utilities.ShopUtils;

namespace UserInterface.Menus.GroundPainting.Components
{
    [UIAsset("Menus/UITemplates/edit_mode/track_button.ui")]
    [UIDesigner]
    public class RaceTrackPieceView : ContainerControl
    {
        /// <summary>
        /// Looked up by name on every access, so the storage and price containers must hold
        /// children with these names.
        /// </summary>
        TextBase _storeLabel => storage.GetChildByName("track_button_store_value") as TextBase;
        TextBase _priceLabel => price.GetChildByName("track_button_value") as TextBase;
        ImageSprite _priceico => price.GetChildByName("track_button_prize_icon") as ImageSprite;

        ShopItemReport _data;

        ImageSprite image;
        ContainerControl price;
        ContainerControl storage;
        TextBase FreeLabel;

        public ShopItemReport Data
        {
            get { return _data; }
        }

        public RaceTrackPieceView()
        {
            // Child sprites do not take touches, so touch events target this view, which is the
            // type RaceTrackList checks for.
            MouseChildren = false;
        }

        public void SetContent(ShopItemReport item)
        {

            _data = item;

            FreeLabel.Visible = false;

            // The storage state shows only the owned count; every other state shows the price.
            if (item.state == ShopItemReport.State.Storage)
            {
                storage.Visible = true;
                price.Visible = false;
                _storeLabel.Text = item.amountOwned.ToString();
            }
            else
            {
                storage.Visible = false;
                price.Visible = true;
                _priceLabel.Text = item.cost.Amount.ToString();
                _priceico.Path = item.cost.Token.ProductionWheelIcon;

                // Example: a cost of 0 hides the price container that was just shown and shows
                // FreeLabel instead.
                if (item.cost.Amount <= 0)
                {
                    price.Visible = false;
                    FreeLabel.Visible = true;
                }

            }
            image.Path = item.building.ShopImagePath;
            image.MouseEnabled = image.MouseChildren = false;
        }

        void InitializeEvents()
        {
        }

    }
}
