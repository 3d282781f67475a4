/*
 * Builds a research-centre rewards preview: a dimmed full-viewport backdrop, a window centred on
 * the viewport, a footer holding a continue button, and a container with a horizontal layout for
 * rewards. Everything is created once in ElementsSetup after the base setup. Both the continue
 * button and the window's close button only hide the popup. The rewards container and its layout
 * are kept in fields.
 */
namespace UserInterface.Popups
{
    using Ixtarex.Aspects;
    using Game;
    using Game.Components;
    using Game.Utils;
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Filters;
    using Ixtarex.Engine.UI.Flash.Geom;
    using Ixtarex.Engine.UI.Flash.Text;
    using Ixtarex.Engine.UI.Layout;
    using Ixtarex.Engine.UI.Sprites;
    using UserInterface.Controls;
    using UserInterface.Widgets;
    using UserInterface.Widgets.FlatGrey;
    using UserInterface.Utilities;

    public class ResearchProjectRewardsPreview : PopupBase
    {
        protected override void ElementsSetup()
        {
            base.ElementsSetup();

            var localViewPort       = LocalViewport;

            // Hidden. It exists only to supply the 1800x800 size used for the window below.
            var internalRectangle   = new RectangleSprite(new Rectangle(0,0,1800,800),Color32.Black, Color32.ParseHex("#000055"));
            internalRectangle.Visible = false;
            AddChild(internalRectangle);

            // Covers the whole viewport at 70% opacity behind the window.
            var background          = new RectangleSprite(localViewPort,Color32.Black, Color32.ParseHex("#000055")) { Alpha = 0.7f };
            AddChild(background);

            _window = new TopBarWindow(internalRectangle.Width,internalRectangle.Height,"menu.RESEARCH_CENTER".LocString())
            {
                AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Viewport,
                HAnchor         = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Center,
                VAnchor         = Ixtarex.Engine.UI.Layout.VerticalAnchor.Center,
                VPadding        = 50,
            };
            AddChild(_window);
            // The close button shares the continue handler, so both paths just hide the popup.
            _window.closeButton.onClick += OnContinue;

            // footer with continue button
            var footer      = new ContainerControl();
            footer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _footerHeight);
            // Pins the footer to the bottom of the content. A content height of 700 puts it at Y
            // 500.
            footer.Y        = _window.content.AnchorBounds.Height - _footerHeight;
            _window.content.AddChild(footer);

            var footerBg    = new RectangleSprite(new Rectangle(0,0,footer.AnchorBounds.Width,_footerHeight),Color32.Black,Color32.ParseHex("#222632"));
            footer.AddChild(footerBg);

            _continueButton = MenuUtils.CreateNineSliceButton(320, 80,"Menus/assets/png/"+UserInterface.Assets.common.btn_generique_green,"//Continue", 40, 3814706, TextFormatAlign.Center);
            footer.AddChild(_continueButton);
            _continueButton.onClick += OnContinue;

            // Centres the button in the footer. With a footer width of 1800 and a 320-wide button,
            // X = 900 - 160 = 740. With a height of 200 and an 80-high button, Y = 100 - 40 = 60.
            _continueButton.X  = footerBg.X + footerBg.Width * 0.5f - _continueButton.Width * 0.5f;
            _continueButton.Y  = footerBg.Y + footerBg.Height * 0.5f - _continueButton.Height * 0.5f;

            // rewards
            _rewardsContainer                           = new ContainerControl();
            // The height subtracts the footer plus 50. Offset by 25, the container ends at content
            // height minus 225, which leaves a 25-unit gap above the footer.
            _rewardsContainer.AnchorBounds              = new Rectangle(0,0,_window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - _footerHeight - 50);
            _rewardsContainer.Y                         = _rewardsMargins;
            _window.content.AddChild(_rewardsContainer);

            _rewardsLayout                  = new HorizontalLayout();
            _rewardsLayout.HAnchor          = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Center;
            _rewardsLayout.VAnchor          = Ixtarex.Engine.UI.Layout.VerticalAnchor.Center;
            _rewardsLayout.HSpacing         = 15;
            // Arranges rewards in a row, 15 apart and centred in the rewards container.
            _rewardsLayout.Container        = _rewardsContainer;
        }

        void OnContinue()
        {
            Hide();
        }

        TopBarWindow                _window;
        HorizontalLayout            _rewardsLayout;
        ContainerControl            _rewardsContainer;
        FancyButton                 _continueButton;

        const float                 _rewardsMargins = 25;
        const float                 _footerHeight = 200;
    }
}
