/*
 * Builds a scrolling two-column grid of recipe items the first time the box is added to the stage,
 * then fills each shown item from a token table. The displayed items are registered with the menu
 * interactions under the RECIPE_BOX key and unregistered again on removal from the stage.
 * SetContent reads the list that Init creates, so it must come after the first stage addition.
 */
using System;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils.TokenTables;
using UserInterface.Bridges;
using UserInterface.Controls;
using UserInterface.Utilities;
using Game.Tutorial;

namespace UserInterface.Menus.Garage
{
    public class GarageRecipeBox : Sprite
    {
        public Sprite bounds;

        ScrollingList _recipeList;
        ITokenTable _data;
        MenuInteractions _interactions;

        public GarageRecipeBox(MenuInteractions interactions)
        {
            _interactions = interactions;
            // Init runs on every stage addition, but the layout is built only once; later
            // additions just re-register the shown items.
            AddedToStage += Init;
            RemovedFromStage += OnRemoved;
        }

        void OnRemoved(object sender, EventArgs e)
        {
            _interactions.ClearRegisteredControl(MenusTypes.RECIPE_BOX);
        }

        public void SetContent(ITokenTable data)
        {
            _data = data;
            if (_data == null)
                return;

            // Clearing first makes the registration replace the previous item array rather than
            // add to it.
            _interactions.ClearRegisteredControl(MenusTypes.RECIPE_BOX);

            _recipeList.ItemCount = _data.Count();

            _interactions.RegisterControl(MenusTypes.RECIPE_BOX, _recipeList.GetDisplayedItems().ToArray());
        }

        private void Init(object sender, EventArgs e)
        {
            if (_recipeList != null)
            {
                // Re-registration is skipped until SetContent has supplied data.
                if (_data != null)
                    _interactions.RegisterControl(MenusTypes.RECIPE_BOX, _recipeList.GetDisplayedItems().ToArray());
                return;
            }

            bounds = new Sprite();
            bounds.Name = "bounds";

            bounds.Graphics.BeginFill(0xFF0000);
            bounds.Graphics.DrawRect(0, 0, 525, 575);
            bounds.Graphics.EndFill();

            bounds.Alpha = 0.8f;
            bounds.Visible = false;

            AddChild(bounds);

            //need this calculations to make the whole image fit inside without visible modifications
            GarageRecipeItem.width = (bounds.Width - 45) / 2;

            GridLayout layout = new GridLayout();

            layout.Orientation = GridLayout.GridLayoutOrientation.Vertical;
            layout.CellWidth = GarageRecipeItem.width;
            layout.CellHeight = GarageRecipeItem.height;
            layout.VSpacing = 20.0f;
            layout.HSpacing = 40.0f;
            layout.HAnchor = HorizontalAnchor.CENTER;
            layout.VAnchor = VerticalAnchor.CENTER;

            Rectangle innerBounds = new Rectangle(0, 0, bounds.Width, bounds.Height);
            // The outer bounds reach one item height (165) above and below the visible area: y
            // starts at -165 and the height is 575 + 330 = 905.
            Rectangle outerBounds = new Rectangle(0, -GarageRecipeItem.height, bounds.Width, bounds.Height + (GarageRecipeItem.height * 2));

            // The mask is 40 wider than the bounds and shifted left by 20, so it leaves 20 pixels
            // of margin on each side.
            RectangleSprite mask = new RectangleSprite(new Rectangle(0, 0, bounds.Width + 40, bounds.Height), Color32.Black, Color32.Black);
            mask.MouseEnabled = mask.MouseChildren = false;
            mask.X = -20;

            _recipeList = new ScrollingList(typeof(GarageRecipeItem))
            {
                Layout = layout,
                InnerBounds = innerBounds,
                OuterBounds = outerBounds,
                Mask = mask
            };

            _recipeList.ItemData += OnItemSet;

            AddChild(_recipeList);
            AddChild(mask);
        }
        private void OnItemSet(object sender, ListViewItemEventArgs e)
        {
            GarageRecipeItem recipe = e.DisplayItem as GarageRecipeItem;
            // Index is set before the null check, so items keep their position even when no data
            // is set.
            recipe.Index = e.ItemIndex;

            if (_data == null)
                return;

            // Indices at or past the table size fall back to the first entry.
            if (e.ItemIndex < _data.Count())
                recipe.SetContent(_data.ElementAt(e.ItemIndex));
            else
                recipe.SetContent(_data.ElementAt(0));
        }
    }
}
