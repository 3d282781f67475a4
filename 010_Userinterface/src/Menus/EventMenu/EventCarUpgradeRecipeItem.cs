// UserInterface.Menus.EventMenu.EventCarUpgradeRecipeItem
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using System.Diagnostics.CodeAnalysis;
using UserInterface.Menus.CarCenter.CarUpgrade;

namespace UserInterface.Menus.EventMenu
{
    /// <summary>
    /// Hosts one CarUpgradeRecipeItem child that is built once the container reaches the stage. The
    /// constructor hooks AddedToStage, and Init unhooks itself so it runs only once.
    /// RefreshRecipeItem then swaps any existing item for a new one.
    /// </summary>
    [SuppressMessage("ReSharper", "SwitchStatementMissingSomeCases")]
    [Aspect]
    [SuppressMessage("ReSharper", "ArrangeNamespaceBody")]
    public class EventCarUpgradeRecipeItem : ContainerControl
    {
        /// <summary>
        /// Reference to the rendered <see cref="CarUpgradeRecipeItem"/>
        /// </summary>
        public CarUpgradeRecipeItem RecipeItem;

        public EventCarUpgradeRecipeItem()
        {
            AddedToStage += Init;
        }

        private void Init(object sender, EventArgs e)
        {
            AddedToStage -= Init;
            RefreshRecipeItem();
        }

        private void RefreshRecipeItem()
        {
            // Falls back to the child found by name, so an item added before RecipeItem was
            // assigned is replaced instead of being left beside the new one.
            var oldItem = RecipeItem ?? GetChildByName(nameof(CarUpgradeRecipeItem));
            if (oldItem is not null)
            {
                RemoveChild(oldItem);
            }

            RecipeItem = new();
            RecipeItem.Name = nameof(CarUpgradeRecipeItem);
            AddChild(RecipeItem);
        }
    }
}
