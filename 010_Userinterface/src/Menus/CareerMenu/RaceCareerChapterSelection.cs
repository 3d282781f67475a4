/*
 * Builds and runs the career chapter-selection menu for the Series campaign: a horizontally
 * scrolling list of chapter cards, and a footer with a trophy button and a completion percentage.
 * Init picks the campaign and its chapter list from the campaign table, then builds the blocker,
 * the window, the list and the footer, in that order. The list fills each card lazily through
 * OnItemData and opens the chapter menu through OnItemTap. Trophy counts, the percentage and the
 * reward badge are refreshed on every focus-in and after the rewards popup closes. The FastAccess
 * members expose every field by integer id, passing unknown ids and deeper levels to MenuBase.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils.Extensions;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Menus.Racing.TrialsMenu.Component;
using UserInterface.Popups;
using UserInterface.Popups.Race;
using UserInterface.Utilities;
using UserInterface.Widgets.FlatGrey;
using Game.Data;
using UserInterface.Menus.Garage;
using Game.Components.Gameplay.MiniGames.racing;
using UserInterface.Managers;
using UserInterface.Bridges;
using Game.Tutorial;
using UserInterface.Tutorial;
using Game.Utils;

namespace UserInterface.Menus.CareerMenu
{

	public class RaceCareerChapterSelection : MenuBase, IFastAccess
	{
		private RectangleSprite _blocker ;
		private TopBarWindow _window ;
		private ContainerControl _footer ;
		private TextBase _pcentCompletionLabel ;

		private ContainerControl _trophyBox ;
		private TextBase _trophyQuantity ;

		ScrollingList _raceChaptersListView;
		/// <summary>
		/// Padding in pixels around the list, used for both its offset and its height reduction;
		/// _itemsSpacing derives from it as 20 / 2 = 10.
		/// </summary>
		const float _headerHeight = 20;
		const float _itemsSpacing = _headerHeight / 2;
		List<RaceChapter> _chaptersList;
		private RacingProgression _racingProgression;
		private List<RaceCampaign> _campaign;
		RaceCampaign _currentCampaign;
		private RaceCareerTrophiesButton _trophyBtn;
		private TextBase _pcentCompletionValue;

		/// <summary>
		/// Built lazily on the first token lookup and shared by all instances, because it is
		/// static.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		#region Fastaccess Members
		#region Field Ids

		/// <summary>
		/// The synchronized attribute locks the method for the whole type, so two threads cannot
		/// both see a null map and build it at once.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int GetRaceCareerChapterSelectionFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>
			{
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.RaceCareerChapterSelection", "_blocker")] = field__blocker,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.RaceCareerChapterSelection", "_window")] = field__window,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.RaceCareerChapterSelection", "_footer")] = field__footer,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.RaceCareerChapterSelection", "_pcentCompletionLabel")] = field__pcentCompletionLabel,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.RaceCareerChapterSelection", "_trophyBox")] = field__trophyBox,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.RaceCareerChapterSelection", "_trophyQuantity")] = field__trophyQuantity,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.RaceCareerChapterSelection", "_raceChaptersListView")] = field__raceChaptersListView,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.RaceCareerChapterSelection", "_chaptersList")] = field__chaptersList,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.RaceCareerChapterSelection", "_racingProgression")] = field__racingProgression,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.RaceCareerChapterSelection", "_campaign")] = field__campaign,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.RaceCareerChapterSelection", "_currentCampaign")] = field__currentCampaign,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.RaceCareerChapterSelection", "_trophyBtn")] = field__trophyBtn,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.RaceCareerChapterSelection", "_pcentCompletionValue")] = field__pcentCompletionValue,
			};
			// A known field returns its id with the level in the top byte: _footer at level 1
			// gives 3 | (1 << 24). An unknown key is looked up in MenuBase at level + 1, so the
			// level counts how many classes up the field lives.
			return __FastAccessMap.TryGetValue(fastTokenKey, out var num) ? num | (level << 24) : MenuBase.GetFastTokenAtLevel(fastTokenKey, level + 1);
		}
		// Field ids

		protected const int field__blocker = 1;
		/// <summary>
		/// Each id must be unique within this class and must match both the map in GetRaceCareerChapterSelectionFastToken and the
		/// switches in SetFastValue and GetFastValue.
		/// </summary>
		protected const int field__window = 2;
		protected const int field__footer = 3;
		protected const int field__pcentCompletionLabel = 4;
		protected const int field__trophyBox = 5;
		protected const int field__trophyQuantity = 6;
		protected const int field__raceChaptersListView = 7;
		protected const int field__chaptersList = 8;
		protected const int field__racingProgression = 9;
		protected const int field__campaign = 10;
		protected const int field__currentCampaign = 11;
		protected const int field__trophyBtn = 12;
		protected const int field__pcentCompletionValue = 13;
		#endregion

		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A non-zero level means the field belongs to a base class; the base setter is called
			// with the level one lower, which mirrors the level packed by the token lookup.
			if (level != 0) { SetFastValueAtLevel(token, level - 1, value); return; }

			switch (token)
			{
				case field__blocker:
					_blocker = (RectangleSprite)value;
					break;
				case field__window:
					_window = (TopBarWindow)value;
					break;
				case field__footer:
					_footer = (ContainerControl)value;
					break;
				case field__pcentCompletionLabel:
					_pcentCompletionLabel = (TextBase)value;
					break;
				case field__trophyBox:
					_trophyBox = (ContainerControl)value;
					break;
				case field__trophyQuantity:
					_trophyQuantity = (TextBase)value;
					break;
				case field__raceChaptersListView:
					_raceChaptersListView = (ScrollingList)value;
					break;
				case field__chaptersList:
					_chaptersList = (List<RaceChapter>)value;
					break;
				case field__racingProgression:
					_racingProgression = (RacingProgression)value;
					break;
				case field__campaign:
					_campaign = (List<RaceCampaign>)value;
					break;
				case field__currentCampaign:
					_currentCampaign = (RaceCampaign)value;
					break;
				case field__trophyBtn:
					_trophyBtn = (RaceCareerTrophiesButton)value;
					break;
				case field__pcentCompletionValue:
					_pcentCompletionValue = (TextBase)value;
					break;
				default:
					// An id with no matching field fails loudly instead of being ignored.
					throw new FastAccessException(token);
			}
		}

		object IFastAccess.GetFastValue(int token, int level)
		{
			// Same level handling as SetFastValue: only level 0 reads this class's own fields.
			if (level != 0) return GetFastValueAtLevel(token, level - 1);

			return token switch
			{
				field__blocker => _blocker,
				field__window => _window,
				field__footer => _footer,
				field__pcentCompletionLabel => _pcentCompletionLabel,
				field__trophyBox => _trophyBox,
				field__trophyQuantity => _trophyQuantity,
				field__raceChaptersListView => _raceChaptersListView,
				field__chaptersList => _chaptersList,
				field__racingProgression => _racingProgression,
				field__campaign => _campaign,
				field__currentCampaign => _currentCampaign,
				field__trophyBtn => _trophyBtn,
				field__pcentCompletionValue => _pcentCompletionValue,
				_ => throw new FastAccessException(token),
			};
		}
		#endregion

		public RaceCareerChapterSelection() : base()
		{
			// Set in the constructor so the flag is already in place before the menu is pushed.
			IsKeepingBelowVisible = true;  
		}

		protected override void Init()
		{
			base.Init();
			
			Rectangle viewport = LocalViewport;
			_racingProgression = Stage.World.GetRacingProgression();
			_campaign = RaceCampaigns.Table.ToList();

			// The loop does not break, so if several campaigns have the Series type the last one
			// wins.
			for (int i = 0; i < _campaign.Count; i++)
			{
				if (_campaign[i].Type == ChapterType.Series)
				{
					_currentCampaign = _campaign[i];
				}
			}

			// Needs a Series campaign from the loop above; without one _currentCampaign is null
			// and this dereference throws.
			_chaptersList = _currentCampaign.ChaptersList;
			
			// Covers the whole viewport and sits first in the child order, below everything added
			// later.
			_blocker = new RectangleSprite(viewport, Color32.Black, Color32.Black, 1f, -1f, -1f);
			// Alpha is made tiny but not zero.
			_blocker.Alpha = 0.000001f;
			AddChild(_blocker);

			ContainerControl backgroundContainer = new ContainerControl();
			// The container is shortened by the HUD top-bar height and moved down by the same
			// amount, so the window centers in the space below the bar.
			backgroundContainer.AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height - HUD.HUD.topBarHeight);
			backgroundContainer.X = viewport.X;
			backgroundContainer.Y = viewport.Y + HUD.HUD.topBarHeight;
			backgroundContainer.MouseEnabled = false;
			AddChild(backgroundContainer);
			
			Vector2 size = MenuUtils.GetMenuSize(viewport, 0, 0);

			_window = new TopBarWindow(size.X, size.Y, "menu.CHAPTER_SELECTION_MENU_TITLE".LocString(),
				TopBarWindow.Style.LargeMenu);
			_window.AnchorReference = AnchorReference.Parent;
			_window.HAnchor = HorizontalAnchor.Center;
			_window.VAnchor = VerticalAnchor.Center;
			backgroundContainer.AddChild(_window);

			// Both builders read _window.content bounds, and the footer also reads
			// _racingProgression, so they must run after the window and progression are set.
			CreateList();
			CreateFooter();
		}
		
		void CreateFooter()
		{
			_footer = new ContainerControl ();
			// The footer is 160 high and pinned to the bottom of the window content; CreateList
			// subtracts the same 160 from the card height so cards end above it.
			_footer.AnchorBounds = new Rectangle (0, 0, _window.content.AnchorBounds.Width, 160);
			_footer.Y = _window.content.AnchorBounds.Height - _footer.AnchorBounds.Height;
			_window.content.AddChild (_footer);

			_trophyBtn = new RaceCareerTrophiesButton();

			// Centers the button vertically in the footer: Y = 160 * 0.5 - Height * 0.5.
			_trophyBtn.Y = _footer.AnchorBounds.Height  * 0.5f - _trophyBtn.Height * 0.5f;

			_trophyBtn.TrophyAmount = _racingProgression.GetNbTrophies();

			_trophyBtn.TouchTap += OnTrophiesClicked;

			_footer.AddChild( _trophyBtn );


			// Percent completion Label
			_pcentCompletionLabel = new TextBase ();
			_pcentCompletionLabel.Name = "_pcentCompletionLabel";
			_pcentCompletionLabel.FontSize = 30;
			_pcentCompletionLabel.Width = 180;
			// Tightens line spacing because this label is multiline and bottom-aligned to sit just
			// above the large value text.
			_pcentCompletionLabel.Leading -= 13;
			_pcentCompletionLabel.Height = _footer.AnchorBounds.Height;
			_pcentCompletionLabel.AntiSpillType = AntiSpillType.None;
			_pcentCompletionLabel.FontName = "rajdhani_semibold";
			_pcentCompletionLabel.TextColor = 0xD9E8F2;
			_pcentCompletionLabel.Align = TextFormatAlign.Right;
			_pcentCompletionLabel.VAlign = TextFormatVAlign.Bottom;
			_pcentCompletionLabel.MouseEnabled = false;
			_pcentCompletionLabel.Text = "menu.CAREER_PROGRESS".LocString();
			_pcentCompletionLabel.Multiline = true;
			_pcentCompletionLabel.Y = -7;
			_footer.AddChild (_pcentCompletionLabel);

			// Percent completion value
			_pcentCompletionValue = new TextBase ();
			_pcentCompletionValue.Name = "_pcentCompletionValue";
			_pcentCompletionValue.FontSize = 60;
			_pcentCompletionValue.Width = 320;
			_pcentCompletionValue.Height = _footer.AnchorBounds.Height;
			_pcentCompletionValue.FontName = "rajdhani_semibold";
			_pcentCompletionValue.TextColor = 0xD9E8F2;
			_pcentCompletionValue.Align = TextFormatAlign.Right;
			_pcentCompletionValue.VAlign = TextFormatVAlign.Bottom;
			_pcentCompletionValue.MouseEnabled = false;
			_pcentCompletionValue.Text = "99%";
			_footer.AddChild (_pcentCompletionValue);

			// Both texts get the same left edge, footer width - 320 - 10, so the value's right
			// edge sits 10 pixels inside the footer. With a 1000-pixel footer that is X = 670.
			_pcentCompletionLabel.X = _pcentCompletionValue.X = _footer.AnchorBounds.Width - _pcentCompletionValue.Width - _itemsSpacing;
		}

		void CreateList()
		{
			HorizontalLayout layout = new HorizontalLayout();
			layout.HSpacing = _itemsSpacing;
			layout.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Left;
			layout.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Top;

			// Inner bounds, outer bounds and mask are all the content area less two header
			// heights, one padding band above the list and one below.
			Rectangle innerBounds = new
				Rectangle(0, 0, _window.content.AnchorBounds.Width,
				_window.content.AnchorBounds.Height - _headerHeight - _headerHeight);
			Rectangle outerBounds = new
				Rectangle(0, 0, _window.content.AnchorBounds.Width,
				_window.content.AnchorBounds.Height - _headerHeight - _headerHeight);

			var mask = new RectangleSprite(new
				Rectangle(0, 0, _window.content.AnchorBounds.Width,
				_window.content.AnchorBounds.Height - _headerHeight - _headerHeight), Color32.Black, Color32.Black, 1f, -1f, -1f);

			// The mask only clips drawing and must not take touches meant for the cards.
			mask.MouseEnabled = mask.MouseChildren = false;

			// Static and set before the list is built, so card views created from the type pick it
			// up; the height leaves room for one header band and the 160-pixel footer.
			CareerChapterView.Heigth = _window.content.AnchorBounds.Height - _headerHeight - 160f; 

			_raceChaptersListView = new ScrollingList(typeof(CareerChapterView));
			_raceChaptersListView.Layout = layout;
			_raceChaptersListView.InnerBounds = innerBounds;
			_raceChaptersListView.OuterBounds = outerBounds;
			_raceChaptersListView.Mask = mask;

			// ItemData fills a card when the list needs it, and ItemTap handles selection; see the
			// two handlers below.
			_raceChaptersListView.ItemData += OnItemData;
			_raceChaptersListView.ItemTap += OnItemTap;

			// Offsets the list by one padding band from the left and top of the content area.
			_raceChaptersListView.X = _headerHeight;
			_raceChaptersListView.Y = _headerHeight;

			_raceChaptersListView.AddChild(mask);
			// The mask is a child of the list and is moved down one more header height inside it.
			mask.Y = _headerHeight;
				
			_window.content.AddChild(_raceChaptersListView);

			// Closing is wired here rather than in Init, but it still runs once per Init, because
			// CreateList is called only from there.
			_window.closeButton.TouchTap += OnClose;
		}

		private void OnItemTap(object sender, ListViewItemEventArgs e)
		{
			// This opens the chapter menu with the tapped chapter in its arguments.
			CareerChapterView chapterView = e.DisplayItem as CareerChapterView;

			RaceCareerChapterMenuArg menuArgs = new RaceCareerChapterMenuArg();
			// Only the tapped chapter is placed in the arguments, even though Chapters is a
			// collection.
			menuArgs.Chapters.Add(chapterView.Chapter);
			MenuStack.Push(typeof(RaceCareerChapterMenu), menuArgs);
		}

		void OnItemData(object sender, ListViewItemEventArgs e)
		{
			CareerChapterView chapterView = e.DisplayItem as CareerChapterView;

			// The index is stored on the card before SetContent runs.
			chapterView.Index = e.ItemIndex;

			// e.ItemIndex stays within _chaptersList because OnPush sets ItemCount to the list's
			// Count.
			chapterView.SetContent(_chaptersList[e.ItemIndex],  _racingProgression, _currentCampaign);
		}

		private void OnTrophiesClicked( object sender, TouchEventArgs touchEvent )
		{
			Root?.PopupManager.ShowPopup( new PopupData(typeof(PopupCareerRewards), null ){ closeOnBackButton = true} );
			
			// The close handler is attached after showing the popup and detaches itself when it
			// runs, so each tap adds one handler that fires once.
			Root.PopupManager.CurrentPopupClose += OnCloseTrophyRewardsPopup;
		}

		private void OnCloseTrophyRewardsPopup(PopupEventArgs e)
		{
			Root.PopupManager.CurrentPopupClose -= OnCloseTrophyRewardsPopup;
			// Rewards may have been claimed in the popup, so the badge count is recomputed when it
			// closes.
			UpdateRewardsNotification();
		}
		
		private void UpdateRewardsNotification() 
		{
			List<RacingProgression.MilestoneData> milestoneDataList = _racingProgression.GetMilestones();
			int numberToAlert = 0;
			// Only milestones in the Available state are counted: three milestones with two
			// available give a badge of 2.
			foreach (RacingProgression.MilestoneData milestoneData in milestoneDataList) 
			{
				if (milestoneData.State == RacingProgression.MilestoneData.MilestoneState.Available) {
					numberToAlert++;
				}
			}
			_trophyBtn.SetNotification(numberToAlert);
		}

		protected override void OnPush(object sender, MenuEventArgs e)
		{
			base.OnPush( sender, e );

			// ItemCount is reset on every push, so the list reflects _chaptersList each time the
			// menu is shown.
			_raceChaptersListView.ItemCount = _chaptersList.Count;

			// The tutorial helper is set up on push and cleared in OnPop; both calls and both
			// state changes use the RaceSelectionMenu key.
			_tutoListHelper.Init(Interactions, _raceChaptersListView, MenusTypes.RaceSelectionMenu);
			Interactions.StateChanged(MenusTypes.RaceSelectionMenu, MenuInteractions.MenuStates.Shown);
		}

		protected override void OnPop(object sender, System.EventArgs e)
		{
			base.OnPop(sender, e);

			Interactions.StateChanged(MenusTypes.RaceSelectionMenu, MenuInteractions.MenuStates.Hidden);
			_tutoListHelper.Clear();
		}


		void OnClose(object sender, TouchEventArgs touchEvent)
		{
			MenuStack.Pop();
		}

		protected override void OnFocusIn(object sender, System.EventArgs e)
		{
			base.OnFocusIn(sender, e);

			// Percentages are based on Series trophies only, while the trophy button below shows
			// the total from GetNbTrophies.
			float nbTrophies = _racingProgression.GetNbTrophiesForType(ChapterType.Series);
			float totalTrophies = _racingProgression.GetNbPotentialTrophiesForType(ChapterType.Series);
			
			// Math.Round on a double rounds halves to even: 1 of 8 trophies gives 12.5, which
			// shows as 12%. If the potential total is zero, the float division yields NaN or
			// infinity instead of throwing.
			double value = System.Math.Round( nbTrophies / totalTrophies * 100.0f);

			_pcentCompletionValue.Text = value + "%";
			
			_trophyBtn.TrophyAmount = _racingProgression.GetNbTrophies();
			
			UpdateRewardsNotification();
			
			// The menu and the list are shown again on focus-in because OnFocusOut hides both.
			Visible = true; 
			_raceChaptersListView.Visible = true;
		}
		
		protected override void OnFocusOut(object sender, System.EventArgs e)
		{
			base.OnFocusOut(sender, e);
			
			// Both are hidden when another menu takes focus, even though IsKeepingBelowVisible is
			// set.
			Visible = false; 
			_raceChaptersListView.Visible = false;
		}
	}
}
