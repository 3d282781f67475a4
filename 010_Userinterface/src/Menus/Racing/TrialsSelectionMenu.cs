/*
 * Builds and runs a full-screen menu that lists racing campaign chapters for one campaign type and
 * one car class, with class tabs in a footer and a car details popup. Init lays out the window,
 * the scrolling list, the footer and the popup. OnPush applies the push argument, filters the
 * chapters, and may scroll to one chapter and open it. The list pulls each chapter through
 * OnItemData, which binds tap, upgrade, find, pay and start callbacks on the chapter view. Showing
 * details hides the freemium bar, menu and background layers, and CloseDetails restores them, so
 * each close path here closes details first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Aspects;
using static UserInterface.Bridges.MenuInteractions;
using UserInterface.Controls;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.HUD;
using UserInterface.Menus.Racing;
using UserInterface.Menus.Shop;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Game;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Generic;
using Game.Progression;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Menus.CarCenter;
using UserInterface.Utilities;
using UserInterface.Bridges;

namespace UserInterface.Menus.Racing
{
	public class TrialsSelectionMenu : MenuBase
	{
		private TopBarWindow _window;
		private RectangleSprite _blocker;

		private ScrollingList _chapterList;
		private CarProjectDetailsView _carDetails;

		private PlayerProgressionComponent _progressionComponent { get { return PlayerProgressionComponent.SafeLoader.Client; } }

		private List<RaceChapter> _raceChapters = new List<RaceChapter>();

		/// <summary>
		/// Negative horizontal spacing makes neighbouring chapter views overlap by 110 units in the
		/// list layout.
		/// </summary>
		private const float _itemsSpacing = -110f;
		private ContainerControl _footer;
		private CarClassTabsContainer _tabsContainer;
		private const float _footerHeight = 80f;
		/// <summary>
		/// Data index of a chapter waiting to be opened once the list stops scrolling; -1 means
		/// none is pending.
		/// </summary>
		private int _itemToOpen = -1;
		/// <summary>
		/// Position in _projectReports used by SelectNext and SelectPrevious; CloseDetails sets it
		/// to -1, so the next SelectNext lands on index 0.
		/// </summary>
		private int _currentCarIndex;
		private string _currentClass;

		private ChapterType _campaignType;

		/// <summary>
		/// Car infos are copied once in Init with ToList, so later changes to the component's
		/// collection are not seen here.
		/// </summary>
		private List<PlayerProgressionComponent.ICarInfo> _projectReports;

		protected override void Init()
		{
			base.Init();

			_projectReports = PlayerProgressionComponent.SafeLoader.GetInst(Stage.World).CarInfos.ToList();

			var local = LocalViewport;

			// Covers the whole viewport and is made almost fully transparent rather than hidden.
			_blocker = new RectangleSprite(local, Color32.Black, Color32.Black, 1f, -1f, -1f);
			_blocker.Alpha = 1e-06f;
			_blocker.Name = "blocker";
			AddChild(_blocker);

			var container = new ContainerControl();
			// The center container starts below the HUD top bar and takes the remaining height, so
			// the window is centered in the space under the bar.
			container.AnchorBounds = new Rectangle(0, 0, local.Width, local.Height - HUD.HUD.topBarHeight);
			container.X = local.X;
			container.Y = local.Y + HUD.HUD.topBarHeight;
			container.MouseEnabled = false;
			container.Name = "CenterContainer";
			AddChild(container);

			var size = MenuUtils.GetMenuSize(local, 0, 0);
			_window = new TopBarWindow(size.X, size.Y, "menu.RACING_CAMPAIGN".LocString(), TopBarWindow.Style.LargeMenu, 0f, false, false, "");
			_window.AnchorReference = AnchorReference.Parent;
			_window.HAnchor = HorizontalAnchor.Center;
			_window.VAnchor = VerticalAnchor.Center;
			_window.Name = "window";
			container.AddChild(_window);

			_window.content.Name = "WindowContent";

			//create grid
			var chapterHlayout = new HorizontalLayout();
			chapterHlayout.HSpacing = _itemsSpacing;
			chapterHlayout.HAnchor = HorizontalAnchor.Left;
			chapterHlayout.VAnchor = VerticalAnchor.Top;
			// Inner bounds are 45 units narrower than the outer bounds and the mask, which all
			// share the window's height.
			var bounds = new Rectangle(0.0f, 0.0f, _window.AnchorBounds.Width - 45f, _window.AnchorBounds.Height);
			var outerBounds = new Rectangle(0.0f, 0.0f, _window.AnchorBounds.Width, _window.AnchorBounds.Height);
			var mask = new RectangleSprite(new Rectangle(0.0f, 0.0f, _window.AnchorBounds.Width, _window.AnchorBounds.Height), Color32.Black, Color32.Black, 1f, -1f, -1f);
			mask.MouseEnabled = mask.MouseChildren = false;
			// The list creates TrialChapterView items itself and asks for their data through the
			// ItemData event registered in RegisterBaseListeners.
			_chapterList = new ScrollingList(typeof(TrialChapterView))
			{
				Layout = chapterHlayout,
				InnerBounds = bounds,
				OuterBounds = outerBounds,
				Mask = mask
			};
			_chapterList.X = 20f;
			_chapterList.Y = 20f;
			(_chapterList as DisplayObjectContainer).AddChild(mask);
			(_window.content as DisplayObjectContainer).AddChild(_chapterList);
			CreateFooter();

			// The details view spans the whole viewport and is placed on the root pop-up layer
			// rather than inside this menu, so OnPop has to remove it explicitly.
			_carDetails = new CarProjectDetailsView(local.Width, local.Height, Root.GetBridge<PlayerProfileBridge>(), Interactions);
			_carDetails.X = local.X;
			_carDetails.Y = local.Y;
			_carDetails.Visible = false;
			(Root.LayerPopUps as DisplayObjectContainer).AddChild(_carDetails);
		}

		protected override void OnResize(object sender, EventArgs e)
		{
			base.OnResize(sender, e);
			_carDetails.X = LocalViewport.X;
			_carDetails.Y = LocalViewport.Y;
			_carDetails?.Resize(LocalViewport.Width, LocalViewport.Height);
		}

		private void CreateFooter()
		{
			_footer = new ContainerControl();
			// The footer spans the content width, is 80 units tall and is anchored to the bottom
			// center of the window content.
			_footer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _footerHeight);
			_footer.AnchorReference = AnchorReference.Parent;
			_footer.HAnchor = HorizontalAnchor.Center;
			_footer.VAnchor = VerticalAnchor.Bottom;
			_footer.Padding = new Ixtarex.Engine.UI.Flash.Geom.Borders(0, 0, 20, 0);
			(_window.content as DisplayObjectContainer).AddChild(_footer);

			var darkFooterBg = new RectangleSprite(_footer.AnchorBounds, Color32.Black, Color32.Black, 1f, -1f, -1f);
			darkFooterBg.Alpha = 0.75f;
			darkFooterBg.Name = "darkFooterBg";
			(_footer as DisplayObjectContainer).AddChild(darkFooterBg);

			// Tabs are 40 units narrower than the footer and offset by 20, leaving a 20 unit
			// margin on each side.
			_tabsContainer = new CarClassTabsContainer(_window.content.AnchorBounds.Width - 40, _footerHeight, 20, false);
			_tabsContainer.TabSelected += OnTabSelected;
			_tabsContainer.X = 20;
			(_footer as DisplayObjectContainer).AddChild(_tabsContainer);
		}

		private void OnTabSelected(int index, CarClass carClass)
		{
			// Every displayed chapter is collapsed and its list slot resized before filtering, so
			// views that were expanded under the previous class do not keep their open size.
			_currentClass = carClass.CarClassID;
			var displayedItems = _chapterList.GetDisplayedItems();
			for (int i = 0, n = displayedItems.Count(); i < n; i++)
			{
				var item = displayedItems.ElementAt(i);
				(item as TrialChapterView).Close();
				_chapterList.UpdateItemSize(item);
			}

			FilterItems();
		}

		protected override void OnPush(object sender, MenuEventArgs e)
		{
			base.OnPush(sender, e);

			// Without a TrialsMenuArg nothing is selected or filtered, and the list keeps whatever
			// class and chapters it already had.
			if (e.Param is TrialsMenuArg arg)
			{
				_currentClass = arg.CarClassID;
				_campaignType = arg.CampaignType;
				_tabsContainer.SelectTab(arg.CarClassID);
				FilterItems();

				if (arg.ChapterID != string.Empty)
				{
					// An unknown chapter id makes FirstOrDefault return null and IndexOf return
					// -1, and then no chapter is opened.
					var itemIndex = _raceChapters.IndexOf(_raceChapters.Where(rc => rc.Id == arg.ChapterID).FirstOrDefault());
					if (itemIndex < 0) return;
					_itemToOpen = itemIndex;
					// Opening waits until the scroll has finished, because OnListMoveEnd looks up
					// the chapter's view by data index; the handler removes itself, so it runs
					// once per push.
					_chapterList.MoveEnd += OnListMoveEnd;
					_chapterList.Value = itemIndex;
				}
			}
		}

		private void OnListMoveEnd(object sender, MoveEventArgs e)
		{
			_chapterList.MoveEnd -= OnListMoveEnd;

			// A locked chapter is scrolled to but not expanded.
			if (!(_chapterList.GetItemByDataIndex(_itemToOpen) as TrialChapterView).IsLocked)
			{
				(_chapterList.GetItemByDataIndex(_itemToOpen) as TrialChapterView).Open();
				_chapterList.UpdateItemSize((_chapterList.GetItemByDataIndex(_itemToOpen) as TrialChapterView) as DisplayObject);
			}

			// Example: with 5 chapters and _itemToOpen 4, the list jumps to its end through
			// PositionRatio 1; any other index is scrolled to again, since opening changed the
			// item's size.
			if (_chapterList.ItemCount - 1 == _itemToOpen)
			{
				_chapterList.PositionRatio = 1;
			}
			else
			{
				_chapterList.Value = _itemToOpen;
			}

			_itemToOpen = -1;
		}

		protected override void OnPop(object sender, EventArgs e)
		{
			// Closing details here restores the root layers that ShowCarDetails hid, before the
			// popup is detached.
			if (_carDetails.Visible)
			{
				CloseDetails();
			}

			(Root.LayerPopUps as DisplayObjectContainer).RemoveChild(_carDetails);
			base.OnPop(sender, e);
		}

		private void FilterItems()
		{
			// Keeps chapters of the current campaign type that are valid for the current class;
			// setting ItemCount makes the list request data for indices 0 to Count - 1, which
			// OnItemData reads from this list.
			_raceChapters = Game.Data.RaceChapters.Table.Where(rc => rc.Type == _campaignType && rc.IsValidForClass(_currentClass)).ToList();
			_chapterList.ItemCount = _raceChapters.Count;
		}

		protected override void RegisterBaseListeners()
		{
			base.RegisterBaseListeners();

			// Each handler added here is removed in UnregisterBaseListeners, so the two methods
			// must stay in step.
			_window.closeButton.TouchTap += OnClose;
			_chapterList.ItemData += OnItemData;
			_carDetails.closeButton.onClick += CloseDetails;
		}

		protected override void UnregisterBaseListeners()
		{
			base.UnregisterBaseListeners();

			_window.closeButton.TouchTap -= OnClose;
			_chapterList.ItemData -= OnItemData;
			_carDetails.closeButton.onClick -= CloseDetails;
		}

		private void StartResearch(string carProjectId)
		{

		}

		private void SpeedUpResearch(string carProjectId)
		{

		}

		private void ClaimCar(string carProjectId)
		{
			// Only reports a button press for the claim-car menu; the project id is not used.
			Interactions.StateChanged(MenusTypes.CLAIM_CAR, MenuInteractions.MenuStates.ButtonPressed);
		}

		private void Find(ITask task)
		{
			// A Hint redirects to its menu id; otherwise an AltHint opens the shop on its tab and
			// building; with neither, nothing happens and the menu stays open.
			if (task.Hint != null)
			{
				// The stage and, below, the menu stack are read before CloseWindow pops this menu,
				// and the saved values are used after it.
				var stage = Stage;
				CloseWindow(true);
				Redirector.Redirect(task.Hint.Data.MenuID, task.Hint, stage);
			}
			else if (task.AltHint != null)
			{
				var stack = Root.MenuStack;
				CloseWindow(true);
				var arg = new ShopMenuArg();
				arg.tabID = task.AltHint.MenuTypeID;
				arg.buildingID = task.AltHint.Id;
				stack.Push(typeof(ShopMenu), arg);
			}
		}

		public override void OnBackKeyPress()
		{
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

			// A redirect pops every menu above the HUD so the target opens directly over it; a
			// normal close pops only the top menu.
			if (fromRedirect)
			{
				MenuStack.PopAllAbove(typeof(HUD.HUD));
			}
			else
			{
				MenuStack.Pop();
			}
		}

		private void SelectNext()
		{
			// Wraps forward: with three reports, index 2 becomes 3 % 3 = 0.
			_currentCarIndex = ++_currentCarIndex % _projectReports.Count;
			_carDetails.SetContent(_projectReports[_currentCarIndex], false, GameDll.World.GetPlayerProfile().Level);
		}

		private void SelectPrevious()
		{
			--_currentCarIndex;
			// Wraps backward: index 0 becomes -1 and is then set to the last report.
			if (_currentCarIndex < 0) _currentCarIndex = _projectReports.Count - 1;
			_carDetails.SetContent(_projectReports[_currentCarIndex], false, GameDll.World.GetPlayerProfile().Level);
		}

		private void CloseDetails()
		{
			_currentCarIndex = -1;
			Interactions?.StateChanged(MenusTypes.TRIAL_CAR_DETAILS_MENU, MenuInteractions.MenuStates.Hidden);
			_carDetails.Hide();
			Root.LayerFreemiumBar.Visible = true;
			Root.LayerMenus.Visible = true;
			Root.LayerBackground.Visible = true;
		}

		private void ShowCarDetails(TrialChapterView item)
		{
			var itemIndex = _chapterList.GetItemIndex(item);
			_currentCarIndex = itemIndex;

			// The car info is matched by the chapter view's car data id; FirstOrDefault gives null
			// when no info has that id.
			var projectReport = _projectReports.FirstOrDefault(rp => rp.Data.Id == item.CarData.Id);
			_carDetails.SetContent(projectReport, false, GameDll.World.GetPlayerProfile().Level);
			_carDetails.Show();

			// The upgrade section is offered only for chapters that are not locked.
			if (!item.IsLocked)
			{
				_carDetails.ShowUpgrade();
			}
			Interactions?.StateChanged(MenusTypes.TRIAL_CAR_DETAILS_MENU, MenuInteractions.MenuStates.Shown);
			// These three layers stay hidden while the details view is shown and are turned back
			// on only in CloseDetails.
			Root.LayerFreemiumBar.Visible = false;
			Root.LayerMenus.Visible = false;
			Root.LayerBackground.Visible = false;
		}

		private void OnItemData(object sender, ListViewItemEventArgs e)
		{
			var tcv = e.DisplayItem as TrialChapterView;
			// Removing before adding keeps a single subscription per view, even when the list
			// binds the same view again for another index.
			tcv.Freeze -= OnFreeze;
			tcv.UnFreeze -= OnUnFreeze;
			tcv.Freeze += OnFreeze;
			tcv.UnFreeze += OnUnFreeze;

			// The chapter is taken from _raceChapters by list index, so that list must match the
			// ItemCount set in FilterItems.
			tcv.SetContent(_raceChapters.ElementAt(e.ItemIndex), OnItemTap, OnUpgradeButton, OnStartRace, OnFindButton, OnPayButton);
		}

		private void OnPayButton(TrialChapterView item)
		{
			RacingProgression racingProgression = GameApplication.Instance.World.GetRacingProgression();
			// The handler is added for each payment and removes itself in OnRacePaid, so each
			// payment refreshes one view.
			racingProgression.OnRacePaid += OnRacePaid;

			racingProgression.PayForRace(item.RaceChapter.Id, item.LastRaceCompleted);
		}

		private void OnRacePaid(RacingProgression.RaceChapterProg raceChapterProg, RaceChapter raceChapter)
		{
			RacingProgression racingProgression = GameApplication.Instance.World.GetRacingProgression();
			racingProgression.OnRacePaid -= OnRacePaid;

			var displayedItems = _chapterList.GetDisplayedItems();
			// The paid chapter is found among the views currently on screen by chapter id and
			// rebound to show its new state.
			var displayItem = displayedItems.Where((item) => (item as TrialChapterView).RaceChapter.Id == raceChapter.Id).FirstOrDefault();
			(displayItem as TrialChapterView).SetContent(raceChapter, OnItemTap, OnUpgradeButton, OnStartRace, OnFindButton, OnPayButton);

			// This rebuilds the list with the same filter as FilterItems, so it still matches
			// the ItemCount set there.
			_raceChapters = RaceChapters.Table.Where(rc => rc.Type == _campaignType && rc.IsValidForClass(_currentClass)).ToList();
		}


		private void OnFindButton(TrialChapterView item)
		{
			ShowCarDetails(item);
		}

		private void OnStartRace(TrialChapterView item)
		{
			LaunchRacing(item.CarData, item.RaceChapter, item.CurrentRace);
		}

		private void OnUnFreeze()
		{
			// A chapter view raises UnFreeze to give dragging back to the whole list after Freeze
			// turned it off.
			_chapterList.AllowDrag = true;
		}

		private void OnFreeze()
		{
			_chapterList.AllowDrag = false;
		}

		private void OnUpgradeButton(TrialChapterView item)
		{
			ShowCarDetails(item);
		}

		private void OnItemTap(TrialChapterView item)
		{
			// Locked chapters are not opened; the message tells whether the car needs an upgrade
			// (level lock) or must be unlocked first.
			if (item.IsLocked)
			{
				if(item.IsLevelLocked)
				{
					Root.FloatingText.SendFloatingText("menu.UPGRADE_CAR_FIRST".LocString());
				}
				else
				{
					Root.FloatingText.SendFloatingText("menu.UNLOCK_CAR_FIRST".LocString());
				}
			}
			else
			{
				// Scrolls to the tapped chapter, flips it between open and closed, then resizes
				// its slot so the layout follows the new size.
				_chapterList.Value = _chapterList.GetItemIndex(item);
				item.Toggle();
				_chapterList.UpdateItemSize(item);
			}
		}

		private void OnClose(object sender, TouchEventArgs touchEvent)
		{
			CloseWindow();
		}

		private void LaunchRacing(Car carSelected, RaceChapter raceChapter, Race race)
		{
			// The stage is saved before CloseWindow pops this menu, and its world provides the
			// racing progression used to launch.
			var stage = Stage;
			CloseWindow();

			RacingProgression racingProgression = stage.World.GetRacingProgression();
			if (racingProgression != null)
			{
				// The config carries the car id, chapter id, race index and racing mode of the
				// chosen race; with no racing progression the menu still closes but no race
				// starts.
				RacingProgression.RacingConfig config = new RacingProgression.RacingConfig
				{
					carId = carSelected.CarID,
					chapterId = raceChapter.RaceChapterID,
					raceIndex = race.Index,
					racingMode = race.RacingMode
				};
				racingProgression.LaunchRace(config);
			}
		}
	}
}
