/*
 * Builds a menu for one car class: a left panel with completion and trophy counts and a class
 * badge, and a scrolling list of race campaigns on the right. Init builds the controls once, and
 * OnPush fills them from the pushed argument and the racing progression. The same filtered and
 * sorted campaign list feeds the list entries by index, the rewards popup and the tap handler. A
 * tap on an entry either does nothing, opens the chapter claim window, or pushes the race
 * selection menu. Claiming a reward rebuilds the list using the stored argument.
 */
#pragma warning disable 109
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Game.Data.Cars.Extensions;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using UserInterface.Bridges;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Menus.Racing.TrialsMenu.Component;
using UserInterface.Popups;
using UserInterface.Popups.Race;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
namespace UserInterface.Menus.Racing.TrialsMenu
{
	/// <summary>
	/// A full-screen menu that keeps the menus below it visible while it is on top.
	/// </summary>
	public class TrialsCarCampaignSelection : MenuBase
	{
		private RectangleSprite _blocker;
		private TopBarWindow _window;
		private ContainerControl _leftPanel;
		private ContainerControl _trialsBox;
		private TextBase _trialsQuantity;
		private FancyButton _rewardsButton;
		private BitmapBase _leftPanelBg;
		private ContainerControl _trophyContainer;
		private TextBase _trophyQuantity;
		private FancyButton _rewardButton;
		private BitmapBase _raceClass;
		private ScrollingList _trialsCampaignList;
		/// <summary>
		/// Starts empty so that the list callbacks and the rewards popup have a list to read before
		/// OnPush fills it.
		/// </summary>
		private List<RaceCampaign> _campaignsList = new List<RaceCampaign>();
		private TrialsChapterClaimWindow _trialsChapterClaimWindow;
		/// <summary>
		/// Stored in OnPush so that OnClaimed can rebuild the list for the same car class.
		/// </summary>
		private TrialsCarSelectionsMenuArg _args;
		/// <summary>
		/// Width of the left panel. The literal 330 used in the layout code below matches it, and
		/// the shaded list area starts at this X.
		/// </summary>
		private const float _leftPanelWidth = 330f;
		private const float _itemsVSpacing = 10f;
		private const float _itemsSpacing = 10f;

		public TrialsCarCampaignSelection()
		{
			// Menus underneath this one stay visible while it is shown.
			IsKeepingBelowVisible = true;
		}

		protected override void Init()
		{
			base.Init();
			Rectangle local_viewport = LocalViewport;
			// A black rectangle covering the whole viewport. It is added first, so it sits beneath
			// every other child.
			_blocker = new RectangleSprite(local_viewport, Color32.Black, Color32.Black, 1, -1f, -1f);
			// With alpha set almost to zero, the rectangle is effectively invisible but is still
			// present in the display list.
			_blocker.Alpha = 1E-06f;
			AddChild(_blocker);
			ContainerControl menuArea = new ContainerControl();
			// The menu area is the viewport minus the top bar. For example, a viewport 1080 high
			// with a 100-high top bar gives a 980-high area placed 100 below the viewport top.
			menuArea.AnchorBounds = new Rectangle(0f, 0f, local_viewport.Width, local_viewport.Height - HUD.HUD.topBarHeight);
			menuArea.X = local_viewport.X;
			menuArea.Y = local_viewport.Y + HUD.HUD.topBarHeight;
			menuArea.MouseEnabled = false;
			this.AddChild(menuArea);
			Vector2 menuSize = MenuUtils.GetMenuSize(local_viewport, 0f, -15f);
			_window = new TopBarWindow(menuSize.X, menuSize.Y, "menu.CAR_CENTER".LocString(), TopBarWindow.Style.LargeMenu, 0f, true, false, "");
			_window.AnchorReference = AnchorReference.Parent;
			_window.HAnchor = HorizontalAnchor.Center;
			_window.VAnchor = VerticalAnchor.Center;
			_window.backButton.TouchTap += OnBackButton;
			_window.closeButton.TouchTap += OnClose;
			menuArea.AddChild(_window);
			// Covers the content to the right of the left panel and stops 20 short of the content
			// height. It is placed at X = 330 so that it starts where the left panel ends.
			RectangleSprite rightPanelShade = new RectangleSprite(new Rectangle(0f, 0f, _window.content.AnchorBounds.Width - _leftPanelWidth, _window.content.AnchorBounds.Height - 20f), Color32.Black, Color32.Black, 1, -1f, -1f);
			rightPanelShade.Alpha = 0.3f;
			rightPanelShade.X = _leftPanelWidth;
			_window.content.AddChild(rightPanelShade);
			// The list is created before the left panel, so the left panel's children are drawn
			// above the list and its mask.
			CreateCarList();
			CreateLeftPanel();
			// The claim window is added last, directly to this menu, so it draws over the whole
			// window. It is shown only from OnItemTap or OnPush.
			_trialsChapterClaimWindow = new TrialsChapterClaimWindow();
			AddChild(_trialsChapterClaimWindow);
		}

