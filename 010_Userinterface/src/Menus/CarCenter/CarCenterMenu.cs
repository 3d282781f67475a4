/*
 * Builds and runs a full-screen car collection menu: a titled window holding a two-row scrolling
 * grid of car project tiles, a footer with two ordering buttons, and a separate details view on
 * the pop-up layer. Tapping a tile opens the details view and hides the menu, background and
 * freemium-bar layers, and closing it restores them. Pushing the menu switches the audio state and
 * refreshes the list when the pushed building carries a progression component. Popping reverts the
 * audio, closes the details and detaches the details view. One tutorial-highlight index is shared
 * by the scroll, refresh, sort and details handlers, which clear and reapply the highlight on the
 * tile showing that data index.
 */
using Game.Components;
using Game.Components.PlayerProfile;
using Game.Progression;
using Game.Tutorial;
using System;
using UserInterface.Bridges;
using UserInterface.Bridges.PlayerProfile;
using static UserInterface.Widgets.FancyButton;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Cinematic.Player;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets.FlatGrey;
using UserInterface.Menus.HUD;
using UserInterface.Menus.Shop;
using UserInterface.Assets;
using Ixtarex.VSS;

namespace UserInterface.Menus.CarCenter
{
    class CarCenterMenu : MenuBase
    {
        /// <summary>
        /// Set from the pushed building in OnPush; Refresh runs only when this cast yields a
        /// component.
        /// </summary>
        private PlayerProgressionComponent _progression;
        private TopBarWindow _window;

        /// <summary>
        /// Looked up on every access and null while Root is null, so the ?. calls skip reporting
        /// then, while the plain calls expect the bridge to exist.
        /// </summary>
        private MenuInteractions _interactions => Root?.GetBridge<MenuInteractions>();

        private ScrollingList _carProjectListView;
        /// <summary>
        /// Data index of the car whose details are open, or -1 while the details view is closed.
        /// </summary>
        private int _currentCarIndex = -1;
        /// <summary>
        /// Data index of the tile carrying the tutorial highlight, or -1 for none; while set, it
        /// also makes OnSort ignore taps.
        /// </summary>
        private int _tutorialHighlight = -1;

        private Sprite _footer;
        private CarProjectDetailsView _carDetails;

        private CarProjectOrderButton _oderByMake;
        private CarProjectOrderButton _oderByUnlock;

        /// <summary>
        /// The tile area height is split evenly between these rows in Init.
        /// </summary>
        private const int _rows = 2;
        private const float _hMargins = 75.0f;
        private const float _vMargins = 5.0f;
        private const float _itemsSpacing = 0;
        /// <summary>
        /// Negative column spacing makes neighbouring columns overlap by 75 units; the list's outer
        /// bounds start at this same offset.
        /// </summary>
        private const float _itemsHSpacing = -75.0f;

        /// <summary>
        /// Height kept free at the bottom of the window content for the ordering footer; the tile
        /// area gets the rest.
        /// </summary>
        private const float _footerHeight = 90.0f;

        public CarCenterMenu() : base()
        {
            IsKeepingBelowVisible = true;
            RemovedFromStage += OnRemoved;
        }
        protected override void Init()
        {
            base.Init();
            var size = LocalViewport;

            // A full-viewport black rectangle at near-zero alpha stays invisible but still takes
            // touches, and its TouchEnd handler below closes the menu on a tap outside the window.
            var background = new Sprite();
            AddChild(background);
            Draw.DrawRectangle(size, 0x000000, background);
            background.Alpha = 0.00001f;

            var container = new ContainerControl();
            // The container starts below the HUD top bar and is shortened by the bar's height, so
            // the centred window sits in the space under the bar.
            container.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, size.Width, size.Height - HUD.HUD.topBarHeight);
            container.X = size.X;
            container.Y = size.Y + HUD.HUD.topBarHeight;
            container.MouseEnabled = false;
            AddChild(container);

            var slotsSize = MenuUtils.GetMenuSize(size, 0, 0);
            _window = new TopBarWindow(
                                    slotsSize.X,
                                    slotsSize.Y,
                                    "menu.CAR_CENTER".LocString(),
                                    TopBarWindow.Style.LargeMenu
             )
            {
                AnchorReference = AnchorReference.Parent,
                HAnchor = HorizontalAnchor.CENTER,
                VAnchor = VerticalAnchor.CENTER
            };
            container.AddChild(_window);

            var bg = new BitmapBase(common.bg_popup_big);
            bg.Width = _window.content.AnchorBounds.Width;
            bg.Height = _window.content.AnchorBounds.Height;
            _window.content.AddChild(bg);
            // Tile area height, that is, the window content minus the footer.
            var itemHeight = _window.content.AnchorBounds.Height - _footerHeight;

