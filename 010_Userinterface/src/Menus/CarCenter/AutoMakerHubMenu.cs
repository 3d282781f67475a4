/*
 * Shows a menu of the player's cars grouped by make, one scrolling grid item per make. Init builds
 * the scene: a nearly invisible full-viewport blocker, a container under the HUD top bar, a titled
 * window, and a masked ScrollingList of AutoMakerEntryView items inside it. Each push calls
 * RefreshInfo, which regroups the progression's car infos into _carMakeList and sets the item
 * count. The list then raises ItemData per item, which binds a view to the entry at that index.
 * Listeners are attached in RegisterBaseListeners and detached in UnregisterBaseListeners, and the
 * close button pops the menu stack.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Motion;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Menus.CarCenter.AutoMakerHub;
using UserInterface.Utilities;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Menus.CarCenter
{
    public class AutoMakerHubMenu : MenuBase
    {
        private RectangleSprite _blocker;
        private TopBarWindow _window;
        private ScrollingList _makesList;
        private const float _itemsSpacing = -50f;
        private const float _itemsVSpacing = 10f;

        /// <summary>
        /// One tuple per make, in the order makes first appear in CarInfos, holding every car info
        /// of that make; ItemData reads it by list item index, so it must match ItemCount.
        /// </summary>
        private List<(CarMake, List<PlayerProgressionComponent.ICarInfo>)> _carMakeList = new List<(CarMake, List<PlayerProgressionComponent.ICarInfo>)>();

        protected override void Init()
        {
            base.Init();
            Rectangle localViewport = LocalViewport;
            // Black rectangle over the whole local viewport at alpha 1E-06, so it is present as a
            // child but practically invisible.
            _blocker = new RectangleSprite(localViewport, Color32.Black, Color32.Black, 1f, -1f, -1f)
            {
                Alpha = 1E-06f,
                Name = "blocker"
            };
            AddChild(_blocker);
            
            ContainerControl centerContainer = new ContainerControl();
            // Height is the viewport minus the top bar, and Y is offset by the bar's height, so
            // the window centers in the area below the bar.
            centerContainer.AnchorBounds = new Rectangle(0, 0, localViewport.Width, localViewport.Height - HUD.HUD.topBarHeight);
            centerContainer.X = localViewport.X;
            centerContainer.Y = localViewport.Y + HUD.HUD.topBarHeight;
            centerContainer.MouseEnabled = false;
            centerContainer.Name = "CenterContainer";
            AddChild(centerContainer);
            
            Vector2 menuSize = MenuUtils.GetMenuSize(localViewport, 0f, 0f);
            string title = "menu.AUTOMAKER_HUB".LocString();

            _window = new TopBarWindow(menuSize.X, menuSize.Y, title, TopBarWindow.Style.LargeMenu, 0f, false, false)
            {
                AnchorReference = AnchorReference.Parent,
                HAnchor = HorizontalAnchor.Center,
                VAnchor = VerticalAnchor.Middle,
                Name = "window"
            };
            centerContainer.AddChild(_window);
            _window.content.Name = "WindowContent";
            
            GridLayout layout = new GridLayout
            {
                CellWidth = 0.21f,
                CellHeight = 0.5f,
                HSpacing = _itemsSpacing,
                VSpacing = _itemsVSpacing,
                HAnchor = HorizontalAnchor.Left,
                VAnchor = VerticalAnchor.Top
            };

            // Inner bounds are 45 narrower than the window while outer bounds match it.
            Rectangle innerBounds = new Rectangle(0f, 0f, _window.AnchorBounds.Width - 45, _window.AnchorBounds.Height);
            Rectangle outerBounds = new Rectangle(0, 0, _window.AnchorBounds.Width, _window.AnchorBounds.Height);
            
            // Sized to the window, assigned as the list's Mask and added as a child; mouse input
            // is off on it.
            var mask = new RectangleSprite(new Rectangle(0f, 0f, _window.AnchorBounds.Width, _window.AnchorBounds.Height),
                Color32.Black, Color32.Black, 1f, -1f, -1f)
            {
                MouseEnabled = false,
                MouseChildren = false
            };
            
            _makesList = new ScrollingList(typeof(AutoMakerEntryView))
            {
                Layout = layout,
                InnerBounds = innerBounds,
                OuterBounds = outerBounds,
                Mask = mask
            };
            _makesList.X = 60;
            _makesList.Y = 20;
            
            _makesList.AddChild(mask);
            _window.content.AddChild(_makesList);
        }

        void OnMakeTap(object sender, ListViewItemEventArgs e)
        {
            var entryView = e.DisplayItem as AutoMakerEntryView;
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            RefreshInfo();
        }
        
        private void RefreshInfo()
        {
            _carMakeList.Clear();
            foreach (var carInfo in GameExt.GetPlayerProgression(Stage.World).CarInfos)
            {
                // FirstOrDefault on a tuple list returns a default tuple whose Item2 is null when
                // the make is not listed yet, which is what the null check below detects.
                var makeList = _carMakeList.Where(cm => cm.Item1 == carInfo.Data.CarMake).FirstOrDefault().Item2;
                if (makeList == null)
                {
                    // Example: cars A (make X), B (make Y), C (make X) give [(X,[A,C]), (Y,[B])]
                    // and ItemCount 2.
                    _carMakeList.Add((carInfo.Data.CarMake, new List<PlayerProgressionComponent.ICarInfo> { carInfo }));
                }
                else
                {
                    makeList.Add((PlayerProgressionComponent.CarInfo)carInfo);
                }
            }
            // Set after the regrouping so ItemData only asks for indices that exist in
            // _carMakeList.
            _makesList.ItemCount = _carMakeList.Count;
        }

        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();
            _makesList.ItemData += ItemData;
            _makesList.ItemTap += OnMakeTap;
            _window.closeButton.TouchTap += OnTapClose;
        }
        
        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();
            _makesList.ItemData -= ItemData;
            _makesList.ItemTap -= OnMakeTap;
            _window.closeButton.TouchTap -= OnTapClose;
        }

        private void OnTapClose(object sender, TouchEventArgs touchEvent)
        {
            MenuStack.Pop();
        }

        private void ItemData(object sender, ListViewItemEventArgs e)
        {
            var make = e.DisplayItem as AutoMakerEntryView;

            // Even items sit at x 0 and odd ones at x 80, so alternate items are staggered; item
            // 3, for example, is odd and gets x 80.
            if (e.ItemIndex % 2 == 0)
            {
                make.AnchorBounds = new Rectangle(0.0f, 0.0f, make.AnchorBounds.Width, make.AnchorBounds.Height);
            }
            else
            {
                make.AnchorBounds = new Rectangle(80.0f, 0.0f, make.AnchorBounds.Width, make.AnchorBounds.Height);
            }
            make.SetContent(_carMakeList[e.ItemIndex].Item1, _carMakeList[e.ItemIndex].Item2);

            // Called after SetContent so the list lays out with the size of the filled view.
            _makesList.UpdateItemSize(make);
        }
    }
}
