/*
 * Page button loaded from a UI template; its two text sprites show a localized page label and a
 * "current/total" counter.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Game.Tutorial;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Bridges;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.Buildings
{
    [UIAsset("Menus/UITemplates/production/recipe_page_button.ui")]
    public class RecipePageButton : FancyButtonAnimated
    {

        [Category("Sprites")]
        public TextBase PageText { get; set; }

        [Category("Sprites")]
        public TextBase NumberText { get; set; }
        
        public RecipePageButton() : base()
        {
        }

        /// <summary>
        /// Fills the label from the localized key and the counter as pageNumber/pageTotal; for
        /// example, 2 and 5 give "2/5".
        /// </summary>
        public void SetContent(int pageNumber, int pageTotal, bool isNext)
        {
            PageText.Text = "menu.RECIPE_WHEEL_PAGE_LABEL".LocString();
            NumberText.Text = pageNumber + "/" + pageTotal;
        }
    }
}
