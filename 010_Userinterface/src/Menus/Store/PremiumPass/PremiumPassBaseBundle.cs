//===================================================================
// THIS IS GENERATED FILE BY UI DESIGNER PLEASE DON'T MODIFY IT
//===================================================================
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using Sprites = Ixtarex.Engine.UI.Sprites;
using Input = Ixtarex.Engine.UI.Input;
using System.Collections.Generic;
using Game.Data.Misc;
using UserInterface.Controls;
using UserInterface.Popups.IAPBundlePopup.Component;
using Game.Components.PlayerProfile;
using Ixtarex.Logs;
using Game.Components.CRM;
using UserInterface.Utilities;
using UserInterface;
using UserInterface.Menus.Store.PremiumPass;
using UserInterface.Widgets;
using Ixtarex.Engine.UI.Flash.Filters;
using System.Linq;
using Game;
using Game.Data;
using Game.Utils;
using Newtonsoft.Json;
using Game.Components;
using TextWithIcon = UserInterface.Widgets.TextWithIcon;

namespace UserInterface.Menus.Store.PremiumPass
{
	/// <summary>
	/// A store card for one premium-pass bundle whose layout comes from a UI template. A caller
	/// fills it through SetContent, either directly or via the calendar overload, which reads the
	/// first reward calendar and the player's purchase state and then delegates. SetStrokeAndLayout
	/// picks the border and label style, and for an owned pass it switches to the sold state.
	/// Advance then refreshes the offer timer every frame and counts down to the next calendar
	/// reward. Buy and info taps are wired when the card is added to the stage, unwired when it is
	/// removed, and forwarded to the callbacks handed in with the content.
	/// </summary>
	[UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\Store\\PremiumPass\\PremiumPassBaseBundle.cs", "", 26)]
	[UIAsset("Menus/UITemplates/iap/premium_pass_bundles/premium_pass_bundle_base_template.ui")]
	internal class PremiumPassBaseBundle : ContainerControl
	{
		protected Action<GameItemData> _onBuy;
		protected Action<GameBundleItemData> _onInfo;
		/// <summary>
		/// Set from the isAlreadyPurchased argument of the main SetContent, and decides which
		/// branch SetStrokeAndLayout takes.
		/// </summary>
		protected bool _isAlreadyBought = false;
		private int _remainingDays;
		/// <summary>
		/// Set only by SetSoldState; once true, InitCountdownTimer and Advance also drive the
		/// next-reward countdown.
		/// </summary>
		private bool _isSoldState = false;
		private GameBundleItemData _data;
		/// <summary>
		/// Static, so every card shares one value, captured when the type is first initialized.
		/// </summary>
		private static DateTime _loginTime = ServerTime.Now;
		private RewardCalendar _calendar;
		private GameRewardCalendarComponent _calendarsRewards;
		private Dictionary<string, GameRewardCalendarComponent.CalendarReward> _rewards;
		private string _calendarID;
		protected string _calendarImg;
		/// <summary>
		/// Time left until the next calendar reward; InitCountdownTimer fills it and Advance
		/// subtracts each frame's delta.
		/// </summary>
		private TimeSpan _countDownTime;
		/// <summary>
		/// Set only by the calendar overload of SetContent and exposed through IsAlreadyPuchased;
		/// separate from _isAlreadyBought.
		/// </summary>
		private bool _isAlreadyPurchased;
		/// <summary>
		/// Template parts are looked up by child name on every access rather than cached. The `as`
		/// cast yields null when a child is missing or has another type, and nested parts such as
		/// _bg go through their parent container first.
		/// </summary>
		protected ContainerControl _bgContainer
		{
			get
			{
				return GetChildByName("BgContainer") as ContainerControl;
			}
		}

		protected BitmapBase _bg
		{
			get
			{
				return _bgContainer.GetChildByName("Bg") as BitmapBase;
			}
		}

		protected BitmapBase _topRightBoxBg
		{
			get
			{
				return _bgContainer.GetChildByName("TopRightBoxBg") as BitmapBase;
			}
		}

		protected ContainerControl _tokensContainer
		{
			get
			{
				return GetChildByName("TokensContainer") as ContainerControl;
			}
		}

		protected ContainerControl _topRightInfosContainer
		{
			get
			{
				return GetChildByName("TopRightBoxInfosContainer") as ContainerControl;
			}
		}

		protected BitmapBase _checkmark
		{
			get
			{
				return _topRightInfosContainer.GetChildByName("Checkmark") as BitmapBase;
			}
		}

		protected ContainerControl _daysContainer
		{
			get
			{
				return _topRightInfosContainer.GetChildByName("DaysContainer") as ContainerControl;
			}
		}

		protected TextBase _daysValueLabel
		{
			get
			{
				return _daysContainer.GetChildByName("DaysValueLabel") as TextBase;
			}
		}

		protected ContainerControl _priceContainer
		{
			get
			{
				return GetChildByName("PriceContainer") as ContainerControl;
			}
		}

		protected IAPButton _buyButton
		{
			get
			{
				return _priceContainer.GetChildByName("BuyButton") as IAPButton;
			}
		}

		protected ContainerControl _countDownContainer
		{
			get
			{
				return GetChildByName("CountDownContainer") as ContainerControl;
			}
		}

		protected TextWithIcon _countDownValue
		{
			get
			{
				return _countDownContainer.GetChildByName("CountDownValue") as TextWithIcon;
			}
		}

		protected TextBase _countDownDaysLabel
		{
			get
			{
				return _countDownContainer.GetChildByName("CountDownDaysLabel") as TextBase;
			}
		}

		protected IAPButton _infoButton
		{
			get
			{
				return GetChildByName("InfoButton") as IAPButton;
			}
		}

		protected ContainerControl _stateDisplayContainer
		{
			get
			{
				return GetChildByName("BundleStateDisplayContainer") as ContainerControl;
			}
		}

		protected Sprites.NineSliceSprite _stateDisplayStroke
		{
			get
			{
				return _stateDisplayContainer.GetChildByName("Stroke") as Sprites.NineSliceSprite;
			}
		}

		protected Sprites.NineSliceSprite _stateDisplayLabelBg
		{
			get
			{
				return _stateDisplayContainer.GetChildByName("LabelBg") as Sprites.NineSliceSprite;
			}
		}

		protected TextBase _stateDisplayLabel
		{
			get
			{
				return _stateDisplayContainer.GetChildByName("Label") as TextBase;
			}
		}

		protected ContainerControl _titleContainer
		{
			get
			{
				return GetChildByName("TitleContainer") as ContainerControl;
			}
		}

		protected TextBase _titleLabel
		{
			get
			{
				return _titleContainer.GetChildByName("TitleLabel") as TextBase;
			}
		}

		protected ContainerControl _remainingTimeContainer
		{
			get
			{
				return _titleContainer.GetChildByName("RemainingTimeContainer") as ContainerControl;
			}
		}

		protected TextBase _remainigTimeLabel
		{
			get
			{
				return _remainingTimeContainer.GetChildByName("RemainigTimeLabel") as TextBase;
			}
		}

		protected IAPRebateBox _promotionBox
		{
			get
			{
				return GetChildByName("IAPRebateBox") as IAPRebateBox;
			}
		}

		public bool IsAlreadyPuchased
		{
			get
			{
				return _isAlreadyPurchased;
			}
		}

		/// <summary>
		/// Returns whichever is later, the stored time or the current server time. For example, a
		/// stored time five minutes ahead is returned as is, while any stored time already passed
		/// yields the current time.
		/// </summary>
		private static DateTime LoginTime
		{
			get
			{
				return _loginTime <= Game.Utils.ServerTime.Now ? Game.Utils.ServerTime.Now : _loginTime;
			}

			set
			{
				_loginTime = value;
			}
		}

		/// <summary>
		/// Adapts the card for display inside an offer popup: applies the default tint, hides the
		/// state label, drops the promotion box and hides the buy button.
		/// </summary>
		internal void IsInOfferPopup()
		{
			Colorize.Tint(_stateDisplayStroke, 0xD3FE, 100);
			Colorize.Tint(_stateDisplayLabelBg, 0xD3FE, 100);
			_stateDisplayLabel.Visible = _stateDisplayLabelBg.Visible = false;
			RemoveChild(_promotionBox);
			_buyButton.Visible = false;
		}

		public GameItemData Data
		{
			get
			{
				return _data;
			}
		}

		/// <summary>
		/// A pivot of 0.5,0.5 centres the card on its position; button handlers are attached only
		/// once the card reaches the stage.
		/// </summary>
		public PremiumPassBaseBundle()
		{
			NormalizedPivot = new Vector2(0.5f, 0.5f);
			AddedToStage += OnAddedToStage;
			RemovedFromStage += OnDestroy;
		}

		/// <summary>
		/// A GameItemData that is not a GameBundleItemData leaves _data null.
		/// </summary>
		public virtual void SetContent(GameItemData data)
		{
			_data = data as GameBundleItemData;
		}

		/// <summary>
		/// Uses only the first calendar; an empty sequence leaves _calendar null, so calendar ID,
		/// title and image are all null. The first Calendar-type token in item.Items is
		/// dereferenced straight away, so the bundle is expected to contain one. Remaining days are
		/// queried only for an owned pass and are 0 otherwise. The background is chosen after the
		/// main SetContent has run.
		/// </summary>
		internal void SetContent(GameBundleItemData item, IEnumerable<RewardCalendar> calendar, GameRewardCalendarComponent calendarsRewards, System.Action<GameItemData> buyItem, System.Action<GameBundleItemData> onInfo)
		{
			_data = item;
			_calendar = calendar.FirstOrDefault();
			_calendarsRewards = calendarsRewards;
			_calendarImg = _calendar?.Image;
			var nonDateTypeToken = item.Items.Where(c => c.Token.Type == Game.Data.Token.EType.Calendar).FirstOrDefault();
			_isAlreadyPurchased = _calendarsRewards.IsAlreadyPurchased(nonDateTypeToken.Token.ID);
			var calendarID = _calendar?.CalendarID;
			var calendarTitle = _calendar?.TabName;
			var calendarSubTitle = _calendar?.Subtitle;
			var daysNumber = _calendarsRewards.GetNumberOfDays(calendarID);
			var rewards = _calendarsRewards.GetRewards(calendarID);
			var remainingDays = _isAlreadyPurchased ? _calendarsRewards.GetRemainingDays(calendarID) : 0;
			SetContent(item, calendarID, daysNumber, calendarTitle, calendarSubTitle, rewards, buyItem, onInfo, _isAlreadyPurchased, remainingDays);
			SetBgColor(_calendar?.Background);
		}

		/// <summary>
		/// Stops per-frame updates first; InitCountdownTimer turns them back on only if there is
		/// time left. The purchase flag and day count are stored even when item is null, but a null
		/// item skips the rest of the setup.
		/// </summary>
		public virtual void SetContent(GameBundleItemData item, string calendarID, int daysNumber, string calendarTitle, string calendarSubTitle, Dictionary<string, GameRewardCalendarComponent.CalendarReward> rewards, System.Action<GameItemData> buyItem, System.Action<GameBundleItemData> onInfo, bool isAlreadyPurchased, int remainingDays)
		{
			NeedsAdvance = false;
			_data = item;
			_isAlreadyBought = isAlreadyPurchased;
			_remainingDays = remainingDays;
			if (_data == null)
			{
				return;
			}

			_onBuy = buyItem;
			_onInfo = onInfo;
			_calendarID = calendarID;
			_daysValueLabel.Text = daysNumber.ToString();
			_rewards = rewards;
			var loc = GameDll.World.GetGlobalComponent<LocalizationComponent>();
			_buyButton.Label = loc.ApplyIdealFont(_data.Pricing.DisplayPrice);
			_promotionBox.SetContent(_data);
			// The title is localized and upper-cased before layout, so its rendered TextHeight is
			// known for the positioning below.
			_titleLabel.HtmlText = calendarTitle.LocString().ToLocalUpper();
			InitCountdownTimer();
			// Places the remaining-time row 10 units under the title's text; a title at Y 20 with
			// TextHeight 30 puts it at Y 60.
			_remainingTimeContainer.Y = _titleLabel.Y + _titleLabel.TextHeight + 10;
			// Runs last because for an owned pass it enters the sold state, which recomputes the
			// timer with _isSoldState set.
			SetStrokeAndLayout();
		}

		/// <summary>
		/// Expects _data to be set, since it reads _data's timers without a null check. The time is
		/// picked as in InitCountdownTimer: the next-bundle time when present, else RemainingTime,
		/// else 0. Once it runs out, the remaining-time row is hidden and updates stop.
		/// </summary>
		public override void Advance(ref TimeSpan dt)
		{
			base.Advance(ref dt);
			NeedsAdvance = true;
			double time = _data.RemainingTime?.TotalMilliseconds ?? 0;
			if (_data.NextBundleRemainingTime() != null)
			{
				time = _data.NextBundleRemainingTime().Value.TotalMilliseconds;
			}

			if (time > 0)
			{
				SetTime(time);
				NeedsAdvance = true;
			}
			else
			{
				RemoveTime();
				NeedsAdvance = false;
			}

			// Counts down locally from the value InitCountdownTimer computed; at zero or below the
			// countdown text is hidden.
			if (_isSoldState)
			{
				_countDownTime -= dt;
				if (_countDownTime.Ticks > 0)
				{
					_countDownValue.Text = TextUtilities.LocalizedFormatTime(_countDownTime);
				}
				else
				{
					_countDownValue.Text = "LOG BACK IN FOR YOUR REWARD";
					_countDownValue.Visible = false;
				}
			}
		}

		/// <summary>
		/// Clears earlier colour transforms first so repeated calls do not stack tints. Ownership
		/// takes priority over the most-purchased style, and otherwise the default tint is applied
		/// with the state label hidden.
		/// </summary>
		protected void SetStrokeAndLayout()
		{
			Colorize.ClearColorTransform(_stateDisplayStroke);
			Colorize.ClearColorTransform(_stateDisplayLabelBg);
			if (_isAlreadyBought)
			{
				Colorize.Tint(_stateDisplayStroke, 0x5C8E20, 100);
				Colorize.Tint(_stateDisplayLabelBg, 0x5C8E20, 100);
				_stateDisplayLabelBg.Visible = _stateDisplayLabel.Visible = true;
				_stateDisplayLabel.Text = "menu.PASS_ACTIVATED".LocString();
				SetSoldState();
			}
			else if (_data?.IsMostPurchase() == true)
			{
				Colorize.Tint(_stateDisplayStroke, 0xFFE00B, 100);
				Colorize.Tint(_stateDisplayLabelBg, 0xFFE00B, 100);
				_stateDisplayLabelBg.Visible = _stateDisplayLabel.Visible = true;
				_stateDisplayLabel.Text = "menu.MOST_PURCHASED".LocString();
			}
			else
			{
				Colorize.Tint(_stateDisplayStroke, 0xD3FE, 100);
				Colorize.Tint(_stateDisplayLabelBg, 0xD3FE, 100);
				_stateDisplayLabelBg.Visible = _stateDisplayLabel.Visible = false;
			}
		}

		protected virtual void OnBuyButtonClicked(object sender, TouchEventArgs touchEvent)
		{
			_onBuy?.Invoke(_data);
		}

		protected virtual void OnInfoButtonClicked(object sender, TouchEventArgs touchEvent)
		{
			_onInfo?.Invoke(_data);
		}

		/// <summary>
		/// Dims the title, tokens and top-right box to half alpha, replaces price and day count
		/// with the checkmark and countdown, and removes the promotion box. InitCountdownTimer is
		/// called again so the next-reward countdown is computed now that _isSoldState is true.
		/// </summary>
		protected virtual void SetSoldState()
		{
			_isSoldState = true;
			_titleContainer.Alpha = _tokensContainer.Alpha = _topRightBoxBg.Alpha = 0.5f;
			_priceContainer.Visible =  _daysContainer.Visible = false;
			_checkmark.Visible = _countDownContainer.Visible = true;
			RemoveChild(_promotionBox);
			_remainingTimeContainer.Visible = false;
			InitCountdownTimer();
			_countDownDaysLabel.Text = "menu.REMAINING_DAYS".LocString(_remainingDays);
		}

		/// <summary>
		/// Returns the first item whose token is not Calendar-type, or default(BundleItem) when
		/// every item is one or the list is empty.
		/// </summary>
		protected BundleItem GetNonCalendarToken(IReadOnlyList<BundleItem> items)
		{
			foreach (var item in items)
			{
				if (item.Token.Type != Game.Data.Token.EType.Calendar)
				{
					return item;
				}
			}

			return default(BundleItem);
		}

		/// <summary>
		/// Maps the three known calendar backgrounds to premium-pass item images; any other value,
		/// including null, leaves the current image.
		/// </summary>
		private void SetBgColor(string background)
		{
			switch (background)
			{
				case "Menus/assets/png/login_bonuses/calenday_bg_green.png":
					_bg.Img = "Menus/assets/png/" + Assets.iap.premium_pass_item1;
					break;
				case "Menus/assets/png/login_bonuses/calenday_bg_blue.png":
					_bg.Img = "Menus/assets/png/" + Assets.iap.premium_pass_item3;
					break;
				case "Menus/assets/png/login_bonuses/calenday_bg_black.png":
					_bg.Img = "Menus/assets/png/" + Assets.iap.premium_pass_item2;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// A positive remaining time shows the offer timer and keeps Advance running; zero or less
		/// hides the row and stops updates.
		/// </summary>
		private void InitCountdownTimer()
		{
			double time = _data.RemainingTime?.TotalMilliseconds ?? 0;
			if (_data.NextBundleRemainingTime() != null)
			{
				time = _data.NextBundleRemainingTime().Value.TotalMilliseconds;
			}

			if (time > 0)
			{
				SetTime(time);
				NeedsAdvance = true;
			}
			else
			{
				RemoveTime();
				NeedsAdvance = false;
			}

			// In the sold state, the time to the next reward is computed from the player's
			// calendar component using LoginTime. If the player or the component cannot be found,
			// the earlier countdown value is left unchanged.
			if (_isSoldState)
			{
				var player = GameDll.World.GetPlayerProfile();
				var calendar = player?.GetComponent<GameRewardCalendarComponent>();
				if (calendar == null)
				{
					return;
				}

				_countDownTime = calendar.TimeToNextReward(_calendarID, LoginTime);
				// Zero counts as a valid countdown here, whereas Advance hides the text once the
				// value reaches zero.
				if (_countDownTime.Ticks >= 0)
				{
					_countDownValue.Text = TextUtilities.LocalizedFormatTime(_countDownTime);
					_countDownValue.Visible = true;
					NeedsAdvance = true;
				}
				else
				{
					_countDownValue.Visible = false;
					_countDownValue.Text = "LOG BACK IN FOR YOUR REWARD";
					NeedsAdvance = false;
				}
			}
		}

		/// <summary>
		/// time is in milliseconds, as produced by TotalMilliseconds in the callers.
		/// </summary>
		private void SetTime(double time)
		{
			_remainigTimeLabel.Text = TextUtilities.FormatTime(time, true);
		}

		private void RemoveTime()
		{
			_remainingTimeContainer.Visible = false;
		}

		/// <summary>
		/// Unsubscribes itself so the tap handlers are attached only once, however often the card
		/// is added to the stage.
		/// </summary>
		private void OnAddedToStage(object sender, EventArgs e)
		{
			AddedToStage -= OnAddedToStage;
			_infoButton.TouchTap += OnInfoButtonClicked;
			_buyButton.TouchTap += OnBuyButtonClicked;
		}

		/// <summary>
		/// Detaches the tap handlers and stops per-frame updates so a card taken off the stage no
		/// longer responds or ticks.
		/// </summary>
		private void OnDestroy(object sender, EventArgs e)
		{
			RemovedFromStage -= OnDestroy;
			_infoButton.TouchTap -= OnInfoButtonClicked;
			_buyButton.TouchTap -= OnBuyButtonClicked;
			NeedsAdvance = false;
		}
	}
}