		private void OnBackButton(object sender, TouchEventArgs touchEvent)
		{
			MenuStack.Pop();
		}

		private void OnClose(object sender, TouchEventArgs touchEvent)
		{
			// Closes every menu stacked above the HUD, unlike the back button, which pops only
			// this menu.
			MenuStack.PopAllAbove(typeof(HUD.HUD));
		}

		private void CreateLeftPanel()
		{
			_leftPanel = new ContainerControl();
			_leftPanel.AnchorBounds = new Rectangle(0f, 0f, 330f, _window.content.AnchorBounds.Height);
			_window.content.AddChild(_leftPanel);
			CreateTrialsBox();
			CreateTrophyContainer();
			_raceClass = new BitmapBase();
			_leftPanel.AddChild(_raceClass);
		}

		private void CreateTrialsBox()
		{
			_trialsBox = new ContainerControl();
			_trialsBox.AnchorBounds = new Rectangle(0f, 0f, 330f, 230f);
			// Vertically centred for now. OnPush moves it below the class badge once the badge
			// image is known.
			_trialsBox.Y = _leftPanel.AnchorBounds.Height * 0.5f - _trialsBox.AnchorBounds.Height * 0.5f;
			_leftPanel.AddChild(_trialsBox);
			TextBase trialsLabel = new TextBase();
			trialsLabel.Name = "trialsLabel";
			trialsLabel.FontSize = 25;
			trialsLabel.Width = _trialsBox.AnchorBounds.Width;
			trialsLabel.Height = 45f;
			trialsLabel.FontName = "rajdhani_semibold";
			trialsLabel.TextColor = 16777215u;
			trialsLabel.Align = TextFormatAlign.Left;
			trialsLabel.VAlign = TextFormatVAlign.Bottom;
			trialsLabel.MouseEnabled = false;
			trialsLabel.Text = "menu.TRIALS_COMPLETED".LocString();
			_trialsBox.AddChild(trialsLabel);
			ContainerControl quantityBar = new ContainerControl();
			quantityBar.AnchorBounds = new Rectangle(0f, 0f, _trialsBox.AnchorBounds.Width, 65f);
			_trialsBox.AddChild(quantityBar);
			// Centred in the 230-high box and then raised by 15: 115 - 32.5 - 15 = 67.5.
			quantityBar.Y = _trialsBox.AnchorBounds.Height * 0.5f - quantityBar.AnchorBounds.Height * 0.5f - 15f;
			RectangleSprite quantityBarBg = new RectangleSprite(quantityBar.AnchorBounds, Color32.Black, Color32.Black, 0f, -1f, -1f);
			quantityBarBg.Alpha = 0.5f;
			quantityBar.AddChild(quantityBarBg);
			_trialsQuantity = new TextBase();
			_trialsQuantity.Name = "_trialsQuantity";
			_trialsQuantity.FontSize = 45;
			_trialsQuantity.Width = _trialsBox.AnchorBounds.Width;
			_trialsQuantity.Height = quantityBar.AnchorBounds.Height;
			_trialsQuantity.FontName = "rajdhani_semibold";
			_trialsQuantity.TextColor = 16777215u;
			_trialsQuantity.Align = TextFormatAlign.Left;
			_trialsQuantity.VAlign = TextFormatVAlign.Bottom;
			_trialsQuantity.MouseEnabled = false;
			// Overwritten in OnPush with the real finished/total count.
			_trialsQuantity.Text = "4/20";
			_trialsQuantity.Filters = TextColors.BlueShadow;
			quantityBar.AddChild(_trialsQuantity);
			_rewardsButton = MenuUtils.CreateDefaultNineSliceButton(280f, 75f, "menu.REWARDS".LocString());
			// If the button keeps the requested 280x75 size, it lands at X = 25 and Y = 155,
			// centred at the bottom of the 330x230 box.
			_rewardsButton.X = _trialsBox.AnchorBounds.Width * 0.5f - _rewardsButton.AnchorBounds.Width * 0.5f;
			_rewardsButton.Y = _trialsBox.AnchorBounds.Height - _rewardsButton.AnchorBounds.Height;
			_trialsBox.AddChild(_rewardsButton);
			_rewardsButton.TouchTap += OnShowProgressionRewards;
		}

