/*
 * Builds a 1250 by 330 panel whose only content is a 70-pixel-high header strip. The strip holds a
 * black background, a localized title on the left, a bonus-timer label on the right, and a row of
 * three star icons placed just after the title text. The constructor runs Init, which sets the
 * panel bounds before CreateHeader, because the header copies the panel's width.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils;
using Ixtarex.Aspects;
using System.Collections.Generic;
using UserInterface.Assets;
using UserInterface.Controls;

namespace UserInterface.Menus.CarCenter.MakeMenuComponents
{
    public class AmpProgressBar : ContainerControl
    {
        /// <summary>
        /// Parent for the background, both labels and the star row, so all of them are positioned
        /// relative to the strip.
        /// </summary>
        ContainerControl _header;
        TextBase         _headerTitle;
        TextBase         _headerTimer;

        ContainerControl       _starContainer;
        /// <summary>
        /// Keeps references to the star bitmaps, which are also children of _starContainer.
        /// </summary>
        List<BitmapBase>       _starList;

        public AmpProgressBar() : base()
        {
            Init();
        }

        void Init()
        {
            // Must come before CreateHeader, which sizes the header from AnchorBounds.Width.
            AnchorBounds = new Rectangle(0, 0, 1250, 330);

            CreateHeader();
        }

        void CreateHeader()
        {
            _header = new ContainerControl();
            _header.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, 70);
            AddChild(_header);

            // Added to the header before the labels, so it sits beneath them and fills the whole
            // 1250 by 70 strip.
            var bg = new RectangleSprite(_header.AnchorBounds, Color32.Black, Color32.Black, 0, -1, -1);
            _header.AddChild(bg);

            _headerTitle = new TextBase();
            _headerTitle.Name = "_headerTitle";
            _headerTitle.FontSize = 25;
            _headerTitle.Width = _header.AnchorBounds.Width;
            _headerTitle.Height = _header.AnchorBounds.Height;
            _headerTitle.FontName = "Raleway_SemiBoldItalic";
            _headerTitle.TextColor = 0xd9e9f6;
            _headerTitle.Align = TextFormatAlign.LEFT;
            _headerTitle.VAlign = TextFormatVAlign.MIDDLE;
            _headerTitle.MouseEnabled = false;
            _headerTitle.Text = "menu.AUTOMAKER_PONTS".LocString(false);
            _headerTitle.X = 45;
            _header.AddChild(_headerTitle);

            _headerTimer = new TextBase();
            _headerTimer.Name = "_headerTimer";
            _headerTimer.FontSize = 25;
            // 1250 minus 2 times 45 gives 1160, leaving a 45-pixel margin on each side.
            _headerTimer.Width = _header.AnchorBounds.Width - 2 * 45;
            _headerTimer.Height = _header.AnchorBounds.Height;
            _headerTimer.FontName = "Raleway_SemiBoldItalic";
            _headerTimer.TextColor = 0xd9e9f6;
            _headerTimer.Align = TextFormatAlign.RIGHT;
            _headerTimer.VAlign = TextFormatVAlign.MIDDLE;
            _headerTimer.MouseEnabled = false;
            _headerTimer.Text = "menu.BONUS_ENDS".LocString(false) + "4h20m";
            // Both labels start at X 45; the timer is right-aligned within a width that leaves a
            // matching 45 margin on the right, so it sits at the far end of the header.
            _headerTimer.X = 45;
            _header.AddChild(_headerTimer);

            _starContainer = new ContainerControl();
            _starContainer.AnchorBounds = new Rectangle(0, 0, 115, 35);
            _header.AddChild(_starContainer);

            _starList = new List<BitmapBase>();

            // Always three stars; the loop count is fixed.
            for (int i = 0; i < 3; i++)
            {
                BitmapBase star = new BitmapBase();
                star.Img = achievements.icon_star;
                star.Height = _starContainer.AnchorBounds.Height;
                // Setting Height adjusts the vertical scale, and copying it to ScaleX keeps the
                // icon's proportions.
                star.ScaleX = star.ScaleY;

                _starList.Add(star);
                _starContainer.AddChild(star);
            }

            var sl = new HorizontalLayout();
            sl.HAnchor = HorizontalAnchor.CENTER;
            sl.VAnchor = VerticalAnchor.MIDDLE;
            sl.Container = _starContainer;
            // Relies on the title text having been set above, so TextWidth reflects the localized
            // string. The star row then starts 20 pixels after the title's end.
            _starContainer.X = _headerTitle.X + _headerTitle.TextWidth + 20;
        } // CreateHeader
    }
}
