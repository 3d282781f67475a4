/*
 * Shows a popup for when the player lacks a token: it dims the screen, centres a fixed-size
 * window, and fills it with a header naming the token and a row of views on where it can be
 * earned. ElementsSetup builds the dimming layer and the window, and Show later stores the
 * arguments and builds the content inside that window. CreateHeader must run before
 * CreateSourceView, because the intro label is placed from the header's position and height. The
 * popup hides itself when the menu stack changes, when a redirection fires, or when the close
 * button is tapped.
 */
using Game;
using Game.Data;
using Game.Utils;
using Game.Components.PlayerProfile;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Widgets.FlatGrey;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Geom;
using Game.Components.Utils;
using UserInterface.Config;
using UserInterface.Menus.HUD;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.Popups.BlueprintPopup
{
    /// <summary>
    /// Argument object read from PopupData.Data; leaving IsEvent at false gives the three-source
    /// layout, while true gives a single source and token-specific text.
    /// </summary>
    public class DustFinderPopupArgs
    {
        public Token TokenCost;
        public bool IsEvent = false;
    }

    public class DustFinderPopup : PopupBase
    {
        /// <summary>
        /// Height of the header band, which is also used to centre the icon vertically inside it.
        /// </summary>
        const float _headerHeight = 130f;

        #region Variables

        RectangleSprite _blocker;
        ContainerControl _header;
        BitmapBase _headerIco;
        TextBase _headerLabel;
        TextBase _middleLabel;
        ContainerControl _middleContainer;
        TopBarWindow _window;
        DustFinderPopupArgs _data;

        #endregion

        public DustFinderPopup()
        {
        }

        #region Events

        protected override void AddBaseEventListeners()
        {
            base.AddBaseEventListeners();

            // Both subscriptions are undone in RemoveBaseEventListeners, so the handlers are not
            // left attached after the listeners are removed.
            Redirector.OnRedirection += OnRedirection;
            Stage.GetRoot().MenuStack.StackChanged += OnStackChange;
        }

        /// <summary>
        /// Any push or pop on the menu stack closes the popup, so it is not left over a different
        /// menu.
        /// </summary>
        void OnStackChange(object sender, MenuEventArgs e)
        {
            Hide();
        }

        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();

            Stage.GetRoot().MenuStack.StackChanged -= OnStackChange;
            Redirector.OnRedirection -= OnRedirection;
        }

        void OnRedirection()
        {
            Hide();
        }

        #endregion

        #region Pop up handling

        public override void Show(PopupData data)
        {
            base.Show(data);
            // The as cast yields null for any other argument type, and both builders below
            // dereference _data and TokenCost.Name, so callers must pass DustFinderPopupArgs with
            // a token set.
            _data = data.Data as DustFinderPopupArgs;
            // Order matters: CreateSourceView reads _header's Y and height to place its label.
            CreateHeader();
            CreateSourceView();
        }

        #endregion
        
        protected override void ElementsSetup()
        {
            base.ElementsSetup();

            var vp = LocalViewport;

            // A viewport-sized black rectangle at 30% alpha dims everything behind the popup.
            _blocker = new RectangleSprite(vp, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black);
            _blocker.Alpha = 0.3f;
            AddChild(_blocker);

            var content = new ContainerControl();
            // The content area excludes the HUD top bar: it is shortened by topBarHeight and
            // shifted down by the same amount.
            content.AnchorBounds = new Rectangle(0f, 0f, vp.Width, vp.Height - HUD.topBarHeight);
            content.X = vp.X;
            content.Y = vp.Y + HUD.topBarHeight;
            content.MouseEnabled = false;
            AddChild(content);

            // main window
            var window = _window = new TopBarWindow(1265, 830, "menu.MISSING_RESOURCES".LocString(), TopBarWindow.Style.LargeMenu, 0f);
            // The window is anchored to the viewport centre, not to the content container it is
            // added to.
            window.AnchorReference = AnchorReference.Viewport;
            window.HAnchor = HorizontalAnchor.Center;
            window.VAnchor = VerticalAnchor.Center;
            window.closeButton.TouchTap += OnClose;
            content.AddChild(window);
        }

        void CreateSourceView()
        {
            #region Introduction label

            _middleLabel = new TextBase();
            _middleLabel.Width = _window.content.AnchorBounds.Width;
            _middleLabel.Height = 55f;
            _middleLabel.FontSize = 30;
            _middleLabel.FontName = "rajdhani_semibold";
            _middleLabel.TextColor = 0xC3EBFEu;
            _middleLabel.Filters = TextColors.LightBlueShadow;
            _middleLabel.AntiSpillType = AntiSpillType.None;
            _middleLabel.Multiline = true;
            _middleLabel.Align = TextFormatAlign.Center;
            _middleLabel.VAlign = TextFormatVAlign.Center;
            _middleLabel.Text = "menu.RESEARCH_POINT_CAN_BE_EARNED".LocString();
            // With the header at Y 60 and 130 high, the label sits at 60 + 130 + 40 = 230.
            _middleLabel.Y = _header.Y + _header.AnchorBounds.Height + 40;
            _window.content.AddChild(_middleLabel);

            #endregion

            #region middle container

            var middleContainer = _middleContainer = new ContainerControl();
            middleContainer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, 470f);
            // Bottom-aligns the 470-high source row inside the window content.
            middleContainer.Y = _window.content.AnchorBounds.Height - middleContainer.AnchorBounds.Height;
            _window.content.AddChild(middleContainer);

            var lvl = GameDll.World.GetPlayerProfile().Level;
            HorizontalLayout middleLayout;

            #region default case

            if (!_data.IsEvent)
            {
                for (int i = 0; i < 3; ++i)
                {
                    var source = new BlueprintSourceView();
                    // Non-event popups show the source views at indexes 0, 1 and 2, each given the
                    // player's level.
                    source.SetContent(i, lvl);
                    middleContainer.AddChild(source);
                }
            }

            #endregion

            #region special case with _data.IsEvent = true

            else
            {
                // Replaces the generic intro text with one naming the token, with only the name
                // upper-cased.
                _middleLabel.Text = "menu.TOKENS_CAN_BE_EARNED".LocString(_data.TokenCost.Name.ToLocalUpper());

                var source = new BlueprintSourceView();
                // Index 3 is used only in the event case.
                source.SetContent(3, lvl);
                middleContainer.AddChild(source);
            }

            #endregion

            // The layout is bound to the container after all the source views are added, centring
            // them as one row.
            middleLayout = new HorizontalLayout();
            middleLayout.HAnchor = HorizontalAnchor.Center;
            middleLayout.VAnchor = VerticalAnchor.Center;
            middleLayout.Container = middleContainer;

            #endregion
        }

        void CreateHeader()
        {
            #region Header

            var header = _header = new ContainerControl();
            header.AnchorBounds = new Rectangle(0f, 0f,
                _window.content.AnchorBounds.Width,
                _headerHeight);
            header.Y = 60;
            _window.content.AddChild(header);

            // A 50% black band the same size as the header lies behind the icon and label.
            var rs = new RectangleSprite(header.AnchorBounds, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black);
            rs.Alpha = 0.5f;
            header.AddChild(rs);

            #endregion

            #region Image

            var img = _headerIco = new BitmapBase();
            // Without a token the bitmap has no image, but it is still sized and placed.
            if (_data.TokenCost != null)
            {
                img.Img = _data.TokenCost.ProductionWheelIcon;
            }
            img.Height = 170;
            // Copying ScaleY into ScaleX after setting Height keeps the icon's aspect ratio.
            img.ScaleX = img.ScaleY;
            header.AddChild(img);
            img.X = 45;
            // Centring gives 65 − 85 = −20, so the 170-high icon overhangs the 130-high band by 20
            // above and 20 below.
            img.Y = (header.AnchorBounds.Height * 0.5f) - (img.Height * 0.5f);

            #endregion

            #region Label

            var headerLabel = _headerLabel = new TextBase();
            headerLabel.Width = header.AnchorBounds.Width;
            headerLabel.Height = header.AnchorBounds.Height;
            headerLabel.FontSize = 45;
            headerLabel.FontName="rajdhani_semibold";
            headerLabel.TextColor = 0xFD254Du;
            headerLabel.Filters = TextColors.LightRedShadow;
            headerLabel.AntiSpillType = AntiSpillType.None;
            headerLabel.Multiline = true;
            headerLabel.Align = TextFormatAlign.Center;
            headerLabel.VAlign = TextFormatVAlign.Center;
            // Unlike the intro text, the whole formatted string is upper-cased here, not just the
            // token name.
            headerLabel.Text = "menu.NOT_ENOUGH_TOKEN".LocString(_data.TokenCost.Name).ToLocalUpper();
            header.AddChild(headerLabel);

            #endregion
        }

        void OnClose(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            // Reports the close as a cancel event; the null-conditional skips the report when no
            // tracker exists.
            HUDTrackerUtils.Tracker?.CustomEvent("BlueprintShopMenu", "OnMissingRessourcesClose", HUDTrackerComponent.MenuEventType.Cancel, 0);
            Hide();
        }
    }
}
