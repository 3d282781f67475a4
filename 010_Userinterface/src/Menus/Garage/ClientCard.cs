/*
 * Shows one order as a clickable card in the garage bottom drawer, in one of three looks: locked
 * with a level label, waiting or cancelled with a countdown and a masked progress bar, or ready
 * with a car image, rewards and a highlight when the order can be completed. SetContent stores the
 * order and hands its state to SetState, which toggles the layers built in Init and starts or
 * stops the shared cooldown timer. The timer calls UpdateTime, which refreshes the label and the
 * progress mask. OnResize and the Index setter recompute widths and positions from the card width.
 * Layers that depend on position 0 or 8 are fixed up again on each resize.
 */
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using static Game.Data.Characters;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Linq;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Utilities;
using static Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent;
using System.Drawing;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Garage
{
	public class ClientCard : Button
	{
		//To make dynamic width
		private float _carWidth = 285;
		/// <summary>
		/// Overwritten by the constructor before Init runs, so these initial values never reach the
		/// layout.
		/// </summary>
		private float _cardWidth = 420;
		/// <summary>
		/// Width of every background nine-slice. It is the card width plus 63 in Init and plus 65
		/// in OnResize.
		/// </summary>
		private float _nineSliceWidth = 270;

		/// <summary>
		/// -1 means no drawer position has been assigned yet. Positions 0 and 8 get wider
		/// backgrounds.
		/// </summary>
		private int _index = -1;
		public int Index
		{
			get { return _index; }
			set
			{
				// Needs the sprites created by Init. Because OnResize resets these widths, it
				// repeats the same adjustment at its end.
				_index = value;
				if (_index == 0)
				{
					// The first card's backgrounds, time bar and mask start 70 further left and
					// are 70 wider, so they reach past the card's left edge.
					_progressMask.X = -70;
					_bg.X = -70;
					_bgLocked.X = -70;
					_bgSelected.X = -70;
					_bgReadyNotSelected.X = -70;
					_timeBar.X = -70;

					// For example, after OnResize(420) the nine-slice width is 485, so these
					// become 555.
					_bg.Width = _bgLocked.Width = _bgSelected.Width = _timeBar.Width = _bgReadyNotSelected.Width = _nineSliceWidth + 70;
				}

				// Position 8 is widened by 70 but not shifted left.
				if (_index == 8)
				{
					_bg.Width = _bgLocked.Width = _bgSelected.Width = _timeBar.Width = _bgReadyNotSelected.Width = _nineSliceWidth + 70;
				}
			}
		}

		private bool _selected = false;
		public bool Selected
		{
			get { return _selected; }
			set
			{
				_selected = value;
				// Only the selected overlay changes. It was added after _bg and
				// _bgReadyNotSelected, so it draws above them.
				_bgSelected.Visible = _selected;
			}
		}

		/// <summary>
		/// Set by SetLockedState and cleared only when SetContent receives a non-null order.
		/// </summary>
		public bool IsLocked = false;
		Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.EOrderState _state;

		public Sprite bounds;
		private Textfield _timerLabel;
		private TextBase _lockedLabel;
		private BitmapBase _carImage;
		private BitmapBase _checkmark;

		private BitmapBase _icoClock;
		private BitmapBase _icoLock;

		private SkewedMask _progressMask;
		private NineSliceSprite _bg;
		private NineSliceSprite _bgSelected;
		private NineSliceSprite _bgLocked;
		private NineSliceSprite _bgReady;
		private NineSliceSprite _bgReadyNotSelected;
		private NineSliceSprite _timeBar;
		
		private Sprite _rewardsContainer;
		

		public ClientCard(float width)
		{

			_cardWidth = width;
			// The car image is 25 wider than the card.
			_carWidth = width + 25;

			Init();

			// Stops the cooldown timer when the card leaves the stage, so it no longer ticks
			// against this card.
			RemovedFromStage += OnRemoved;

			(this as Button).MouseChildren = false;
		}

		public Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.IOrder Data
		{
			get
			{
				return _data;
			}
		}

		public Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.EOrderState State
		{
			get
			{
				return _state;
			}
		}

		private void RewardItemSet(object sender, ListViewItemEventArgs e)
		{
			var item = e.DisplayItem as GarageRewards;
			item.SetContent(_data.Rewards.ElementAt(e.ItemIndex));
		}

		Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.IOrder _data;

		public void SetContent(Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.IOrder data)
		{
			_data = data;
			
			// With null, only the stored order is cleared; IsLocked and the visible layers keep
			// their previous values.
			if(_data != null)
			{
				IsLocked = false;
				SetState(_data.State);
			}
		}

		/// <summary>
		/// True only when every recipe entry's amount is at most the player's inventory count for
		/// that token. An empty recipe in the Ready state gives true. For example, needing 3 while
		/// holding 2 gives false.
		/// </summary>
		bool CanComplete()
		{

			// Only an order in the Ready state can be completed, whatever the inventory holds.
			if (_data.State != EOrderState.Ready) return false;

			bool canComplete = true;

			for (int i = 0; i < _data.Recipe.Count; i++)
			{
				Game.Utils.TokenTables.ITokenTableEntry item = _data.Recipe.ElementAt(i);

				int current = Game.GameDll.World.GetInventoryProfile().GetToken(item.Token.ID);

				if(item.Amount > current)
				{
					canComplete = false;
				}
			}

			return canComplete;
		}

		/// <summary>
		/// Changes only the visuals and IsLocked; _state and _data are left as they were. _bg stays
		/// visible underneath the locked background, which Init adds above it.
		/// </summary>
		public void SetLockedState(int level)
		{
			KillCoolDownTimer();

			IsLocked = true;

			_timeBar.Visible = false;
			_timerLabel.Visible = false;
			_icoClock.Visible = false;
			_bgReadyNotSelected.Visible = false;
			_carImage.Visible = false;
			_checkmark.Visible = false;

			ClearRewards();
			

			_icoLock.Visible = true;
			_lockedLabel.Visible = true;
			_lockedLabel.Text = "menu.LEVEL".LocString(level.ToString());
			_bgLocked.Visible = true;
		}

		/// <summary>
		/// States other than Cancelled, Waiting and Ready only stop the timer and leave every layer
		/// as it was. _bgSelected is never touched here.
		/// </summary>
		void SetState(EOrderState state)
		{
			_state = state;

			KillCoolDownTimer();

			switch (state)
			{
				case EOrderState.Cancelled:
				case EOrderState.Waiting:

					_lockedLabel.Visible = false;
					_timerLabel.Visible = true;
					_icoClock.Visible = true;
					_icoLock.Visible = false;
					_carImage.Visible = false;
					_bgReadyNotSelected.Visible = false;
					ClearRewards();

					_bgLocked.Visible = false;
					_timeBar.Visible = true;
					_checkmark.Visible = false;
					// Ticks are attached only after KillCoolDownTimer above has detached them, so
					// at most one handler runs per card.
					StartCooldownTimer();
				break;
				case EOrderState.Ready:

					_lockedLabel.Visible = false;
					_timeBar.Visible = false;
					_icoLock.Visible = false;
					_timerLabel.Visible = false;
					_icoClock.Visible = false;
					_bgLocked.Visible = false;
					_carImage.Visible = true;

					Car car = _data.Character.Car;
					// With no car, the image keeps whatever path it had before.
					if (car != null)
					{
						_carImage.Img = car.ImagePreviewPath;
					}

					SetRewards();
					
					// Both the green background and the checkmark depend on the current inventory,
					// so they change only when SetState runs again.
					_bgReadyNotSelected.Visible = CanComplete();
					_checkmark.Visible = CanComplete();

					// Placement uses the image's size, so it is recomputed after a new image may
					// have been set.
					ScaleAndPlaceImage();
					break;
			}
		}

		void ClearRewards()
		{
			_rewardsContainer.RemoveAllChildren();
		}

		/// <summary>
		/// Rebuilds one GarageRewards per reward. Items stack downward, and each is 5 further left
		/// than the one before. With three rewards, X is 10, 5, 0 and Y is 0, h1, h1+h2.
		/// </summary>
		void SetRewards()
		{
			ClearRewards();

			float  yy = 0f;

			float xx = 10f;
			for (int i = 0; i < _data.Rewards.Count; i++)
			{
				GarageRewards garageItem = new GarageRewards();
				_rewardsContainer.AddChild(garageItem);
				garageItem.SetContent(_data.Rewards.ElementAt(i));
				garageItem.X = xx;
				garageItem.Y = yy;
				yy += garageItem.bounds.Height;
				xx -= 5;
			}

			_rewardsContainer.X = bounds.X + 30;
			// Bottom-aligns the stack with the bottom edge of bounds.
			_rewardsContainer.Y = bounds.Y + bounds.Height - _rewardsContainer.Height;
		}

		public void OnResize(float cardWidth)
		{
			_cardWidth = cardWidth;
			_carWidth = cardWidth + 25; ;
			// Redraws the hidden bounds rectangle at the new width and derives HitRect from it, so
			// clicks match the new size.
			bounds.Graphics.Clear();

			bounds.Graphics.BeginFill(0xbb162b);
			bounds.Graphics.DrawRect(0, 0, _cardWidth, GarageMenu.BOTTOM_DRAWER_HEIGHT);
			bounds.Graphics.EndFill();

			HitRect = bounds.GetBounds(this);

			_nineSliceWidth = _cardWidth + 65;

			_bg.Width = _nineSliceWidth;
			_bg.Y = -10;

			_bgReadyNotSelected.Width = _nineSliceWidth;
			_bgReadyNotSelected.Y = -10;

			_bgSelected.Width = _nineSliceWidth;
			_bgSelected.Y = -10;

			_bgLocked.Width = _nineSliceWidth;
			_bgLocked.Y = -10;

			// The time bar is 20 narrower than the backgrounds and inset by 10.
			_timeBar.Width = _nineSliceWidth - 20;
			_timeBar.X = 10;

			ScaleAndPlaceImage();

			// With the 90-wide checkmark, 63 of it sticks out past the right edge, and it rises 44
			// above the top.
			_checkmark.X = bounds.Width - _checkmark.Width * 0.3f;
			_checkmark.Y = bounds.Y - _checkmark.Height * 0.6f + 10;

			_icoClock.X = bounds.Width * 0.5f - _icoClock.Width * 0.5f + 24;
			_icoClock.Y = (bounds.Height - _icoClock.Height) / 2f - 30;

			_icoLock.X = bounds.X + bounds.Width * 0.5f - _icoLock.Width * 0.5f + 35;
			_icoLock.Y = bounds.Y + 45;

			_timerLabel.X = 20;
			_timerLabel.Y = bounds.Y + bounds.Height - _timerLabel.Height - 5;

			_lockedLabel.Width = _cardWidth;
			_lockedLabel.X = 30;
			_lockedLabel.Y = _icoLock.Y + _icoLock.Height + 10;

			// Repeated here because the lines above reset these widths and the time bar's X.
			if(_index == 0)
			{
				_progressMask.X = -70;
				_bg.X = -70;
				_bgLocked.X = -70;
				_bgSelected.X = -70;
				_bgReadyNotSelected.X = -70;
				_timeBar.X = -70;

				_bg.Width = _bgLocked.Width = _bgSelected.Width = _timeBar.Width = _bgReadyNotSelected.Width = _nineSliceWidth + 70;
			}

			if(_index == 8)
			{
				_bg.Width = _bgLocked.Width = _bgSelected.Width = _timeBar.Width = _bgReadyNotSelected.Width = _nineSliceWidth + 70;
			}
			
		}

		private void ScaleAndPlaceImage()
		{
			// Mirrors the car horizontally, then fits it to _carWidth. ScaleY copies the
			// horizontal scale, so the height follows the width.
			_carImage.ScaleX = -1;

			_carImage.Width = _carWidth;
			_carImage.ScaleY = _carImage.ScaleX;
			// Centred horizontally with a 50 offset to the right and raised 85 above vertical
			// centre.
			_carImage.X = bounds.Width * 0.5f - _carImage.Width * 0.5f + 50;
			_carImage.Y = (bounds.Height - _carImage.Height) / 2f - 85;
		}

		/// <summary>
		/// The order of AddChild sets the stacking, from bottom to top: backgrounds, time bar,
		/// mask, car, checkmark, icons, labels and rewards.
		/// </summary>
		private void Init()
		{
			bounds = new Sprite();
			bounds.Graphics.BeginFill(0xbb162b);
			bounds.Graphics.DrawRect(0, 0, _cardWidth, GarageMenu.BOTTOM_DRAWER_HEIGHT);
			bounds.Graphics.EndFill();
			// Never shown. It serves only as the layout reference and hit area.
			bounds.Alpha = 0.2f;
			bounds.Visible = false;

			AddChild(bounds);
			HitRect = bounds.GetBounds(this);
			
			_nineSliceWidth = _cardWidth + 63;

			_bg = new NineSliceSprite("Menus/assets/png/" + Assets.garage.bg_cars_not_selected,
				_nineSliceWidth, GarageMenu.BOTTOM_DRAWER_HEIGHT + 15, 0, 64, 0, 58);
			_bg.MouseEnabled = _bg.MouseChildren = false;
			_bg.Y = -10;
			base.AddChild(_bg);

			_bgReadyNotSelected = new NineSliceSprite("Menus/assets/png/" + Assets.garage.bg_cars_not_selected_ready, _nineSliceWidth, GarageMenu.BOTTOM_DRAWER_HEIGHT + 15, 0, 64, 0, 58);
			_bgReadyNotSelected.Name = "_bgReadyNotSelected";
			AddChild(_bgReadyNotSelected);
			_bgReadyNotSelected.Alpha = 0.85f;
			_bgReadyNotSelected.Y = -10;
			_bgReadyNotSelected.MouseEnabled = _bgReadyNotSelected.MouseChildren = false;
			_bgReadyNotSelected.Visible = false;

			_bgSelected = new NineSliceSprite("Menus/assets/png/" + Assets.garage.bg_cars_selected, _nineSliceWidth, GarageMenu.BOTTOM_DRAWER_HEIGHT + 15, 0, 64, 0, 58);
			AddChild(_bgSelected);
			_bgSelected.Y = -10;
			_bgSelected.MouseEnabled = _bgSelected.MouseChildren = false;
			_bgSelected.Visible = false;

			_bgLocked = new NineSliceSprite("Menus/assets/png/" + Assets.garage.bg_cars_locked, _nineSliceWidth, GarageMenu.BOTTOM_DRAWER_HEIGHT + 15, 0, 64, 0, 58);
			AddChild(_bgLocked);
			_bgLocked.Y = -10;
			_bgLocked.MouseEnabled = _bgLocked.MouseChildren = false;
			_bgLocked.Visible = false;

			_timeBar = new NineSliceSprite("Menus/assets/png/" + Assets.garage.gradient_in_progress, _nineSliceWidth - 20, GarageMenu.BOTTOM_DRAWER_HEIGHT, 0, 54, 0, 53);
			_timeBar.X = 10;
			_timeBar.MouseEnabled = false;
			_timeBar.MouseChildren = false;
			_timeBar.Visible = false;
			AddChild(_timeBar);
			
			_progressMask = new SkewedMask(_nineSliceWidth - 20, GarageMenu.BOTTOM_DRAWER_HEIGHT);
			AddChild(_progressMask);
			// The mask clips the time bar. UpdateTime widens the mask's ShapeWidth to reveal
			// progress.
			_timeBar.Mask = _progressMask;

			_carImage = new BitmapBase();
			_carImage.MouseEnabled = _carImage.MouseChildren = false;
			AddChild(_carImage);

			_checkmark = new BitmapBase();
			_checkmark.Img = Assets.common.checkmark;
			_checkmark.MouseEnabled = _checkmark.MouseChildren = false;
			_checkmark.Width = _checkmark.Height = 90;

			_checkmark.X = bounds.Width - _checkmark.Width * 0.3f;
			_checkmark.Y = bounds.Y - _checkmark.Height * 0.6f + 10;

			AddChild(_checkmark);
			_checkmark.Tint(0xB2F600, 1);

			// Clock icon
			_icoClock = new BitmapBase();
			_icoClock.Img = Assets.common.icn_timer;
			_icoClock.Width = 75;
			_icoClock.ScaleY= _icoClock.ScaleX;
			_icoClock.X = bounds.Width * 0.5f - _icoClock.Width * 0.5f + 24;
			_icoClock.Y = (bounds.Height - _icoClock.Height) / 2f - 30;
			_icoClock.MouseEnabled = _icoClock.MouseChildren = false;
			AddChild(_icoClock);

			// Lock icon
			_icoLock = new BitmapBase();
			_icoLock.Img = Assets.common.icon_lock;
			AddChild(_icoLock);
			_icoLock.MouseEnabled = _icoLock.MouseChildren = false;
			_icoLock.Tint(0x4D5053, 1);
			_icoLock.Width = 55;
			_icoLock.ScaleY = _icoLock.ScaleX;
			_icoLock.X = bounds.X + bounds.Width * 0.5f - _icoLock.Width * 0.5f + 35;
			_icoLock.Y = bounds.Y + 45;

			// Clock label
			_timerLabel = new Textfield();
			_timerLabel.Width = _cardWidth;
			_timerLabel.Height = 100;
			_timerLabel.X = 20;
			_timerLabel.Y = bounds.Y + bounds.Height - _timerLabel.Height - 5;
			_timerLabel.FontSize = 35;
			_timerLabel.FontName = "rajdhani_semibold";
			_timerLabel.TextColor = 0xFFFFFF;
			_timerLabel.Multiline = false;
			_timerLabel.AntiSpillType = AntiSpillType.None;
			_timerLabel.Align = TextFormatAlign.LEFT;
			_timerLabel.VAlign = TextFormatVAlign.CENTER;
			_timerLabel.MouseEnabled = false;
			base.AddChild(_timerLabel);

			// Lock label
			_lockedLabel = new TextBase();
			_lockedLabel.Name = "lockedLabel";
			_lockedLabel.Width = _cardWidth;
			_lockedLabel.FontName = "rajdhani_semibold";
			_lockedLabel.Multiline = false;
			_lockedLabel.AntiSpillType = AntiSpillType.None;
			_lockedLabel.Align = TextFormatAlign.LEFT;
			_lockedLabel.TextColor = 0x4D5053;
			_lockedLabel.Text = "00:00:00";
			_lockedLabel.FontSize = 35;
			_lockedLabel.MouseEnabled = false;
			base.AddChild(_lockedLabel);
			_lockedLabel.X = 30;
			_lockedLabel.Y = _icoLock.Y + _icoLock.Height + 10;

			// Rewards container
			_rewardsContainer = new Sprite();
			_rewardsContainer.MouseEnabled = _rewardsContainer.MouseChildren = false;
			base.AddChild(_rewardsContainer);


			// Created once and reused. Start and Kill only attach or detach the tick handler.
			_cooldownTimer = new Ixtarex.Engine.UI.Flash.Display.Timer(500);
		}

		Ixtarex.Engine.UI.Flash.Display.Timer _cooldownTimer;
		void StartCooldownTimer()
		{
			_cooldownTimer.Tick += OnTimerEvent;
			_cooldownTimer.Start();

			UpdateTime();
		}

		private void OnTimerEvent(object sender, EventArgs e)
		{
			UpdateTime();
		}

		/// <summary>
		/// Detaches the handler before stopping, so no pending tick updates the label after a state
		/// change. Detaching when nothing is attached has no effect.
		/// </summary>
		void KillCoolDownTimer()
		{
			_cooldownTimer.Tick -= OnTimerEvent;
			_cooldownTimer.Restart();
			_cooldownTimer.Stop();
		}

		/// <summary>
		/// Remaining time is EndTime minus server time. An invalid EndTime shows zeros and leaves
		/// the mask as it is.
		/// </summary>
		void UpdateTime()
		{
			TimeSpan timeSpan = _data.EndTime - ServerTime.Now;

			if (!_data.EndTime.IsValid())
			{
				_timerLabel.Text = "00:00:00";
				return;
			}

			if (timeSpan.TotalSeconds > 0)
			{
				// The full wait is the owner's delay after cancellation or after claim, depending
				// on how the order ended.
				double dur = (_data.WasCancelled ? _data.Owner.OrderDelayAfterCancellation : _data.Owner.OrderDelayAfterClaim).TotalMilliseconds;

				float elapsedTime = (float)dur - (float)timeSpan.TotalMilliseconds;

				float maxWidth = bounds.Width;

				// These positions use the widened background width so the bar fills the wider
				// card.
				if(_index == 0 || _index == 8)
				{
					maxWidth = _nineSliceWidth + 70;
				}

				// Fraction elapsed. For example, a 60000 ms delay with 15000 ms left gives
				// 45000/60000 = 0.75 of maxWidth.
				float newX = (elapsedTime / (float)dur);

				_progressMask.ShapeWidth = maxWidth * newX;
				_timerLabel.Text = TextUtilities.LocalizedFormatTime(timeSpan);
			}
			else
			{
				// When time runs out, the label shows zeros but the mask keeps its last width
				// until the state changes.
				_timerLabel.Text = "00:00:00";
			}
		}

		private void OnRemoved(object sender, EventArgs e)
		{
			KillCoolDownTimer();
		}
	}
}
