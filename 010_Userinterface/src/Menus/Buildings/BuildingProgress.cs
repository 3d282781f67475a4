/*
 * Shows a panel for a building whose timer is running, with a countdown, a skip button showing its
 * cost or a free label and, when allowed, a button that plays an ad to shorten the timer. OnPush
 * takes the building from the push parameter, builds the widgets and then starts the timer. A 16
 * ms Timer redraws the countdown and the skip cost on each tick. The panel pops back to the HUD
 * when the countdown reaches zero, when the stage reports a touch end or move, or when an
 * insufficient-resources popup closes confirmed.
 */
using System;
using System.Linq;
using Game;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Data.Misc;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Bridges;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.HUD;
using UserInterface.Popups;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.Buildings
{
	internal sealed partial class BuildingProgress : MenuBase
	{
		/// <summary>
		/// Set from the push parameter and null when that parameter is not a BuildingComponent; the
		/// methods that read it then skip their building-specific work.
		/// </summary>
		private BuildingComponent _building;

		/// <summary>
		/// Created by the first StartTimer call and stopped in OnRemoved; later StartTimer calls
		/// only reset the times it counts toward.
		/// </summary>
		private Timer _timer;

		private DateTime _endTime;

		private DateTime _startTime;

		private TextWithIcon _time;

		private TextWithIcon _payAmount;

		private Textfield _free;

		private EditButtonBox _containerBox;

		private FancyButton _watchAdsButton;

		private FancyButton _skipButton;

		private ContainerControl _buttonsContainer;

		private const float _width = 500f;

		private const float _height = 260f;

		private const float _margins = 20f;

		private GameAdsComponent _gameAdsComponent;

		public BuildingProgress()
		{
			base.IsKeepingBelowVisible = true;
			base.AddedToStage += OnAdded;
			base.RemovedFromStage += OnRemoved;
		}

		/// <summary>
		/// The building must be assigned before CreateMenu, which reads its name. CreateMenu must
		/// run before StartTimer, whose first UpdateTime writes into _time.
		/// </summary>
		protected override void OnPush(object sender, MenuEventArgs e)
		{
			base.OnPush(sender, e);
			Root.PopupManager.CurrentPopupClose += OnCurrentPopupClosed;
			_building = (e.Param as BuildingComponent);
			CreateMenu();
			StartTimer();
			Interactions?.StateChanged(MenusTypes.MENU_BUILDING_PROGRESS, MenuInteractions.MenuStates.Shown);
		}

		protected override void OnPop(object sender, EventArgs e)
		{
			Root.PopupManager.CurrentPopupClose -= OnCurrentPopupClosed;
			// If an insufficient-resources popup is still overlaid when this menu pops, its
			// transaction is cancelled.
			if (Root.PopupManager.CurrentOverlayPopup is InsufficientResourcesPopup insufficientResourcesPopup)
			{
				insufficientResourcesPopup.CancelTransaction();
			}
			if (base.Stage != null)
			{
				base.Stage.World.GetGameCRM()?.ExitSection("Menu_" + base.Name);
			}
			Interactions?.StateChanged(MenusTypes.MENU_BUILDING_PROGRESS, MenuInteractions.MenuStates.Hidden);
			if (_gameAdsComponent != null)
			{
				_gameAdsComponent.BuildingTimerReduction -= ChangeTimerBuilding;
			}
		}

		~BuildingProgress()
		{
			MenuUtils.UnloadImages(this);
		}

		private void OnAdded(object sender, EventArgs e)
		{
			base.Stage.CaptureTouchEnd += OnTouchEnd;
			base.Stage.CaptureTouchMove += OnTouchMove;
		}

		private void OnRemoved(object sender, EventArgs e)
		{
			base.Stage.CaptureTouchEnd -= OnTouchEnd;
			base.Stage.CaptureTouchMove -= OnTouchMove;
			_timer?.Stop();
			Interactions?.ClearRegisteredControl(MenusTypes.MENU_BUILDING_SKIP_BUTTON, null);
		}

		private void OnTouchEnd(object sender, TouchEventArgs touchEvent)
		{
			if (sender == base.Stage)
			{
				CloseWindow();
			}
		}

		private void OnTouchMove(object sender, TouchEventArgs touchEvent)
		{
			if (sender == base.Stage)
			{
				CloseWindow();
			}
		}

		private void CloseWindow()
		{
			// CloseWindow can run many times, on every tick after zero and on each touch event, so
			// it pops only while a BuildingProgress is still on the stack. The pop removes every
			// menu above the HUD, not just this one.
			if (base.MenuStack != null && base.MenuStack.GetMenuByType(typeof(BuildingProgress)) != null)
			{
				base.MenuStack?.PopAllAbove(typeof(HUD.HUD));
			}
		}

		private async void Skip()
		{
			if (_building != null)
			{
				// The button stays disabled for the whole awaited skip, so further taps cannot
				// start a second skip; it is re-enabled when the task completes.
				_skipButton.interactable = false;
				await _building.SkipTimerAsync();
				_skipButton.interactable = true;
			}
		}

		private void OnCurrentPopupClosed(PopupEventArgs e)
		{
			// Only a confirmed close of the insufficient-resources popup closes this panel; a
			// cancelled one leaves it open.
			if (e.type == typeof(InsufficientResourcesPopup) && (e.data as InssuficientClosingArgs).wasConfirmed)
			{
				CloseWindow();
			}
		}

		private void StartTimer()
		{
			if (!(_building == null))
			{
				TimeSpan timerTimeLeft = _building.GetTimerTimeLeft();
				TimeSpan timerTotalTime = _building.GetTimerTotalTime();
				// Example: with 90 s left of a 300 s timer at server time T, _endTime becomes T+90
				// s and _startTime becomes T−210 s.
				_endTime = ServerTime.Now + timerTimeLeft;
				_startTime = _endTime - timerTotalTime;
				if (_timer == null)
				{
					_timer = new Timer(16L);
					_timer.Start();
					_timer.Tick += OnTimerRefresh;
				}
				UpdateTime();
				UpdateSkipCost();
			}
		}

		private void OnTimerRefresh(object sender, EventArgs e)
		{
			UpdateTime();
			UpdateSkipCost();
		}

		private void UpdateTime()
		{
			DateTime now = ServerTime.Now;
			TimeSpan other = TimeSpan.Zero;
			// The remaining time is clamped to zero once now passes _endTime, and a zero result
			// closes the panel.
			if (now < _endTime)
			{
				other = _endTime - now;
			}
			_time.SetText(TextUtilities.LocalizedFormatTime(other));
			if (other == TimeSpan.Zero)
			{
				CloseWindow();
			}
		}

		private void UpdateSkipCost()
		{
			if (!(_building == null))
			{
				// Only the first cost entry is shown. Both labels are hidden first, so a null cost
				// or an empty list shows neither label. An amount above 0 shows the number, and 0
				// or less shows the free label.
				Game.Utils.TokenTables.ITokenTableEntry tokenTableEntry = _building.GetTimerSkipCost()?.FirstOrDefault();
				_payAmount.Visible = false;
				_free.Visible = false;
				if (tokenTableEntry != null)
				{
					if (tokenTableEntry.Amount > 0)
					{
						_payAmount.Visible = true;
						_payAmount.SetText(tokenTableEntry.Amount.ToString());
					}
					else
					{
						_free.Visible = true;
					}
				}
			}
		}

		private void CreateMenu()
		{
			Rectangle localViewport = base.LocalViewport;
			// The panel spans the full viewport width and 260 units of height, centred vertically
			// with 20 units of vertical padding.
			base.AnchorBounds = new Rectangle(0f, 0f, localViewport.Width, _height);
			base.VAnchor = VerticalAnchor.CENTER;
			base.VPadding = _margins;
			_containerBox = DisplayObject.Create<EditButtonBox>();
			_containerBox.Anchor(HorizontalAnchor.CENTER);
			AddChild(_containerBox);
			_containerBox.Init();
			_containerBox.BuildingName.Visible = false;
			_containerBox.CostBox.Visible = false;
			if (_building != null)
			{
				// The first table entry whose ID matches the building's data ID supplies a
				// localization key for the title. Without a match, the building's own name is
				// used; either way the text is upper-cased.
				ObfuscatedBuilding obfuscatedBuilding = ObfuscatedBuildings.Table.Where((ObfuscatedBuilding ob) => ob.ID == _building.Data.ID).FirstOrDefault();
				if (obfuscatedBuilding != null)
				{
					_containerBox.Instruction.Text = obfuscatedBuilding.ObfuscatedNameID.LocString().ToLocalUpper();
				}
				else
				{
					_containerBox.Instruction.Text = _building.Data.Name.ToLocalUpper();
				}
			}
			ContainerControl containerControl = new ContainerControl();
			containerControl.AnchorBounds = new Rectangle(0f, 0f, _containerBox.Width, 260f);
			_containerBox.AddChild(containerControl);
			_time = new TextWithIcon(containerControl.AnchorBounds.Width - 40f, 50f, "rajdhani_semibold", 45, UserInterface.Assets.common.icn_timer, 52f, 10f, TextFormatAlign.CENTER, TextFormatVAlign.MIDDLE, true);
			_time.X = ((containerControl.AnchorBounds.Width - _time.AnchorBounds.Width) / 2f);
			_time.Y = _containerBox.Instruction.Height + 40f;
			containerControl.AddChild(_time);
			_buttonsContainer = new ContainerControl();
			_buttonsContainer.AnchorBounds = new Rectangle(0f, 0f, containerControl.AnchorBounds.Width, 130f);
			_buttonsContainer.X = -15f;
			_containerBox.AddChild(_buttonsContainer);
			_gameAdsComponent = GameDll.World.GetGameAdsComponent();
			bool isAdAvailable = _gameAdsComponent?.AdAvailable(GameAdsComponent.AdUse.ReduceTimerBuilding) == true;
			// A missing player profile counts as level 0. A missing ads component would make the
			// required level 0 and pass this check, so the null check below forces it to false.
			bool isLevelReached = (ProfileComponentsExtension.GetPlayerProfile(GameDll.World)?.Level ?? 0) >= (_gameAdsComponent?.WatchAdsLevel ?? 0);
			if (_gameAdsComponent == null)
			{
				isLevelReached = false;
			}
			// The ad button is added only when a timer-reduction ad is available and the required
			// level is reached, or when the debug toggle forces it.
			if ((isAdAvailable && isLevelReached) || MenuUtils.s_dbgToggleShowAdsButton)
			{
				_watchAdsButton = MenuUtils.CreateWatchAdsButton(435f, 100f, "Menus/assets/png/ads_menu/ads_button.png", new Borders(0f, 30f, 0f, 30f), "menu.WATCH_AN_AD".LocString());
				_watchAdsButton.onClick += OnClickWatchAd;
				_buttonsContainer.AddChild(_watchAdsButton);
			}
			_skipButton = MenuUtils.CreateSkipButton(380f, 100f, out _payAmount, out _free, 30, 40, 50);
			_skipButton.AnimAmplitude = 1.6f;
			_skipButton.onClick += Skip;
			_buttonsContainer.AddChild(_skipButton);
			if (_building != null)
			{
				// The registration is keyed to the building's game object and is cleared again in
				// OnRemoved.
				Interactions?.RegisterControl(MenusTypes.MENU_BUILDING_SKIP_BUTTON, _skipButton, _building.GameObject);
			}
			_buttonsContainer.Layout = new HorizontalLayout
			{
				HAnchor = HorizontalAnchor.CENTER,
				VAnchor = VerticalAnchor.BOTTOM,
				HSpacing = 0f
			};
			_buttonsContainer.Y = _containerBox.Height - _buttonsContainer.AnchorBounds.Height - 10f;
		}

		private void OnClickWatchAd()
		{
			if (_gameAdsComponent != null && _building != null)
			{
				// Removing the handler before adding it keeps a single subscription when the ad
				// button is tapped more than once.
				_gameAdsComponent.BuildingTimerReduction -= ChangeTimerBuilding;
				_gameAdsComponent.BuildingReduceConstructionTime = _building;
				_gameAdsComponent.BuildingTimerReduction += ChangeTimerBuilding;
				_gameAdsComponent.IncentiveAdPlay(GameAdsComponent.AdUse.ReduceTimerBuilding);
			}
			base.MenuStack.PopAllAbove(typeof(UserInterface.Menus.HUD.HUD));
		}

		public void ChangeTimerBuilding(object sender, DateTime newEndTime)
		{
			_endTime = newEndTime;
			StartTimer();
			// The handler unsubscribes after its first notification, so each ad click is handled
			// here at most once; StartTimer rereads the building's remaining time and redraws.
			_gameAdsComponent.BuildingTimerReduction -= ChangeTimerBuilding;
		}
	}
}
