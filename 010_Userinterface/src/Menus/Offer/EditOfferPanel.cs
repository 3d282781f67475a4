/*
 * Builds a market panel where the player picks how many of a token to sell and at what price, then
 * either posts a market offer or, in clan mode, sends a clan token request. Init builds every
 * child once and leaves the panel empty and non-interactive. SetContent then sizes the steppers
 * from the chosen token and shows either the advertise toggle or a cooldown countdown. Changing
 * the token quantity recomputes the price bounds, and the create button reads both steppers and
 * reports through PostOffer. A repeating timer refreshes the countdown while the panel is on
 * stage, and stops when the panel leaves the stage or the countdown reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EngineOnline.Engine;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace UserInterface.Menus.Offer
{
	public class EditOfferPanel : ContainerControl, IFastAccess
	{
		/// <summary>
		/// Invoked with a filled Offer in market mode and with null after a clan request, so
		/// handlers must accept null.
		/// </summary>
		public delegate void OnPostOffer(UserInterface.Bridges.Market.Offer offer);

		public OnPostOffer PostOffer;

		/// <summary>
		/// Invisible filled rectangle 660 wide and as tall as the constructor height; it gives the
		/// panel a fixed layout box that most X positions and the create button's Y are computed
		/// from.
		/// </summary>
		public Sprite bounds;

		private UserInterface.Controls.BitmapBase _bg;

		/// <summary>
		/// Stays null until the first SetContent in clan mode, then is reused; later calls only
		/// swap its image and reposition it.
		/// </summary>
		private UserInterface.Controls.BitmapBase _selectedTokenImgForClan;

		private Sprite _emptyInfoContainer;

		private Sprite _editOfferContainer;

		private TokenStepper _tokenStepper;

		private PriceStepper _priceStepper;

		private UserInterface.Controls.TextBase _labelEmpty;

		private UserInterface.Widgets.FancyButton _createOfferButton;

		private UserInterface.Controls.TextBase _textCooldown;

		private UserInterface.Widgets.Toggle _advertiseToggle;

		private Sprite _adCooldownContainer;

		private UserInterface.Widgets.FancyButton _skipButton;

		private UserInterface.Widgets.TextWithIcon _payAmount;

		private Ixtarex.Engine.UI.Flash.Text.Textfield _free;

		/// <summary>
		/// Repeats at the interval given in Init; OnTick is subscribed only between
		/// StartCooldownTimer and StopCooldownTimer.
		/// </summary>
		private Timer _cooldowntimer;

		/// <summary>
		/// Null until SetContent, yet SetPriceMinMax and OnCreateOffer dereference it, so content
		/// must be set before the steppers or button are used.
		/// </summary>
		private UserInterface.Menus.Inventory.TokenAmount _data;

		private float _height;

		private UserInterface.Bridges.MarketBridge _marketBridge;

		/// <summary>
		/// Set only by SetForClan; SetContent, UpdateTimerText, AlignAssets and OnCreateOffer
		/// branch on it.
		/// </summary>
		private bool _isForClan;

		/// <summary>
		/// Built lazily under the type lock in GetEditOfferPanelFastToken, mapping each field name
		/// to the numbers used by the fast accessors.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public EditOfferPanel(float height)
		{
			// Must be stored before Init, which sizes bounds and the background from it.
			_height = height;
			Init();
			// Leaving the stage stops the countdown so a detached panel stops polling the market
			// bridge.
			base.RemovedFromStage += Destroy;
		}

		private void Destroy(object sender, EventArgs e)
		{
			StopCooldownTimer();
		}

		public void SetContent(UserInterface.Menus.Inventory.TokenAmount token, UserInterface.Bridges.MarketBridge market)
		{
			_marketBridge = market;
			// Re-enables the input that SetEmpty switched off.
			MouseChildren = base.MouseEnabled = true;
			_data = token;
			if (!_isForClan)
			{
				// Math.Max keeps the cap at least 1 even if the config value is zero or negative.
				int maxPerOffer = Math.Max(1, Game.Data.Economy.Market.MarketConfig.MaxTokensPerOffer);
				// The stepper cap is the smaller of owned amount and per-offer cap: owning 7 with
				// a cap of 20 gives 7, owning 50 gives 20.
				if (token.amount < maxPerOffer)
				{
					_tokenStepper.MaxQuantity = token.amount;
				}
				else
				{
					_tokenStepper.MaxQuantity = maxPerOffer;
				}
				// Starts at half the owned amount, kept within 1 and the cap: owning 7 starts at
				// 3, owning 50 starts at 20 (25 clamped), owning 1 starts at 1 (1/2 is 0, raised
				// to 1).
				_tokenStepper.CurrentQuantity = Math.Min(maxPerOffer, Math.Max(1, token.amount / 2));
			}
			else
			{
				// Token types not listed keep a cap of 0, which also makes the starting quantity
				// 0.
				int maxQuantity = 0;
				switch (token.token.Type)
				{
				case Game.Data.Token.EType.Currency:
					maxQuantity = 10;
					break;
				case Game.Data.Token.EType.Worker:
					maxQuantity = 8;
					break;
				case Game.Data.Token.EType.Bonus:
					maxQuantity = 5;
					break;
				case Game.Data.Token.EType.TimeInstant_Quest:
					maxQuantity = 3;
					break;
				}
				_tokenStepper.MaxQuantity = maxQuantity;
				// Integer halving: Currency starts at 5, Worker at 4, Bonus at 2,
				// TimeInstant_Quest at 1.
				_tokenStepper.CurrentQuantity = maxQuantity / 2;
				if (_selectedTokenImgForClan == null)
				{
					_selectedTokenImgForClan = new UserInterface.Controls.BitmapBase();
					_editOfferContainer.AddChild(_selectedTokenImgForClan);
				}
				_selectedTokenImgForClan.Img = token.token.ProductionWheelIcon;
				// Bonus icons take 80% of the layout width, all others 50%; copying ScaleX into
				// ScaleY keeps the aspect ratio.
				_selectedTokenImgForClan.Width = ((token.token.Type != Game.Data.Token.EType.Bonus) ? (bounds.Width * 0.5f) : (bounds.Width * 0.8f));
				_selectedTokenImgForClan.ScaleY = _selectedTokenImgForClan.ScaleX;
				_selectedTokenImgForClan.X = bounds.Width * 0.5f - _selectedTokenImgForClan.Width * 0.5f + 67f;
				// Placed 50 units above the token stepper, whose clan position AlignAssets has
				// already put just above the create button.
				_selectedTokenImgForClan.Y = _tokenStepper.Y - (_selectedTokenImgForClan.Height + 50f);
			}
			// SetPriceMinMax reads the stepper quantity set above, so the steppers must be filled
			// before it runs.
			_tokenStepper.SetContent(_data.token);
			SetPriceMinMax();
			// A positive wait shows the countdown (hidden in clan mode) instead of the toggle;
			// otherwise the toggle is shown outside clan mode and switched on by default.
			if (_marketBridge.GetTimeUntilFreeAdvertise() > 0)
			{
				UpdateTimerText(market.GetTimeUntilFreeAdvertise());
				StartCooldownTimer();
				_adCooldownContainer.Visible = !_isForClan;
				_advertiseToggle.Visible = false;
			}
			else
			{
				_adCooldownContainer.Visible = false;
				_advertiseToggle.Visible = !_isForClan;
				_advertiseToggle.isOn = true;
			}
		}

		/// <summary>
		/// Lets outside code redraw the countdown at once; a zero result also swaps back to the
		/// toggle and stops the timer.
		/// </summary>
		public void RefreshAdTimer()
		{
			UpdateTimerText(_marketBridge.GetTimeUntilFreeAdvertise());
		}

		private void StopCooldownTimer()
		{
			// Removing one OnTick subscription balances the one added by StartCooldownTimer;
			// Restart before Stop leaves the timer reset and halted.
			_cooldowntimer.Tick -= OnTick;
			_cooldowntimer.Restart();
			_cooldowntimer.Stop();
		}

		private void StartCooldownTimer()
		{
			_cooldowntimer.Tick += OnTick;
			_cooldowntimer.Start();
		}

		private void OnTick(object sender, EventArgs e)
		{
			// A missing stage means the panel is detached, so the timer is stopped instead of
			// touching UI that is not shown.
			if (base.Stage == null)
			{
				StopCooldownTimer();
			}
			else
			{
				UpdateTimerText(_marketBridge.GetTimeUntilFreeAdvertise());
			}
		}

		private void UpdateTimerText(int timeUntilFreeAdd)
		{
			// At zero the toggle returns (outside clan mode), any InsufficientResourcesPopup in
			// the normal or overlay slot is closed, and polling stops.
			if (timeUntilFreeAdd == 0)
			{
				_adCooldownContainer.Visible = false;
				_advertiseToggle.Visible = !_isForClan;
				if (base.Stage != null)
				{
					UserInterface.Managers.PopupManager popupManager = UserInterface.Utilities.DisplayObjectUtilities.GetRoot(base.Stage).PopupManager;
					if (popupManager.CurrentPopup != null && popupManager.CurrentPopup is UserInterface.Popups.InsufficientResourcesPopup)
					{
						popupManager.CurrentPopup.Hide();
					}
					if (popupManager.CurrentOverlayPopup != null && popupManager.CurrentOverlayPopup is UserInterface.Popups.InsufficientResourcesPopup)
					{
						popupManager.CurrentOverlayPopup.Hide();
					}
				}
				StopCooldownTimer();
			}
			else if (timeUntilFreeAdd >= 60)
			{
				// Splits seconds into minutes and remainder: 125 gives arguments 2 and 5.
				_textCooldown.Text = Game.Utils.LocStringExtensions.LocString("menu.FREE_ADD_IN_MIN", new object[] { timeUntilFreeAdd / 60, timeUntilFreeAdd % 60 });
			}
			else
			{
				// Values below 60, including any negative value, use the seconds-only string
				// unchanged.
				_textCooldown.Text = Game.Utils.LocStringExtensions.LocString("menu.FREE_ADD_IN_SEC", new object[] { timeUntilFreeAdd });
			}
		}

		/// <summary>
		/// Both bounds scale with the chosen quantity; with MaxSellPrice 15 and quantity 4, the max
		/// is 60 and the start is 4 × Ceiling(7.5) = 32, because the half price is rounded up per
		/// unit before multiplying.
		/// </summary>
		private void SetPriceMinMax()
		{
			_priceStepper.MinQuantity = 1;
			_priceStepper.MaxQuantity = (int)((float)_tokenStepper.CurrentQuantity * _data.token.MaxSellPrice);
			_priceStepper.CurrentQuantity = (int)((float)_tokenStepper.CurrentQuantity * Math.Ceiling(_data.token.MaxSellPrice * 0.5f));
		}

		/// <summary>
		/// Hooked to the token stepper's ValueChange, so every quantity change resets the price
		/// stepper's bounds and current value.
		/// </summary>
		private void OnTokenAmountChange()
		{
			SetPriceMinMax();
		}

		private void Init()
		{
			// Created before anything can call Start or Stop on it, including Destroy.
			_cooldowntimer = new Timer(500L);
			bounds = new Sprite();
			// The fill gives the sprite real dimensions even though it is hidden; bounds.Width is
			// read right after for widths and positions.
			bounds.Graphics.BeginFill(0u);
			bounds.Graphics.DrawRect(0f, 0f, 660f, _height);
			bounds.Graphics.EndFill();
			bounds.Visible = false;
			AddChild(bounds);
			_bg = new UserInterface.Controls.BitmapBase(UserInterface.Assets.market.bg_edit_right);
			_bg.Height = _height + 5f;
			_bg.Y = -5f;
			_bg.X = 5f;
			// Height is set first, then ScaleX copies ScaleY so the background scales uniformly;
			// AnchorBounds is taken from the scaled size.
			_bg.ScaleX = _bg.ScaleY;
			AddChild(_bg);
			base.AnchorBounds = new Rectangle(0f, 0f, _bg.Width, _bg.Height);
			_emptyInfoContainer = new Sprite();
			AddChild(_emptyInfoContainer);
			_labelEmpty = new UserInterface.Controls.TextBase();
			_labelEmpty.Name = "_labelEmpty";
			_labelEmpty.Width = bounds.Width;
			_labelEmpty.FontName = "rajdhani_semibold";
			_labelEmpty.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center;
			_labelEmpty.Text = Game.Utils.LocStringExtensions.LocString("menu.STORAGE_EMPTY", false);
			_labelEmpty.FontSize = 35;
			_emptyInfoContainer.AddChild(_labelEmpty);
			// The empty-state label is built but hidden here, and Visible is not set back to true
			// anywhere in this class.
			_emptyInfoContainer.Visible = false;
			_editOfferContainer = new Sprite();
			AddChild(_editOfferContainer);
			_createOfferButton = UserInterface.Utilities.MenuUtils.CreateNineSliceButton(465f, 95f, "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_green, Game.Utils.LocStringExtensions.LocString("menu.CREATE_A_DEAL_CAPS", false), 40, 3814706u, Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center);
			_createOfferButton.Name = "CreateOfferButton";
			_createOfferButton.onClick += OnCreateOffer;
			_editOfferContainer.AddChild(_createOfferButton);
			_tokenStepper = new TokenStepper(480f);
			_tokenStepper.ValueChange += OnTokenAmountChange;
			_editOfferContainer.AddChild(_tokenStepper);
			_priceStepper = new PriceStepper(520f);
			_editOfferContainer.AddChild(_priceStepper);
			// The fourth positional argument is pressed: these build the selected, unselected and
			// pressed looks, with the pressed look passed for both of the last two Toggle slots.
			ContainerControl state = CreateAdvertiseToggleState(450f, 70f, UserInterface.Assets.market.icon_advertized, false, selected: true);
			ContainerControl upState = CreateAdvertiseToggleState(450f, 70f, UserInterface.Assets.market.icon_advertized, false, selected: false);
			ContainerControl containerControl = CreateAdvertiseToggleState(450f, 70f, UserInterface.Assets.market.icon_advertized, pressed: true, selected: false);
			_advertiseToggle = new UserInterface.Widgets.Toggle(450f, 70f, state, upState, containerControl, containerControl);
			_advertiseToggle.Name = "AdvertiseToggle";
			_editOfferContainer.AddChild(_advertiseToggle);
			_adCooldownContainer = new Sprite();
			_editOfferContainer.AddChild(_adCooldownContainer);
			_textCooldown = new UserInterface.Controls.TextBase();
			_textCooldown.Name = "_textCooldown";
			_textCooldown.Width = bounds.Width;
			_textCooldown.FontName = "rajdhani_semibold";
			_textCooldown.FontSize = 40;
			_textCooldown.TextColor = 12120575u;
			_textCooldown.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center;
			_textCooldown.Text = "//Ad available in :";
			_adCooldownContainer.AddChild(_textCooldown);
			// The helper returns the cost label and free label through out parameters, filling
			// _payAmount and _free.
			_skipButton = UserInterface.Utilities.MenuUtils.CreateSkipButton(275f, 100f, out _payAmount, out _free);
			_skipButton.Name = "SkipButton";
			_skipButton.onClick += Skip;
			_adCooldownContainer.AddChild(_skipButton);
			_skipButton.X = bounds.Width * 0.5f - _skipButton.Width * 0.5f;
			// Sits directly under the countdown text by offsetting with the text's measured
			// height.
			_skipButton.Y = _textCooldown.Y + _textCooldown.TextHeight;
			_payAmount.SetText(Game.Components.Market.MarketComponent.ADVERTISE_COST.ToString());
			// Layout runs only after every child exists, and SetEmpty last so the panel starts
			// disabled until SetContent.
			AlignAssets();
			SetEmpty();
		}

		/// <summary>
		/// Builds one visual state of the advertise toggle: a translucent skewed background,
		/// darkened when pressed, a checkmark box with a checkmark only when selected, the icon at
		/// the left and the localized label.
		/// </summary>
		private ContainerControl CreateAdvertiseToggleState(float width, float height, string icon, bool pressed, bool selected)
		{
			ContainerControl containerControl = new ContainerControl();
			containerControl.AnchorBounds = new Rectangle(0f, 0f, width, height);
			Ixtarex.Engine.UI.Sprites.NineSliceSprite nineSliceSprite = new Ixtarex.Engine.UI.Sprites.NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.common.img_skewed_small, width, height, 0f, 17f, 0f, 17f);
			nineSliceSprite.Alpha = 0.75f;
			if (pressed)
			{
				UserInterface.Utilities.Colorize.Tint(nineSliceSprite, 0u, 20);
			}
			containerControl.AddChild(nineSliceSprite);
			UserInterface.Controls.BitmapBase checkmarkBg = new UserInterface.Controls.BitmapBase(UserInterface.Assets.common.bg_checkmark);
			checkmarkBg.X = width - checkmarkBg.Width - 25f;
			checkmarkBg.Y = nineSliceSprite.Height * 0.5f - checkmarkBg.Height * 0.5f;
			containerControl.AddChild(checkmarkBg);
			if (selected)
			{
				UserInterface.Controls.BitmapBase checkmark = new UserInterface.Controls.BitmapBase(UserInterface.Assets.common.checkmark);
				// The checkmark is forced to 90×90 and raised 15 units above the top, centred over
				// its box.
				checkmark.Height = (checkmark.Width = 90f);
				checkmark.X = checkmarkBg.X + checkmarkBg.Width * 0.5f - checkmark.Width * 0.5f;
				checkmark.Y = -15f;
				containerControl.AddChild(checkmark);
			}
			UserInterface.Controls.BitmapBase iconImg = new UserInterface.Controls.BitmapBase(icon);
			iconImg.Width = (iconImg.Height = 60f);
			iconImg.X = 30f;
			iconImg.Y = 10f;
			containerControl.AddChild(iconImg);
			Ixtarex.Engine.UI.Flash.Text.Textfield textField = new Ixtarex.Engine.UI.Flash.Text.Textfield();
			textField.Width = width - 20f;
			textField.Height = height;
			textField.FontName = "rajdhani_semibold";
			textField.TextColor = 12120575u;
			textField.Filters = UserInterface.Config.TextColors.BlueShadow;
			textField.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center;
			textField.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Middle;
			textField.FontSize = 40;
			textField.Text = Game.Utils.LocStringExtensions.LocString("menu.ADVERTISE_CAPS", false);
			containerControl.AddChild(textField);
			textField.X = 20f;
			return containerControl;
		}

		public void SetEmpty()
		{
			// Disables input on the panel and its children until SetContent turns it back on.
			MouseChildren = (base.MouseEnabled = false);
			_adCooldownContainer.Visible = false;
			_advertiseToggle.Visible = false;
			_tokenStepper.SetEmpty();
			_priceStepper.SetEmpty();
		}

		/// <summary>
		/// Switches the panel to clan-request mode: the price stepper and toggle stay hidden, the
		/// button is relabelled if it has a label, and the token stepper moves down next to the
		/// button.
		/// </summary>
		public void SetForClan()
		{
			_isForClan = true;
			_advertiseToggle.Visible = false;
			_priceStepper.Visible = false;
			if (_createOfferButton.Label != null)
			{
				_createOfferButton.Label.StringID = "menu.SEND_REQUEST_BUTTON";
			}
			AlignAssets();
		}

		private void Skip()
		{
			// Only asks the bridge; the panel picks up the new remaining time on the next tick or
			// RefreshAdTimer call.
			_marketBridge.SkipAddTimer();
		}

		private void OnCreateOffer()
		{
			if (!_isForClan)
			{
				// The advertise flag comes from the toggle's isOn state even when the toggle is
				// hidden during a cooldown.
				UserInterface.Bridges.Market.Offer offer = new UserInterface.Bridges.Market.Offer(_data.token.Id, _tokenStepper.CurrentQuantity, _priceStepper.CurrentQuantity, _advertiseToggle.isOn);
				PostOffer?.Invoke(offer);
			}
			else
			{
				// Looks up the social component for the logged-in user's FedId and sends the
				// request with the stepper quantity; no price is involved.
				Game.Social.GameSocialComponent socialComponent = UserInterface.Utilities.PlayerUtils.Root?.Stage.World.GetSocial().GetUserComponent<Game.Social.GameSocialComponent>(base.Stage.World.GetAuthentication().FedId);
				socialComponent.RequestClanToken(_data.token, _tokenStepper.CurrentQuantity);
				PostOffer?.Invoke(null);
			}
		}

		/// <summary>
		/// Centres each widget on the layout box with fixed offsets and chains them vertically:
		/// price stepper overlaps the token stepper by 55, the toggle sits 30 below the price
		/// stepper and the cooldown block starts 30 above its bottom.
		/// </summary>
		private void AlignAssets()
		{
			_createOfferButton.X = bounds.X + bounds.Width * 0.5f - _createOfferButton.Width * 0.5f + 50f;
			_createOfferButton.Y = bounds.Y + bounds.Height - _createOfferButton.Height - 35f;
			_tokenStepper.X = bounds.Width * 0.5f - _tokenStepper.Width * 0.5f + 67.5f;
			_tokenStepper.Y = 25f;
			_priceStepper.X = bounds.Width * 0.5f - _priceStepper.Width * 0.5f + 50f;
			_priceStepper.Y = _tokenStepper.Y + _tokenStepper.Height - 55f;
			_advertiseToggle.X = bounds.Width * 0.5f - _advertiseToggle.AnchorBounds.Width * 0.5f + 60f;
			_advertiseToggle.Y = _priceStepper.Y + _priceStepper.Height + 30f;
			_adCooldownContainer.X = 45f;
			_adCooldownContainer.Y = _priceStepper.Y + _priceStepper.Height - 30f;
			if (_isForClan)
			{
				// In clan mode this overrides the Y set earlier so the token stepper rests
				// directly on top of the create button.
				_tokenStepper.Y = _createOfferButton.Y - _tokenStepper.Height;
			}
		}

		/// <summary>
		/// Level 0 refers to this class's own fields, and a higher level is passed to the base
		/// class with the level reduced by one. Token numbers match the map in GetEditOfferPanelFastToken, and an unknown
		/// token throws.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}
			switch (token)
			{
			case 1:
				PostOffer = (OnPostOffer)value;
				break;
			case 2:
				bounds = (Sprite)value;
				break;
			case 3:
				_bg = (UserInterface.Controls.BitmapBase)value;
				break;
			case 4:
				_selectedTokenImgForClan = (UserInterface.Controls.BitmapBase)value;
				break;
			case 5:
				_emptyInfoContainer = (Sprite)value;
				break;
			case 6:
				_editOfferContainer = (Sprite)value;
				break;
			case 7:
				_tokenStepper = (TokenStepper)value;
				break;
			case 8:
				_priceStepper = (PriceStepper)value;
				break;
			case 9:
				_labelEmpty = (UserInterface.Controls.TextBase)value;
				break;
			case 10:
				_createOfferButton = (UserInterface.Widgets.FancyButton)value;
				break;
			case 11:
				_textCooldown = (UserInterface.Controls.TextBase)value;
				break;
			case 12:
				_advertiseToggle = (UserInterface.Widgets.Toggle)value;
				break;
			case 13:
				_adCooldownContainer = (Sprite)value;
				break;
			case 14:
				_skipButton = (UserInterface.Widgets.FancyButton)value;
				break;
			case 15:
				_payAmount = (UserInterface.Widgets.TextWithIcon)value;
				break;
			case 16:
				_free = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
				break;
			case 17:
				_cooldowntimer = (Timer)value;
				break;
			case 18:
				_data = (UserInterface.Menus.Inventory.TokenAmount)value;
				break;
			case 19:
				// Unboxing with a float cast requires a boxed float; a boxed double or int would
				// throw InvalidCastException.
				_height = (float)value;
				break;
			case 20:
				_marketBridge = (UserInterface.Bridges.MarketBridge)value;
				break;
			case 21:
				_isForClan = (bool)value;
				break;
			default:
				throw new Ixtarex.Aspects.FastAccessException(token);
			}
		}

		/// <summary>
		/// Mirrors SetFastValue with the same numbers; value-type fields such as _height and
		/// _isForClan come back boxed.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				return base.GetFastValueAtLevel(token, level - 1);
			}
			switch (token)
			{
			case 1:
				return PostOffer;
			case 2:
				return bounds;
			case 3:
				return _bg;
			case 4:
				return _selectedTokenImgForClan;
			case 5:
				return _emptyInfoContainer;
			case 6:
				return _editOfferContainer;
			case 7:
				return _tokenStepper;
			case 8:
				return _priceStepper;
			case 9:
				return _labelEmpty;
			case 10:
				return _createOfferButton;
			case 11:
				return _textCooldown;
			case 12:
				return _advertiseToggle;
			case 13:
				return _adCooldownContainer;
			case 14:
				return _skipButton;
			case 15:
				return _payAmount;
			case 16:
				return _free;
			case 17:
				return _cooldowntimer;
			case 18:
				return _data;
			case 19:
				return _height;
			case 20:
				return _marketBridge;
			case 21:
				return _isForClan;
			default:
				throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Synchronized on a static method locks the type, so concurrent first calls build the map
		/// only once.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetEditOfferPanelFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(21)
				{
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "PostOffer")] = 1,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "bounds")] = 2,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_bg")] = 3,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_selectedTokenImgForClan")] = 4,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_emptyInfoContainer")] = 5,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_editOfferContainer")] = 6,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_tokenStepper")] = 7,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_priceStepper")] = 8,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_labelEmpty")] = 9,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_createOfferButton")] = 10,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_textCooldown")] = 11,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_advertiseToggle")] = 12,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_adCooldownContainer")] = 13,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_skipButton")] = 14,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_payAmount")] = 15,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_free")] = 16,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_cooldowntimer")] = 17,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_data")] = 18,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_height")] = 19,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_marketBridge")] = 20,
					[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Offer.EditOfferPanel", "_isForClan")] = 21
				};
			}
			// A field of this class yields its number with the level in the bits from 24 up (for
			// example _tokenStepper at level 2 gives 7 | 2<<24 = 33554439); unknown names are
			// passed to ContainerControl with the level raised by one.
			return (!__FastAccessMap.TryGetValue(fastTokenKey, out var value)) ? ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1) : (value | (level << 24));
		}
	}
}
