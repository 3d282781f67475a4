/*
 * Shows one calendar objective, an icon with a localized text, in a control laid out by the
 * calendar objective UI template. SetContent sets the icon path and the label's localized text,
 * then AlignAssets places the icon at x 45.
 */
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Menus.SpecialEvents
{
    [UIDesignerAttribute("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\SpecialEvents\\CalenderItemInfoBox.cs", "", 10)]
    [UIAssetAttribute("Menus/UITemplates/tle/calendar_tle_objective.ui")]
    public class CalenderItemInfoBox : ContainerControl
    {
        private NineSliceSprite bg;
        private ImageSprite icon;
        private TextBase label;

        public CalenderItemInfoBox() : base()
        {
        }

        /// <summary>
        /// text is a localization key resolved through LocString, and image is an icon path; icon
        /// and label must already exist.
        /// </summary>
        public void SetContent(string text, string image)
        {
            icon.Path = image;
            label.Text = text.LocString();

            AlignAssets();
        }

        private void AlignAssets()
        {
            icon.X = 45;
        }

        private void InitializeEvents()
        {
        }
    }
}
