/*
 * Fills the viewport and draws one arrow image, 300 wide and centered, whenever the view is added
 * to the stage.
 */
using UserInterface.Assets;
using UserInterface.Menus.CarCenter.Utils;

namespace UserInterface.Menus.CarCenter.Customization.SubViews
{
    using Controls;

    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Geom;

    public class CarCustomizationRootSubView : CarCustomizationSubView
    {
        public CarCustomizationRootSubView()
        {
            this.AddedToStage  += Init;
        }

        private void Init(object sender, System.EventArgs e)
        {
            Rectangle lb = this.LocalViewport;
            this.AnchorBounds = new Rectangle(0, 0, lb.Width, lb.Height);

            BitmapBase arrow = new BitmapBase
            {
                Img = "Menus/assets/png/" + common.upgrade_arrow,
                Width = 300
            };
            // Copying ScaleX, as set by the Width assignment, into ScaleY keeps the image's aspect
            // ratio.
            arrow.ScaleY = arrow.ScaleX;
            this.AddChild(arrow);

            // Centers the arrow: in a view 1000 wide, X is 500 - 150 = 350.
            arrow.X = this.AnchorBounds.Width * 0.5f - arrow.Width * 0.5f;
            arrow.Y = this.AnchorBounds.Height * 0.5f  - arrow.Height * 0.5f;
        }
    }
}
