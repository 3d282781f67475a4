/*
 * Shows the cars of one make in a menu, with a header box of counts and a horizontally scrolling
 * list of car views. Tapping a car either pushes a research detail menu for blueprint entries or
 * opens a full-screen details popup. Init builds the display tree: a blocker, a content container
 * below the top bar, a window with a top container and a bottom container holding the list, and
 * the details view on the popup layer. OnPush takes a MakeMenuArg, stores its car list, fills the
 * header and sizes the list, which then asks OnItemData for each shown view's content. A
 * progression event keeps shown views in step with car state changes, and the close paths hide the
 * details popup before popping.
 */
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UserInterface.Bridges;
using static UserInterface.Bridges.MenuInteractions;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Controls;
using UserInterface.Menus.CarCenter.MakeMenuComponents;
using UserInterface.Menus.HUD;
using UserInterface.Utilities;
using static UserInterface.Widgets.FancyButton;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Menus.CarCenter
{
    public class MakeMenu : MenuBase, IFastAccess
    {
        /// <summary>
        /// Backs the scrolling list, so an item index from a list event is also an index into this
        /// list. OnPush replaces it with the pushed argument's list reference, and OnCarInfoChanged
        /// writes new entries into that same list object.
        /// </summary>
        private List<PlayerProgressionComponent.ICarInfo> _carInfoList = new List<PlayerProgressionComponent.ICarInfo>();

        private TopBarWindow _window;
        private RectangleSprite _blocker;
        private ScrollingList _carsList;
        private ContainerControl _bottomContainer;
        private ContainerControl _topContainer;
        private CarProjectDetailsView _carDetails;

        private MakeMenuMakeBox _makeMenuMakeBox;
        private MakeMenuAmpProgression _makeAMPProgressBar;

        /// <summary>
        /// Holds the index of the car shown in the details popup. ShowCarDetails sets it and
        /// CloseDetails resets it to -1.
        /// </summary>
        private int _currentCarIndex;
        private string _currentCarClass;
        /// <summary>
        /// Used as the HSpacing of the list's horizontal layout, so the negative value places each
        /// car view 60 units closer to its neighbour than its width alone would.
        /// </summary>
        private const float _itemsSpacing = -60.0f;

        public MakeMenu()
        {
        }

        protected override void Init()
        {
            base.Init();

            var localViewport = LocalViewport;
            //Creation of the blocker to be clickable
            _blocker = new RectangleSprite(localViewport, Color32.Black, Color32.Black, 1.0f);
            _blocker.Alpha = 0.000001f; //alpha 0 does not work to receive the tapping events
            _blocker.Name = "blocker"; //Name is for artists. Developers can use DebugName!
            AddChild(_blocker);

            var contentContainer = new ContainerControl();
            // The container is as high as the viewport minus the HUD top bar and is shifted down
            // by that bar's height, so the centered window sits in the area below the bar.
            contentContainer.AnchorBounds = new Rectangle(0, 0, localViewport.Width, localViewport.Height - HUD.HUD.topBarHeight);
            contentContainer.X = localViewport.X;
            contentContainer.Y = localViewport.Y + HUD.HUD.topBarHeight;
            contentContainer.MouseEnabled = false;
            contentContainer.Name = "CenterContainer"; //Name is for artists. Developers can use DebugName!
            AddChild(contentContainer);

            var windowSize = MenuUtils.GetMenuSize(localViewport, 0, 0);
            _window = new TopBarWindow(windowSize.X, windowSize.Y, "menu.AUTOMAKER_HUB".LocString(), TopBarWindow.Style.LargeMenu);
            _window.AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Viewport;
            _window.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Center;
            _window.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Center;
            _window.Name = "window"; //Name is for artists. Developers can use DebugName!
            contentContainer.AddChild(_window);

            _window.content.Name = "WindowContent"; //Name is for artists. Developers can use DebugName!

            // The top container must be built first, because the bottom container's height is
            // computed from the top container's height.
            CreateTopContainer();
            CreateBottomContainer();

            //Set only the position of the car details
            _carDetails = new CarProjectDetailsView(localViewport.Width, localViewport.Height, Root.GetBridge<PlayerProfileBridge>(), this.Interactions);
            // The details view covers the whole viewport and lives on the popup layer rather than
            // in this menu. It stays hidden until ShowCarDetails, and OnPop removes it from that
            // layer.
            _carDetails.X = localViewport.X;
            _carDetails.Y = localViewport.Y;
            _carDetails.Visible = false;
            Root.LayerPopUps.AddChild(_carDetails);
           
        }

        private void CreateTopContainer()
        {
            _topContainer = new ContainerControl();
            // The top area spans the full width of the window content and has a fixed height of
            // 410.
            _topContainer.AnchorBounds = new Rectangle(0, 0,
                _window.content.AnchorBounds.Width, 410);
            _topContainer.AnchorReference = AnchorReference.Viewport;
            _topContainer.HAnchor = HorizontalAnchor.Center;
            _topContainer.VAnchor = VerticalAnchor.Top; 
            _window.content.AddChild(_topContainer);

           

            _makeMenuMakeBox = new MakeMenuMakeBox();
            _makeMenuMakeBox.X = 10;
            _makeMenuMakeBox.Y = 15;
            _topContainer.AddChild(_makeMenuMakeBox);

            _makeAMPProgressBar = new MakeMenuAmpProgression();
            // Right-aligns the progress bar with a 10-unit margin. For example, content 1200 wide
            // and a bar 300 wide give X = 1200 - 300 - 10 = 890.
            _makeAMPProgressBar.X = _window.content.AnchorBounds.Width - _makeAMPProgressBar.AnchorBounds.Width - 10;
            _makeAMPProgressBar.Y = 15;
            _topContainer.AddChild(_makeAMPProgressBar);
        }

        private void CreateBottomContainer()
        {
            _bottomContainer = new ContainerControl();
            // The bottom area takes the height left under the top area. For example, content 900
            // high minus the 410 top area leaves 490.
            _bottomContainer.AnchorBounds = new Rectangle(0, 0,
                _window.content.AnchorBounds.Width,
                _window.content.AnchorBounds.Height - _topContainer.AnchorBounds.Height);
            _bottomContainer.AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Viewport;
            _bottomContainer.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Center;
            _bottomContainer.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Bottom;
            _window.content.AddChild(_bottomContainer);

            HorizontalLayout vsLayout = new HorizontalLayout();
            vsLayout.HSpacing = _itemsSpacing;
            vsLayout.HAnchor = HorizontalAnchor.Left;
            vsLayout.VAnchor = VerticalAnchor.Top;

            // The inner bounds are 45 units narrower than the outer bounds, which match the bottom
            // container. The mask is the size of the outer bounds, ignores mouse input, and is
            // both set as the list's Mask and added as its child.
            var innerBounds = new Rectangle(0, 0, _bottomContainer.AnchorBounds.Width - 45, _bottomContainer.AnchorBounds.Height);
            var outerBounds = new Rectangle(0, 0, _bottomContainer.AnchorBounds.Width, _bottomContainer.AnchorBounds.Height);
            var mask = new RectangleSprite(new Rectangle(0, 0, _bottomContainer.AnchorBounds.Width, _bottomContainer.AnchorBounds.Height), Color32.Black, Color32.Black, 1.0f)
            {
                MouseEnabled = false,
                MouseChildren = false
            };

            // The list creates its display items as MakeMenuCarView instances, and their content
            // comes from the ItemData handler.
            _carsList = new ScrollingList(typeof(MakeMenuCarView))
            {
                Layout = vsLayout,
                InnerBounds = innerBounds,
                OuterBounds = outerBounds,
                Mask = mask
            };

            _carsList.Y = 0;
            _carsList.AddChild(mask);
            _bottomContainer.AddChild(_carsList);
        }

        private void OnItemData(object sender, ListViewItemEventArgs e)
        {
            // The cast holds because the list was built with MakeMenuCarView as its item type.
            // e.ItemIndex must be within _carInfoList, which holds because ItemCount is set from
            // that list's count.
            MakeMenuCarView view = e.DisplayItem as MakeMenuCarView;
            view.SetContent(_carInfoList[e.ItemIndex]);
        }

        protected override void OnPush(object sender, Ixtarex.Engine.UI.Controls.MenuEventArgs e)
        {
            base.OnPush(sender, e);
            // The push parameter must be a MakeMenuArg; it is used without a null check.
            var arg = e.Param as MakeMenuArg;
            _currentCarClass = arg.ClassID;
            _carInfoList = arg.projectList;

            // Looks up the car make whose Id equals the class ID. If no make matches,
            // FirstOrDefault yields null, and that null is passed on to the header box.
            var item = Game.Data.Cars.CarMakes.Table.Where(cm => cm.Id == _currentCarClass).FirstOrDefault();                                                                                                                                                                    
            int numItems = _carInfoList.Count;
            int unlockedItems = 0;
            for (int i = 0; i < _carInfoList.Count; i++)
            {
                //Count unlocked items
                if (_carInfoList[i].IsUnlocked)
                {
                    unlockedItems++;
                }
            }
            // Total and unlocked counts go to the header. For example, five cars with two unlocked
            // give SetContent(item, 5, 2).
            _makeMenuMakeBox.SetContent(item, numItems, unlockedItems);                                     

            // Sizes the list from the new car list; the list fills each shown view through
            // ItemData.
            _carsList.ItemCount = _carInfoList.Count;

        }

        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
            // Closes the details first so the root layers it hid become visible again, then
            // detaches the popup view from the popup layer.
            if (_carDetails.Visible)
            {
                CloseDetails();
            }

            Root.LayerPopUps.RemoveChild(_carDetails);
        }

        public override void OnBackKeyPress()
        {
            // Back closes the details popup when it is open and leaves the menu itself in place;
            // otherwise it closes the menu.
            if (_carDetails.Visible)
            {
                CloseDetails();
            }
            else
            {
                CloseWindow();
            }
        }

        private void CloseWindow(bool fromRedirect = false)
        {
            if (_carDetails != null && _carDetails.Visible)
            {
                CloseDetails();
            }
            // With fromRedirect, every menu above the HUD is popped. Otherwise only the top menu
            // is popped.
            if (fromRedirect)
            {
                MenuStack.PopAllAbove(typeof(HUD.HUD));
            }
            else
            {
                MenuStack.Pop();
            }
        }

        private void CloseDetails()
        {
            _currentCarIndex = -1;

            // Tells the tutorial interactions that car details are hidden. The call is skipped
            // when Interactions is null.
            Interactions?.StateChanged(Game.Tutorial.MenusTypes.CarDetails, MenuInteractions.MenuStates.Hidden);

            _carDetails.Hide();

            // Restores the three layers that ShowCarDetails hid.
            Root.LayerFreemiumBar.Visible = true;
            Root.LayerMenus.Visible = true;
            Root.LayerBackground.Visible = true;
        }

        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();
            // Each subscription here has a matching removal in UnregisterBaseListeners, and the
            // two methods must stay in step.
            _window.closeButton.TouchTap += OnCloseButton;

            _carsList.ItemTap += OnItemTap;
            _carsList.ItemData += OnItemData;

            _carDetails.closeButton.onClick += CloseDetails;

            // Subscribes to the player progression's car state event so list entries can be
            // refreshed while the menu is shown.
            Game.GameDll.World.GetPlayerProgression().OnCarInfoStateChanged += OnCarInfoChanged;
        }

        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();
            _window.closeButton.TouchTap -= OnCloseButton;

            _carsList.ItemData -= OnItemData;
            _carsList.ItemTap -= OnItemTap;

            _carDetails.closeButton.onClick -= CloseDetails;

            Game.GameDll.World.GetPlayerProgression().OnCarInfoStateChanged -= OnCarInfoChanged;
        }

        private void OnCarInfoChanged(PlayerProgressionComponent.ICarInfo carInfo)
        {
            // A null Stage means the menu is not on the display tree, so the update is skipped.
            if (Stage == null)
                return;

            // Matches by Data.Id. When nothing matches, FirstOrDefault gives null, IndexOf returns
            // -1 unless the list holds a null entry, and the handler returns.
            int cind = _carInfoList.IndexOf(_carInfoList.Where(pr => pr.Data.Id == carInfo.Data.Id).FirstOrDefault());
            if (cind == -1)
                return;

            // Storing the new info means views the list fills later through OnItemData get the
            // current state.
            _carInfoList[cind] = carInfo;

            // Only views currently on screen are refreshed directly, by comparing each view's car
            // Id with the changed car's Id.
            DisplayObject[] displayItems = _carsList.GetDisplayedItems();
            for (int i = 0; i < displayItems.Count(); i++)
            {
                if ((displayItems[i] as MakeMenuCarView).CarInfoData.Data.Id == carInfo.Data.Id)
                {
                    (displayItems[i] as MakeMenuCarView).SetContent(carInfo);
                }
            }
        }

        private void OnItemTap(object sender, ListViewItemEventArgs e)
        {
            var view = e.DisplayItem as MakeMenuCarView;
            // Blueprint entries open the research detail menu with the view's make Id and the car
            // info at the tapped index. Other entries open the details popup.
            if (view.IsBluePrint)
            {
                ResearchProjectDetailArgs arg = new ResearchProjectDetailArgs();
                arg.MakeId = view.CarMakeData.Id;
                arg.CarInfo = _carInfoList[e.ItemIndex];
                MenuStack.Push(typeof(ResearchProjectDetail), arg);
            }
            else
            {
                ShowCarDetails(view);
            }
        }

        private void ShowCarDetails(MakeMenuCarView item)
        {
            // Gets the view's index from the list and uses it to read _carInfoList. The player's
            // current level is passed along with that car info.
            int index = _carsList.GetItemIndex(item);
            _currentCarIndex = index;
            _carDetails.SetContent(_carInfoList[index], false, Game.GameDll.World.GetPlayerProfile().Level);
            _carDetails.Show();

            Interactions?.StateChanged(Game.Tutorial.MenusTypes.CarDetails, MenuInteractions.MenuStates.Shown);

            // Hides the freemium bar, menu and background layers while the full-screen details
            // view is open; CloseDetails turns them back on.
            Root.LayerFreemiumBar.Visible = false;
            Root.LayerMenus.Visible = false;
            Root.LayerBackground.Visible = false;
        }

        private void OnCloseButton(object sender, TouchEventArgs touchEvent)
        {
            // Pops this menu, and OnPop then closes the details popup if it is still open.
            MenuStack.Pop();
        }
    }

    /// <summary>
    /// Carries the car list and the make Id for OnPush. ClassID is compared against car make Ids
    /// and defaults to an empty string.
    /// </summary>
    public class MakeMenuArg
    {
        public List<PlayerProgressionComponent.ICarInfo> projectList;
        public string ClassID = string.Empty;
    }
}