		private void OnShowProgressionRewards(object sender, TouchEventArgs touchEvent)
		{
			// Does nothing when the menu has no Root. The popup receives the campaign list built
			// in OnPush or OnClaimed.
			Root?.PopupManager.ShowPopup(new PopupData(typeof(PopupTrialsRewards), _campaignsList)
			{
				closeOnBackButton = true
			});
		}

		private void CreateTrophyContainer()
		{
			_trophyContainer = new ContainerControl();
			_trophyContainer.AnchorBounds = new Rectangle(0f, 0f, _leftPanel.AnchorBounds.Width, 110f);
			// Anchored 95 above the bottom of the left panel rather than centred.
			_trophyContainer.Y = _leftPanel.AnchorBounds.Height - _trophyContainer.AnchorBounds.Height - 95f;
			_leftPanel.AddChild(_trophyContainer);
			ContainerControl trophyBar = new ContainerControl();
			trophyBar.AnchorBounds = new Rectangle(0f, 0f, _leftPanel.AnchorBounds.Width, 60f);
			trophyBar.Y = _trophyContainer.AnchorBounds.Height * 0.5f - trophyBar.AnchorBounds.Height * 0.5f;
			_trophyContainer.AddChild(trophyBar);
			RectangleSprite trophyBarBg = new RectangleSprite(trophyBar.AnchorBounds, Color32.Black, Color32.Black, 0f, -1f, -1f);
			trophyBarBg.Alpha = 0.5f;
			trophyBar.AddChild(trophyBarBg);
			BitmapBase trophyIcon = new BitmapBase();
			trophyIcon.Img = "Menus/assets/png/" + Assets.tle.img_trophy_gold;
			trophyIcon.Height = _trophyContainer.AnchorBounds.Height;
			// Setting Height changes the vertical scale, so copying it to ScaleX keeps the icon's
			// proportions.
			trophyIcon.ScaleX = trophyIcon.ScaleY;
			trophyIcon.X = 15f;
			trophyIcon.Y = -10f;
			_trophyContainer.AddChild(trophyIcon);
			// Defines a "bigger" style at font size 50 that styled text in _trophyQuantity can
			// refer to. Its base size is 45.
			TextFormat defaultTextFormat = default(TextFormat);
			defaultTextFormat.FontSize = 50;
			StyleSheet styleSheet = new StyleSheet();
			styleSheet.SetStyle("bigger", defaultTextFormat);
			_trophyQuantity = new TextBase();
			_trophyQuantity.Name = "_trophyQuantity";
			_trophyQuantity.FontSize = 45;
			_trophyQuantity.Width = _trophyContainer.AnchorBounds.Width;
			_trophyQuantity.Height = trophyBar.AnchorBounds.Height;
			_trophyQuantity.FontName = "rajdhani_semibold";
			_trophyQuantity.Filters = TextColors.BlueShadow;
			_trophyQuantity.TextColor = 16777215u;
			_trophyQuantity.StyleSheet = styleSheet;
			_trophyQuantity.Align = TextFormatAlign.Left;
			_trophyQuantity.VAlign = TextFormatVAlign.Bottom;
			_trophyQuantity.MouseEnabled = false;
			trophyBar.AddChild(_trophyQuantity);
			_rewardButton = MenuUtils.CreateBitmapButton(110f, 92f, "Menus/assets/png/" + Assets.common.btn_reward, "", "");
			// The reward button sits at the right edge of the trophy container and is centred
			// vertically.
			_rewardButton.X = _trophyContainer.AnchorBounds.Width - _rewardButton.AnchorBounds.Width;
			_rewardButton.Y = _trophyContainer.AnchorBounds.Height * 0.5f - _rewardButton.AnchorBounds.Height * 0.5f;
			_trophyContainer.AddChild(_rewardButton);
			_rewardButton.TouchTap += OnShowRewards;
		}

		private void OnShowRewards(object sender, TouchEventArgs touchEvent)
		{
			Root?.PopupManager.ShowPopup(new PopupData(typeof(PopupCareerRewards))
			{
				closeOnBackButton = true
			});
		}