            // Written to a static, so every CarProjectView shares it; for example a content height
            // of 600 gives itemHeight 510 and a tile height of (510 - 10 - 0) / 2 = 250.
            CarProjectView.height = ((itemHeight - _vMargins * 2 - _itemsSpacing) / _rows);

            var layout = new GridLayout();
            layout.Orientation = GridLayout.GridLayoutOrientation.Vertical;
            layout.CellWidth = CarProjectView.width;
            layout.CellHeight = CarProjectView.height;
            layout.HSpacing = _itemsHSpacing;
            layout.VSpacing = _itemsSpacing;
            layout.HAnchor = HorizontalAnchor.LEFT;
            layout.VAnchor = VerticalAnchor.TOP;

            // Inner bounds are 150 narrower than the content and lose both vertical margins; outer
            // bounds begin at (-75, -5) to match the column overlap and the list's top margin.
            var innerRect = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _window.content.AnchorBounds.Width - 150, itemHeight - _vMargins * 2);
            var outerRect = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(_itemsHSpacing, -_vMargins, _window.content.AnchorBounds.Width, itemHeight);

            // The mask covers the full content width and the tile area height, and its input is
            // turned off so it does not catch taps meant for the tiles.
            var listmask = new RectangleSprite(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _window.content.AnchorBounds.Width, itemHeight), Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1F, -1.0F, -1F);
            listmask.MouseEnabled = listmask.MouseChildren = false;

            _carProjectListView = new ScrollingList(typeof(CarProjectView))
            {
                Layout = layout,
                InnerBounds = innerRect,
                OuterBounds = outerRect,
                Mask = listmask
            };
            _carProjectListView.X = _hMargins;
            _carProjectListView.Y = _vMargins;
            _carProjectListView.AddChild(listmask);

            // ItemData gives each displayed view its data index; ItemTap opens the details for
            // that index.
            _carProjectListView.ItemData += OnCarProjectData;
            _carProjectListView.ItemTap += OnCarProjectTap;

            var carProjectListView = _carProjectListView;
            carProjectListView.MoveBegin += OnMoveBegin;
            carProjectListView.MoveEnd += OnMoveEnd;

            _window.content.AddChild(_carProjectListView);

            // The details view spans the whole viewport and is added to the pop-up layer rather
            // than to this menu, so it stays shown when ShowCarDetails hides LayerMenus; OnPop
            // removes it again.
            _carDetails = new CarProjectDetailsView(size.Width, size.Height, Root.GetBridge<PlayerProfileBridge>(), _interactions);

            _carDetails.X = size.X;
            _carDetails.Y = size.Y;
            _carDetails.Visible = false;
            (Root.LayerPopUps).AddChild(_carDetails);

            _window.closeButton.onClick += () => CloseWindow();

            background.TouchEnd += (sender, touchEvent) => {
                CloseWindow();
            };

            CreateFooter();
        }

        public override void SetTutorialHighlight(int index, string name)
        {
            // While a highlight index is already stored, the new index is only recorded here; the
            // scroll-end and refresh handlers later apply the highlight to the stored index.
            if (_tutorialHighlight == -1)
            {
                var projectView = _carProjectListView.GetItemByDataIndex(index);
                _interactions.Highlight(projectView as Sprite, true, HighlightPriority.prio_tutorial);
            }

            _tutorialHighlight = index;
        }

        public override void ResetTutorialHighlight()
        {
            // Clears the highlight from the tile at the stored index before forgetting it, so the
            // scroll, refresh and details handlers stop reapplying it.
            if (_tutorialHighlight != -1)
            {
                var projectView = _carProjectListView.GetItemByDataIndex(_tutorialHighlight);
                _interactions.Highlight(projectView as Sprite, false, HighlightPriority.prio_tutorial);
            }
            _tutorialHighlight = -1;
        }

        public void GotoProject(int index)
        {
            // Clears the tutorial-priority highlight from every visible tile, then scrolls the
            // list by setting Value to the data index.
            var displayedItems = _carProjectListView.GetDisplayedItems();
            foreach (var displayitem in displayedItems)
            {
                _interactions.Highlight(displayitem as Sprite, false, HighlightPriority.prio_tutorial);
            }
            _carProjectListView.Value = index;
        }
        private void OnMoveBegin(object sender, MoveEventArgs e)
        {
            // A scroll that starts with a tutorial highlight removes it and unregisters this
            // menu's controls; OnMoveEnd registers the displayed tiles again and restores the
            // highlight when the scroll stops.
            if (_tutorialHighlight != -1)
            {
                var projectView = _carProjectListView.GetItemByDataIndex(_tutorialHighlight);
                _interactions.Highlight(projectView as Sprite, false, HighlightPriority.prio_tutorial);
                _interactions.ClearRegisteredControl(MenusTypes.CARCENTER, null);
            }
        }

        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();
            // Paired with the removal in UnregisterBaseListeners, so the details close button
            // calls CloseDetails only while the base listeners are registered.
            _carDetails.closeButton.onClick += CloseDetails;
        }

        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();
            _carDetails.closeButton.onClick -= CloseDetails;
        }

        private void OnMoveEnd(object sender, MoveEventArgs e)
        {
            if (_tutorialHighlight != -1)
            {
                var projectView = _carProjectListView.GetItemByDataIndex(_tutorialHighlight);
                _interactions.RegisterControl(MenusTypes.CARCENTER, _carProjectListView.GetDisplayedItems());
                _interactions.Highlight(projectView as Sprite, true, HighlightPriority.prio_tutorial);
            }

        }

        public override void OnBackKeyPress()
        {
            // Back first closes an open details view and only a second press closes the whole
            // menu.
            if (_carDetails.Visible)
            {
                CloseDetails();
            }
            else
            {
                CloseWindow();
            }
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            var audioGlobalActorComponent = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
            if (audioGlobalActorComponent != null)
            {
                // Switches to the collection audio state for as long as the menu is shown; OnPop
                // sets the tycoon state again.
                audioGlobalActorComponent.SetState("AE_ST_GameMode", "ST_GameMode_MyCollection");
            }

            var param = e.Param as MenuParams;
            // The pushed parameter must be a MenuParams with a building; its progression is cast
            // with as, so a different type leaves _progression null and skips Refresh.
            _progression = param.building.PlayerProgression as PlayerProgressionComponent;

            if (_progression != null)
            {
                Refresh();
            }

            var index = -1;

            if (index != -1)
            {
                GotoProject(index);
                ShowCarDetails(index);
            }

            // Tells the interactions bridge the car center is shown, after the list has been
            // filled.
            _interactions?.StateChanged(MenusTypes.CARCENTER, MenuInteractions.MenuStates.Shown);
        }

        private void ShowCarDetails(int index)
        {
            // Removes tutorial highlights from visible tiles before the details cover the list.
            var displayedItems = _carProjectListView.GetDisplayedItems();
            foreach (var displayitem in displayedItems)
            {
                _interactions.Highlight(displayitem as Sprite, false, HighlightPriority.prio_tutorial);
            }
            _currentCarIndex = index;
            _carDetails.Show();

            _interactions?.StateChanged(MenusTypes.CARPREVIEW, MenuInteractions.MenuStates.Shown);

            // These three layers are hidden while details are open; CloseDetails makes the same
            // three visible again.
            Root.LayerFreemiumBar.Visible = false;
            Root.LayerMenus.Visible = false;
            Root.LayerBackground.Visible = false;
        }
        protected override void OnPop(object sender, EventArgs e)
        {
            var audioGlobalActorComponent = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
            if (audioGlobalActorComponent != null)
            {
                audioGlobalActorComponent.SetState("AE_ST_GameMode", "ST_GameMode_Tycoon");
            }

            // Details are closed before the pop so the hidden layers are restored and the
            // preview-hidden state is reported first.
            if (_carDetails.Visible)
            {
                CloseDetails();
            }

            _interactions?.StateChanged(MenusTypes.CARCENTER, MenuInteractions.MenuStates.Hidden);
            // The details view lives on the shared pop-up layer, so it has to be removed here
            // explicitly.
            Root.LayerPopUps.RemoveChild(_carDetails);
            base.OnPop(sender, e);
        }

        void OnRemoved(object sender, EventArgs e)
        {

        }

        void Refresh()
        {
            // The scroll position is read before the item count is reset and written back
            // afterwards, so the list keeps its offset.
            float position = _carProjectListView.Position;

            if (_tutorialHighlight != -1)
            {
                var projectView = _carProjectListView.GetItemByDataIndex(_tutorialHighlight);
                _interactions.Highlight(projectView as Sprite, false, HighlightPriority.prio_tutorial);
            }

            _carProjectListView.ItemCount = 0;

            _carProjectListView.Position = position;

            // Registered controls are cleared and then set to the tiles shown now, and the
            // tutorial highlight is reapplied to the tile at its data index.
            _interactions.ClearRegisteredControl(MenusTypes.CARCENTER, null);
            _interactions.RegisterControl(MenusTypes.CARCENTER, _carProjectListView.GetDisplayedItems());

            if (_tutorialHighlight != -1)
            {
                var projectView = _carProjectListView.GetItemByDataIndex(_tutorialHighlight);
                _interactions.Highlight(projectView as Sprite, true, HighlightPriority.prio_tutorial);
            }
        }

        void StartResearch(string carProjectId)
        {

        }

        void SpeedUpResearch(string carProjectId)
        {

        }

        void ClaimCar(string carProjectId)
        {
            // Reports a button press on the car center to the interactions bridge.
            _interactions.StateChanged(MenusTypes.CARCENTER, MenuInteractions.MenuStates.ButtonPressed);
        }

        void Find(ITask task)
        {
            // Hint takes precedence over AltHint, and with neither set nothing happens; Stage and
            // MenuStack are captured before CloseWindow pops this menu and are used after the pop.
            if (task.Hint != null)
            {
                var stage = Stage;
                CloseWindow();
                Redirector.Redirect(task.Hint.Data.MenuID, task.Hint, stage, false, false);
            }
            else if (task.AltHint != null)
            {
                var menus = Root.MenuStack;
                CloseWindow();
                // Opens the shop on the tab and building taken from the alternative hint.
                menus.Push(typeof(ShopMenu), new ShopMenuArg{ tabID = task.AltHint.MenuTypeID, buildingID = task.AltHint.Id });
            }
        }

        void SelectNext()
        {
        }

        void SelectPrevious()
        {
        }

        void CloseDetails()
        {
            // With a tutorial highlight active, scrolls back to that project so its tile is on
            // screen when the list shows again.
            if (_tutorialHighlight != -1)
            {
                GotoProject(_tutorialHighlight);
            }
            _currentCarIndex = -1;
            _interactions?.StateChanged(MenusTypes.CARPREVIEW, MenuInteractions.MenuStates.Hidden);
            _carDetails.Hide();
            Root.LayerFreemiumBar.Visible = true;
            Root.LayerMenus.Visible = true;
            Root.LayerBackground.Visible = true;
        }

        void CloseWindow()
        {
            // Details are closed first so the hidden layers come back before this menu is popped.
            if (_carDetails.Visible)
            {
                CloseDetails();
            }

            MenuStack.Pop();
        }

        void OnCarProjectTap(object sender, ListViewItemEventArgs e)
        {
            // The tapped tile's data index becomes the current car for the details view.
            ShowCarDetails(e.ItemIndex);
            var slotView = e.DisplayItem as CarProjectView;
        }

        void OnCarProjectData(object sender, ListViewItemEventArgs e)
        {
            // An index of -1 carries no data, so the view is left unchanged.
            if (e.ItemIndex == -1)
            {
                return;
            }
            var slotView = e.DisplayItem as CarProjectView;

            slotView.Index = e.ItemIndex;
        }

        private void CreateFooter()
        {
            _footer = new Sprite();
            _window.content.AddChild(_footer);
            // The footer background spans the content width at footer height, tinted dark blue.
            var colorBackGround = new NineSliceSprite("Menus/assets/png/" + common.panel_bg, _window.content.AnchorBounds.Width, _footerHeight, 0f, 0f, 0f, 0f);
            Colorize.Tint(colorBackGround, 0x082441);
            _footer.AddChild(colorBackGround);
            var textLabel = new TextBase()
            {
                FontName = "rajdhani_semibold",
                TextColor = 0x356090,
                Align = TextFormatAlign.LEFT,
                VAlign = TextFormatVAlign.MIDDLE,
                FontSize = 40,
                AntiSpillType = AntiSpillType.None,
                Height = _footerHeight
            };
            _footer.AddChild(textLabel);
            textLabel.Text = "menu.ORDERING".LocString();
            // Places the footer flush with the bottom of the window content, below the tile area.
            _footer.Y = _window.content.AnchorBounds.Height - _footer.Height;

            // Ordering by unlock starts selected; OnSort moves the selection between the two
            // buttons.
            _oderByUnlock = new CarProjectOrderButton() {
                Selected = true,
                Label = "menu.level_tab".LocString()
            };
            _oderByUnlock.TouchTap += OnSort;
            _footer.AddChild(_oderByUnlock);

            _oderByMake = new CarProjectOrderButton()
            {
                Label = "menu.make_tab".LocString()
            };
            _oderByMake.TouchTap += OnSort;


            _footer.AddChild(_oderByMake);
            // Laid out right to left: the make button ends 20 units from the right edge, the
            // unlock button overlaps it by 25, and the label ends 50 units left of the unlock
            // button.
            _oderByMake.X = colorBackGround.Width - _oderByMake.AnchorBounds.Width - 20;
            _oderByUnlock.X = _oderByMake.X - _oderByUnlock.Width + 25;

            textLabel.X = _oderByUnlock.X - textLabel.TextWidth - 50;
        }

        private void OnSort(object sender, TouchEventArgs touchEvent)
        {
            // Sorting is locked while a tutorial highlight is active, so the highlighted tile's
            // index is kept.
            if (_tutorialHighlight != -1)
                return;
            // Both buttons are cleared and only the touched one is selected, so exactly one
            // ordering stays selected before the list refreshes.
            _oderByUnlock.Selected = false;
            _oderByMake.Selected = false;

            var selectedItem = touchEvent.CurrentTarget as CarProjectOrderButton;
            selectedItem.Selected = true;
            Refresh();
        }
    }
}
