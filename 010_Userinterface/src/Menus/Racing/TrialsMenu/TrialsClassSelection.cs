/*
 * Shows a window listing the car classes that have trials content, with a header that shows the
 * player's trophy count. Init builds the controls: a near-transparent blocker, a window placed
 * below the HUD top bar, the header with its trophy box, and a horizontally scrolling list. OnPush
 * then filters the class table into _classList and sets the list's item count. OnItemData indexes
 * into _classList, so the list can only fill its items after a push. Tapping a class pushes
 * TrialsCarCampaignSelection with that class, the close button pops the stack, and focus changes
 * hide or show the menu.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Data.Cars;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Bridges;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Menus.Racing.TrialsMenu.Component;
using UserInterface.Utilities;
using CarData = Game.Data.Cars;
using UserInterface.Assets;
using System.Linq;
using Game.Data;
using Game.Tutorial;

namespace UserInterface.Menus.Racing.TrialsMenu
{
    public class TrialsClassSelection : MenuBase
    {
        private RectangleSprite _blocker;
        private Widgets.FlatGrey.TopBarWindow _window;

        private ContainerControl _header;
        private TextBase _headerLabel;

        private ContainerControl _trophyBox;
        private TextBase _trophyQuantity;

        private ScrollingList _carClassListView;

        private const float _headerHeight = 90f;

        private const float _itemsSpacing = 10f;

        // List of available CarClasses
        private List<CarClass> _classList;

        public TrialsClassSelection()
        {
            IsKeepingBelowVisible = true;
        }

        protected override void Init()
        {
            base.Init();

            Rectangle viewport = LocalViewport;
            _blocker = new RectangleSprite(viewport, Color32.Black, Color32.Black, 1f, -1f, -1f);
            // A near-zero alpha lets the blocker cover the whole viewport without visibly
            // darkening it.
            _blocker.Alpha = 1e-06f;
            AddChild(_blocker);

            ContainerControl container = new ContainerControl();
            // The container is shortened by the top bar height and moved down by the same amount,
            // so the window is centred in the area below the HUD top bar.
            container.AnchorBounds = new Rectangle(0f, 0f, viewport.Width, viewport.Height - Menus.HUD.HUD.topBarHeight);
            container.X = viewport.X;
            container.Y = viewport.Y + Menus.HUD.HUD.topBarHeight;
            container.MouseEnabled = false;
            AddChild(container);

            Vector2 menuSize = MenuUtils.GetMenuSize(viewport, 0f, 0f);
            _window = new Widgets.FlatGrey.TopBarWindow(menuSize.X, menuSize.Y, LocStringExtensions.LocString("menu.CLASS_SELECTION_MENU_TITLE", false), Widgets.FlatGrey.TopBarWindow.Style.LargeMenu, 0f, false, true, "");
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.Center;
            _window.VAnchor = VerticalAnchor.Middle;
            container.AddChild(_window);

            CreateHeader();
            CreateList();
        }

        private void CreateHeader()
        {
            _header = new ContainerControl();
            // The header spans the full content width at a fixed 90 height, and the list is later
            // placed at Y = _headerHeight, directly beneath it.
            _header.AnchorBounds = new Rectangle(0f, 0f, _window.content.AnchorBounds.Width, _headerHeight);
            _window.content.AddChild(_header);

            _headerLabel = new TextBase();
            _headerLabel.Name = "_headerLabel";
            _headerLabel.FontSize = 30;
            _headerLabel.Width = _header.AnchorBounds.Width;
            _headerLabel.Height = _header.AnchorBounds.Height;
            _headerLabel.FontName = "rajdhani_semibold";
            _headerLabel.TextColor = 0xFFFFFFu;
            _headerLabel.Align = TextFormatAlign.Left;
            _headerLabel.VAlign = TextFormatVAlign.Middle;
            _headerLabel.MouseEnabled = false;
            _headerLabel.Text = LocStringExtensions.LocString("menu.CLASS_SELECTION_MENU_HEADER", false);
            _headerLabel.X = 20f;
            _header.AddChild(_headerLabel);

            CreateTrophyBox();
        }

        private void CreateTrophyBox()
        {
            _trophyBox = new ContainerControl();
            // A fixed 245 by 60 box, anchored to the right edge of the header and centred
            // vertically.
            _trophyBox.AnchorBounds = new Rectangle(0f, 0f, 245f, 60f);
            _trophyBox.AnchorReference = AnchorReference.Parent;
            _trophyBox.HAnchor = HorizontalAnchor.Right;
            _trophyBox.VAnchor = VerticalAnchor.Middle;
            _header.AddChild(_trophyBox);

            SkewedMask background = new SkewedMask(_trophyBox.AnchorBounds.Width, _trophyBox.AnchorBounds.Height, 13f, false, 0xFFFFFFu, false, 1, 0u);
            background.Alpha = 0.5f;
            _trophyBox.AddChild(background);

            RectangleSprite backgroundMask = new RectangleSprite(_trophyBox.AnchorBounds, Color32.Black, Color32.Black, 1f, -1f, -1f);
            _trophyBox.AddChild(backgroundMask);
            // The rectangle masks the skewed background, clipping it to the box bounds.
            background.Mask = backgroundMask;

            BitmapBase trophyIcon = new BitmapBase();
            trophyIcon.Img = "Menus/assets/png/" + tle.img_trophy_gold;
            // With the 60 box height and 10 spacing, the icon is 50 tall; copying ScaleY into
            // ScaleX keeps its proportions after the height change.
            trophyIcon.Height = _trophyBox.AnchorBounds.Height - _itemsSpacing;
            trophyIcon.ScaleX = trophyIcon.ScaleY;
            trophyIcon.X = 30f;
            // Centres the icon vertically: 60 * 0.5 - 50 * 0.5 = 5.
            trophyIcon.Y = _trophyBox.AnchorBounds.Height * 0.5f - trophyIcon.Height * 0.5f;
            _trophyBox.AddChild(trophyIcon);

            _trophyQuantity = new TextBase();
            _trophyQuantity.Name = "_trophyQuantity";
            _trophyQuantity.FontSize = 45;
            _trophyQuantity.Height = _trophyBox.AnchorBounds.Height;
            _trophyQuantity.FontName = "rajdhani_semibold";
            _trophyQuantity.TextColor = 0xFFFFFFu;
            _trophyQuantity.Align = TextFormatAlign.Right;
            _trophyQuantity.VAlign = TextFormatVAlign.Middle;
            _trophyQuantity.Filters = TextColors.BlueShadow;
            _trophyQuantity.MouseEnabled = false;
            // The count is read once, when the box is built; nothing shown here refreshes it on a
            // later push.
            _trophyQuantity.Text = GameExt.GetRacingProgression(GameDll.World).GetNbTrophies().ToString();
            _trophyBox.AddChild(_trophyQuantity);

            // The label fills the space to the right of the icon plus spacing, and its right
            // alignment puts the number against the box's right edge.
            _trophyQuantity.Width = _trophyBox.AnchorBounds.Width - (trophyIcon.X + trophyIcon.Width + _itemsSpacing);
            _trophyQuantity.X = trophyIcon.X + trophyIcon.Width + _itemsSpacing;
        }

        private void CreateList()
        {
            HorizontalLayout layout = new HorizontalLayout();
            layout.HSpacing = _itemsSpacing;
            layout.HAnchor = HorizontalAnchor.Left;
            layout.VAnchor = VerticalAnchor.Top;

            // The list height leaves room for the header and a 20 margin; for example, a 600 tall
            // content area gives 600 - 90 - 20 = 490.
            float listHeight = _window.content.AnchorBounds.Height - _headerHeight - 20f;
            Rectangle innerBounds = new Rectangle(0f, 0f, _window.content.AnchorBounds.Width, listHeight);
            Rectangle outerBounds = new Rectangle(0f, 0f, _window.content.AnchorBounds.Width, listHeight);

            RectangleSprite listMask = new RectangleSprite(new Rectangle(0f, 0f, _window.content.AnchorBounds.Width, listHeight), Color32.Black, Color32.Black, 1f, -1f, -1f);
            listMask.MouseEnabled = listMask.MouseChildren = false;

            // A static value shared by every CarClassView, set before the list is built. Item
            // views are 20 shorter than the list: 600 - 90 - 40 = 470 in the same example.
            CarClassView.Heigth = _window.content.AnchorBounds.Height - _headerHeight - 40f;

            // The list instantiates CarClassView for its items, and its inner and outer bounds are
            // identical.
            _carClassListView = new ScrollingList(typeof(CarClassView))
            {
                Layout = layout,
                InnerBounds = innerBounds,
                OuterBounds = outerBounds,
                Mask = listMask
            };
            // ItemData fills a view when the list needs one, and ItemTap reacts to taps on it.
            _carClassListView.ItemData += OnItemData;
            _carClassListView.ItemTap += OnItemTap;
            _carClassListView.X = 20f;
            _carClassListView.Y = _headerHeight;
            _carClassListView.AddChild(listMask);
            // The mask is a child of the list, which already sits at Y = header height, so the
            // mask itself stays at Y = 0 within it.
            listMask.Y = 0f;
            _window.content.AddChild(_carClassListView);

            _window.closeButton.TouchTap += OnClose;
        }

        private void OnItemTap(object sender, ListViewItemEventArgs e)
        {
            // The cast assumes every display item is a CarClassView, as set up in CreateList.
            CarClassView view = e.DisplayItem as CarClassView;
            TrialsCarSelectionsMenuArg arg = new TrialsCarSelectionsMenuArg();
            arg.CarClass = view.CarClass;
            // Only the class is set here, so ClaimableChapterId keeps its empty default.
            MenuStack.Push(typeof(TrialsCarCampaignSelection), arg);
        }

        private void OnItemData(object sender, ListViewItemEventArgs e)
        {
            CarClassView view = e.DisplayItem as CarClassView;
            view.Index = e.ItemIndex;
            view.SetContent(_classList[e.ItemIndex]);
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);

            // The list is rebuilt on every push, so it reflects the tables as they are at that
            // moment.
            _classList = new List<CarClass>();
            List<CarClass> carClassList = CarClasses.Table.ToList();
            for (int i = 0; i < carClassList.Count; i++)
            {
                // Keeps campaigns that have a class reference and a non-empty player car id; this
                // query gives the same result on every pass of the loop.
                List<RaceCampaign> campaigns = RaceCampaigns.Table.Where(rc => rc.CarClassRef != null && rc.PlayerCarID != "").ToList();
                // Takes the first such campaign for this class, or null if there is none.
                RaceCampaign campaign = campaigns.Where(rc => rc.CarClassRef.Id == carClassList[i].Id).FirstOrDefault();
                // A class is kept only if at least one of its cars has a non-null Token and it has
                // a matching campaign with at least one chapter.
                if (CarData.Cars.Table.Where(c => c.CarClass.Id == carClassList[i].Id && c.Token != null).Count() != 0
                    && campaign != null && campaign.ChaptersList.Count != 0)
                {
                    _classList.Add(carClassList[i]);
                }
            }

            // Setting the count after _classList is complete matters, because OnItemData indexes
            // into it.
            _carClassListView.ItemCount = _classList.Count;
            // Registers the list with _tutoListHelper under MenusTypes.TrialsClassEntry, then
            // reports the menu as Shown.
            _tutoListHelper.Init(Interactions, _carClassListView, MenusTypes.TrialsClassEntry);
            Interactions.StateChanged(MenusTypes.TrialsClassSelection, MenuInteractions.MenuStates.Shown);
        }

        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
            // Mirrors OnPush: it reports Hidden and clears the helper set up there.
            Interactions.StateChanged(MenusTypes.TrialsClassSelection, MenuInteractions.MenuStates.Hidden);
            _tutoListHelper.Clear();
        }

        private void OnClose(object sender, TouchEventArgs touchEvent)
        {
            // The close button only pops the stack; the Hidden report happens in OnPop.
            MenuStack.Pop();
        }

        protected override void OnFocusIn(object sender, EventArgs e)
        {
            base.OnFocusIn(sender, e);
            // Focus in restores both the menu and the list that focus out hid.
            Visible = true;
            _carClassListView.Visible = true;
        }

        protected override void OnFocusOut(object sender, EventArgs e)
        {
            base.OnFocusOut(sender, e);
            // On focus loss, both the menu and the list are hidden, so the menu stays out of sight
            // while it is unfocused.
            Visible = false;
            _carClassListView.Visible = false;
        }
    }
}