		private void CreateCarList()
		{
			GridLayout gridLayout = new GridLayout();
			gridLayout.Orientation = GridLayout.GridLayoutOrientation.Vertical;
			gridLayout.HSpacing = 10f;
			gridLayout.VSpacing = 10f;
			gridLayout.HAnchor = HorizontalAnchor.Left;
			gridLayout.VAnchor = VerticalAnchor.Top;
			gridLayout.CellHeight = 0.5f;
			gridLayout.CellWidth = 595f;
			// The list's inner area is the content width minus 345. The mask starts at 330, so
			// entries are clipped to the region right of the left panel.
			Rectangle rectangle = new Rectangle(0f, 0f, _window.content.AnchorBounds.Width - 345f, _window.content.AnchorBounds.Height);
			Rectangle outerBounds = new Rectangle(0f, 0f, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height);
			RectangleSprite listMask = new RectangleSprite(new Rectangle(0f, 0f, _window.content.AnchorBounds.Width - 330f, _window.content.AnchorBounds.Height), Color32.Black, Color32.Black, 0f, -1f, -1f);
			listMask.MouseEnabled = (listMask.MouseChildren = false);
			_trialsCampaignList = new ScrollingList(typeof(TrialsCampaignEntry));
			_trialsCampaignList.Layout = gridLayout;
			_trialsCampaignList.InnerBounds = rectangle;
			_trialsCampaignList.OuterBounds = outerBounds;
			_trialsCampaignList.Mask = listMask;
			_trialsCampaignList.X = 340f;
			listMask.X = 330f;
			_trialsCampaignList.Y = 20f;
			// Entries are filled by index through ItemData, so ItemCount must match
			// _campaignsList.Count. OnPush and OnClaimed both keep that true.
			_trialsCampaignList.ItemData += ItemData;
			_trialsCampaignList.ItemTap += OnItemTap;
			_window.content.AddChild(listMask);
			_window.content.AddChild(_trialsCampaignList);
		}

		private void OnItemTap(object sender, ListViewItemEventArgs e)
		{
			if (!(e.DisplayItem is TrialsCampaignEntry trialsCampaignEntry))
			{
				return;
			}
			// A completed campaign whose reward is already claimed ignores taps.
			if (trialsCampaignEntry.IsComplete && trialsCampaignEntry.RewardsState == RacingProgression.MilestoneData.MilestoneState.Claimed)
			{
				return;
			}
			// A completed campaign with an available reward opens the claim window for its first
			// chapter instead of navigating.
			if (trialsCampaignEntry.IsComplete && trialsCampaignEntry.RewardsState == RacingProgression.MilestoneData.MilestoneState.Available)
			{
				_trialsChapterClaimWindow.SetContent(trialsCampaignEntry.RaceCampaign.ChaptersList[0]);
				_trialsChapterClaimWindow.StartAnim();
				_trialsChapterClaimWindow.Visible = true;
				return;
			}
			// Any other state, such as an incomplete campaign, opens race selection for that
			// entry's car and campaign.
			TrialsRaceSelectionMenuArg param = new TrialsRaceSelectionMenuArg
			{
				CarInfo = trialsCampaignEntry.CarInfo,
				RaceCampaign = trialsCampaignEntry.RaceCampaign
			};
			MenuStack.Push(typeof(TrialsRaceSelection), param);
		}

		private void ItemData(object sender, ListViewItemEventArgs e)
		{
			if (e.DisplayItem is TrialsCampaignEntry trialsCampaignEntry)
			{
				// e.ItemIndex indexes _campaignsList directly and is also passed to the entry.
				trialsCampaignEntry.SetContent(_campaignsList[e.ItemIndex], e.ItemIndex);
			}
		}

		protected override void OnPush(object sender, MenuEventArgs e)
		{
			base.OnPush(sender, e);
			// The parameter must be a TrialsCarSelectionsMenuArg. With the as cast, any other type
			// gives null, and reading CarClass below then throws.
			TrialsCarSelectionsMenuArg trialsCarSelectionsMenuArg = e.Param as TrialsCarSelectionsMenuArg;
			RacingProgression racingProgression = GameDll.World.GetRacingProgression();
			_args = trialsCarSelectionsMenuArg;
			_trophyQuantity.Text = racingProgression.GetNbTrophies().LocNumber();
			// Campaigns with no class reference are dropped before the Id comparison. The rest are
			// ordered by the unlock level of their player car, so cars that unlock earlier come
			// first.
			_campaignsList = (from rc in RaceCampaigns.Table
			where rc.CarClassRef != null
			where rc.CarClassRef.Id == trialsCarSelectionsMenuArg.CarClass.Id
			where rc.PlayerCarID != ""
			orderby rc.PlayerCarID.ToCar().Token.UnlockLevel
			select rc).ToList();
			_trialsCampaignList.ItemCount = _campaignsList.Count;
			_window.SetTitle("menu.TRIAL_CAMPAIGN_SELECTION_WINDOW_TITLE".LocString(trialsCarSelectionsMenuArg.CarClass.ClassLetter));
			_raceClass.Img = MenuUtils.GetClassImage(trialsCarSelectionsMenuArg.CarClass, true);
			_raceClass.X = _leftPanel.AnchorBounds.Width * 0.5f - _raceClass.Width * 0.5f;
			_raceClass.Y = 85f;
			// Places the trials box 85 below the class badge, which sits 85 from the top,
			// replacing the centring done in CreateTrialsBox.
			_trialsBox.Y = _raceClass.Y + _raceClass.Height + 85f;
			int finishedCount = 0;
			// A campaign counts as finished when the trophies earned in its first chapter equal
			// that chapter's potential. For example, 3 such campaigns out of 5 gives the text
			// "3/5". Only ChaptersList[0] is checked, so every listed campaign needs at least one
			// chapter.
			for (int i = 0; i < _campaignsList.Count; i++)
			{
				int nbPotentialTrophiesForChapter = racingProgression.GetNbPotentialTrophiesForChapter(_campaignsList[i].ChaptersList[0]);
				int nbTrophiesForChapter = racingProgression.GetNbTrophiesForChapter(_campaignsList[i].ChaptersList[0]);
				if (nbPotentialTrophiesForChapter == nbTrophiesForChapter)
				{
					finishedCount++;
				}
			}
			_trialsQuantity.Text = finishedCount + "/" + _campaignsList.Count;
			// The tutorial helper and the Shown state set here are undone in OnPop by Clear and
			// the Hidden state.
			_tutoListHelper.Init(Interactions, _trialsCampaignList, MenusTypes.TrialsCarCampaignView);
			Interactions.StateChanged(MenusTypes.TrialsCarCampaignSelection, MenuInteractions.MenuStates.Shown);
			if (trialsCarSelectionsMenuArg.ClaimableChapterId != "")
			{
				// Opens the claim window directly for the campaign whose first chapter has the
				// requested id.
				RaceCampaign raceCampaign = _campaignsList.Where(c => c.ChaptersList[0].Id == trialsCarSelectionsMenuArg.ClaimableChapterId).FirstOrDefault();
				_trialsChapterClaimWindow.SetContent(raceCampaign.ChaptersList[0]);
				_trialsChapterClaimWindow.StartAnim();
				_trialsChapterClaimWindow.Visible = true;
			}
		}

		public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
		{
			base.OnFocusIn(actionArgs);
			// Becomes visible again when it regains focus. OnFocusOut hides it, so it stays hidden
			// under any menu pushed over it.
			Visible = true;
		}

		protected override void OnFocusOut(object sender, EventArgs e)
		{
			base.OnFocusOut(sender, e);
			Visible = false;
		}

		protected override void RegisterBaseListeners()
		{
			base.RegisterBaseListeners();
			// Paired with the removal in UnregisterBaseListeners, so OnClaimed is subscribed at
			// most once per registration cycle.
			_trialsChapterClaimWindow.OnClaimReward += OnClaimed;
		}

		private void OnClaimed()
		{
			// Rebuilds the list with the same query as OnPush, using the argument stored there.
			// The completed count and trophy text are not recalculated here.
			_campaignsList = (from rc in RaceCampaigns.Table
			where rc.CarClassRef != null
			where rc.CarClassRef.Id == _args.CarClass.Id
			where rc.PlayerCarID != ""
			orderby rc.PlayerCarID.ToCar().Token.UnlockLevel
			select rc).ToList();
			_trialsCampaignList.ItemCount = _campaignsList.Count;
		}

		protected override void UnregisterBaseListeners()
		{
			base.UnregisterBaseListeners();
			_trialsChapterClaimWindow.OnClaimReward -= OnClaimed;
		}

		protected override void OnPop(object sender, EventArgs e)
		{
			base.OnPop(sender, e);
			Interactions.StateChanged(MenusTypes.TrialsCarCampaignSelection, MenuInteractions.MenuStates.Hidden);
			_tutoListHelper.Clear();
		}
	}
}
