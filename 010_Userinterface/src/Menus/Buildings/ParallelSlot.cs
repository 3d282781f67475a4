/*
 * A button for one slot of a parallel production queue: it shows the queued token's icon, the time
 * left, a progress bar and the cost to skip the wait. SetContent fills the slot and stores start
 * and end times against server time. It then starts a 16 ms timer whose ticks rerun UpdateTime and
 * UpdateSkipCost until ResetContent or removal from the stage stops it. Clicking a filled slot
 * runs Skip, which detaches itself from onClick, listens for popup close and asks the production
 * component to skip the timer at this slot's index. OnPopupClose reattaches Skip.
 */
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Data;
using Game.Utils;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;
using System;
using System.ComponentModel;
using System.Linq;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Popups;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.Buildings
{
	[UIAsset("Menus/UITemplates/production/parallel_slot.ui")]
	internal class ParallelSlot : FancyButtonAnimated, IToolTippable
	{
		/// <summary>
		/// Token shown in the slot; ResetContent sets it back to null.
		/// </summary>
		public Token data { get; private set; }

		private ProductionComponent _productionUnit;

		private global::Ixtarex.Engine.UI.Flash.Display.Timer _timer;

		/// <summary>
		/// Server-time moment the work finishes, computed in SetContent from the remaining time.
		/// </summary>
		private DateTime _endTime;

		/// <summary>
		/// Derived as the end time minus the total duration, so elapsed time can be measured from
		/// it.
		/// </summary>
		private DateTime _startTime;

		private int _index;

		private bool _isContainer;

		private VFX _particleTrail;

		private WorldDisplay mc_ModelsHolder;

		/// <summary>
		/// Layout defaults; the container constructor lowers all three to 170, 75 and 28.
		/// </summary>
		private float _timeWidth = 200f;

		private float _buttonHeight = 95f;

		private int _timeFontSize = 35;

		public int Index => _index;

		/// <summary>
		/// Starts true; SetContent and ResetContent compare against it so effects play only on a
		/// real empty/filled change.
		/// </summary>
		private bool _isEmpty = true;

		public IToolTipData TooltipData { get; private set; }

		[Category("Sprites")]
		public BitmapBase _icon
		{
			get;
			set;
		}

		[Category("Sprites")]
		public BitmapBase _currencyIcon
		{
			get;
			set;
		}

		[Category("Sprites")]
		public BitmapBase CountFrame
		{
			get;
			set;
		}

		[Category("Sprites")]
		public TextBase _time
		{
			get;
			set;
		}

		[Category("Sprites")]
		public TextBase _amountText
		{
			get;
			set;
		}

		[Category("Sprites")]
		public TextBase _payAmount
		{
			get;
			set;
		}

		[Category("Sprites")]
		public TextBase _free
		{
			get;
			set;
		}

		[Category("Sprites")]
		public BitmapBase _empty
		{
			get;
			set;
		}

		[Category("Sprites")]
		public RectangleSprite _progressBar
		{
			get;
			set;
		}

		[Category("Sprites")]
		public NineSliceSprite BackgroundSprite
		{
			get;
			set;
		}

		/// <summary>
		/// Subscribes OnRemoved so the timer and popup handler are released when the slot leaves
		/// the stage.
		/// </summary>
		public ParallelSlot()
		{
			base.RemovedFromStage += OnRemoved;
		}

		public ParallelSlot(float width, float height, bool isContainer)
			: base()
		{
			base.AnchorBounds = new Rectangle(0f, 0f, width, height);
			_isContainer = isContainer;

			_icon = new BitmapBase();
			_icon.MouseEnabled = false;


			int num = 50;

			if (_isContainer)
			{
				_buttonHeight = 75f;
				_timeWidth = 170f;
				_timeFontSize = 28;

				num = 35;
			}

			BitmapBase mc_Clock = new BitmapBase(UserInterface.Assets.common.icn_timer, false, 50f, 50f);
			mc_Clock.Width = 35f;
			mc_Clock.ScaleY = mc_Clock.ScaleX;
			mc_Clock.X = _time.X - mc_Clock.Width + 5f;
			mc_Clock.Y = (_time.Height - mc_Clock.Height) / 2f;
			mc_Clock.MouseEnabled = false;

			GlowFilter glowIcon = new GlowFilter(new Color32(100, 130, 217, byte.MaxValue), 6f, 6f, 2f, inner: false);
			glowIcon.BlurX = 20f;
			glowIcon.BlurY = 20f;
			glowIcon.Strength = 2f;

			// Centers the "available" marker, e.g. width 200 and marker width 50 give X = 75.
			_empty = new BitmapBase(UserInterface.Assets.wheelmenu.icon_available, false, 50f, 50f);
			_empty.X = (width - _empty.Width) / 2f;
			_empty.Y = (height - _empty.Height) / 2f;
			_empty.MouseEnabled = false;

			base.AddChild(_empty);

			base.RemovedFromStage += OnRemoved;
		}


		protected override void Init(object sender, EventArgs e)
		{
			if (Border != null)
			{
				_borderRealWidth = Border.Width;
				_borderRealHeight = Border.Height;
			}
		}


		/// <summary>
		/// When disabled, the border is hidden. When enabled, removing before adding keeps exactly
		/// one Skip handler attached, however often this runs.
		/// </summary>
		protected override void SetInteractability(bool value)
		{
			base.SetInteractability(value);
			if (!value)
			{
				base.Border.Alpha = 0f;
				return;
			}
			base.onClick -= Skip;
			base.onClick += Skip;
		}

		public void HoverStart()
		{
			// A visible border means an animation is already running, so the idle highlight is
			// started only from a hidden border.
			if (Border.Alpha == 0f)
			{
				Border.Tint(1700607u);
				PlayIdleAnim();
			}
		}

		public void HoverEnd()
		{
			KillAllAnim();
			_borderAnim = Ixtarex.Engine.UI.Animation.Tween.To(Border, 200f, new TweenProperties(new
			{
				Alpha = 0f
			}));
		}

		public void SetContent(Token token, TimeSpan remainingTime, TimeSpan totalTime, int index, ProductionComponent productionUnit, bool init)
		{
			data = token;
			// Effects play only on an empty-to-filled change outside initial setup.
			if (!init && _isEmpty)
			{
				PlayVFX();
			}
			// Read before the marker is hidden, so the pulse below starts only if the slot was
			// empty before or during init.
			bool visible = _empty.Visible;
			_empty.Visible = (_isEmpty = false);
			Border.Tint(6553432u);
			// The value is written only when it differs or during init.
			if (base.interactable != productionUnit.CanSkipWork || init)
			{
				base.interactable = productionUnit.CanSkipWork;
			}
			_icon.Img = token.ProductionWheelIcon;
			_icon.Height = 104f;
			// Pledge icons are 208 by 104; other tokens are square at 104.
			_icon.Width = ((token.Type == Token.EType.PLEDGE) ? 208f : _icon.Height);
			int amount = 1;
			_amountText.Text = "x" + amount;
			// With amount fixed at 1 the count text and its frame stay hidden.
			if (token.Type == Token.EType.PLEDGE || amount <= 1)
			{
				_amountText.Visible = false;
				CountFrame.Visible = false;
			}
			// Example: 30 s remaining and 120 s total give end = now + 30 s and start = now - 90
			// s, so the bar starts 75% full.
			_endTime = ServerTime.Now.AddMilliseconds(remainingTime.TotalMilliseconds);
			_startTime = _endTime.AddMilliseconds(0.0 - totalTime.TotalMilliseconds);
			_index = index;
			_productionUnit = productionUnit;
			// The timer is created once; later SetContent calls on a filled slot reuse the running
			// timer.
			if (_timer == null)
			{
				_timer = new global::Ixtarex.Engine.UI.Flash.Display.Timer(16L);
				_timer.Start();
				_timer.Tick += OnTimerRefresh;
			}
			if (visible || init)
			{
				PlayOnAnim();
			}
			UpdateTime();
			UpdateSkipCost();
			UpdateLayout();
		}

		/// <summary>
		/// Looping pulse: the border goes from scale 0.9 and alpha 0.72 to scale 1.1 and fully
		/// transparent over 1600 ms with cubic ease-out.
		/// </summary>
		protected override void PlayOnAnim()
		{
			base.PlayOnAnim();
			KillAllAnim();
			Border.ScaleX = (Border.ScaleY = 0.9f);
			Border.Alpha = 0.72f;
			_borderAnim = Ixtarex.Engine.UI.Animation.Tween.To(Border, 1600f, new TweenProperties(new
			{
				ScaleX = 1.1f,
				ScaleY = 1.1f,
				Alpha = 0f
			}, 0f, Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut));
			_borderAnim.Loop = true;
		}

		/// <summary>
		/// Stopping and dropping the timer ends the ticks that would otherwise keep reading skip
		/// cost for the old index.
		/// </summary>
		public void ResetContent(bool init)
		{
			data = null;
			TooltipData = null;
			if (!init && !_isEmpty)
			{
				PlayVFX();
			}
			_isEmpty = true;
			_empty.Visible = true;
			Border.Tint(1700607u);
			base.interactable = false;
			KillAllAnim();
			base.Border.Alpha = 0f;
			if (_timer != null)
			{
				_timer.Stop();
				_timer = null;
			}
		}

		private void PlayVFX()
		{
		}

		/// <summary>
		/// Releases the particle effect, models holder and timer, and unsubscribes from popup close
		/// if a root is still reachable.
		/// </summary>
		private void OnRemoved(object sender, EventArgs e)
		{
			if (_particleTrail != null)
			{
				this.UnloadVFX(ref _particleTrail);
			}
			_particleTrail = null;
			if (mc_ModelsHolder != null)
			{
				mc_ModelsHolder.Dispose();
			}
			if (_timer != null)
			{
				_timer.Stop();
				_timer = null;
			}
			if ((object)DisplayObjectUtilities.GetRoot(base.Stage) != null)
			{
				DisplayObjectUtilities.GetRoot(base.Stage).PopupManager.CurrentPopupClose -= OnPopupClose;
			}
		}

		private void Skip()
		{
			// Clicks on an empty slot do nothing.
			if (_empty.Visible)
			{
				return;
			}
			// Detached so repeated clicks cannot send more skip requests while the popup is open;
			// OnPopupClose reattaches it.
			base.onClick -= Skip;
			PopupManager popupManager = DisplayObjectUtilities.GetRoot(base.Stage)?.PopupManager;
			if (popupManager != null)
			{
				popupManager.CurrentPopupClose += OnPopupClose;
				// The skip request is sent only when a popup manager was found and the close
				// listener is in place.
				_productionUnit?.SkipTimer(_index);
			}
		}

		private void OnPopupClose(PopupEventArgs e)
		{
			// The close listener is removed only for InssuficientClosingArgs with wasClosed set.
			// For other closes it stays subscribed.
			if (e.data is InssuficientClosingArgs && (e.data as InssuficientClosingArgs).wasClosed)
			{
				if (base.Stage != null)
				{
					DisplayObjectUtilities.GetRoot(base.Stage).PopupManager.CurrentPopupClose -= OnPopupClose;
				}
			}
			// Skip is reattached on every popup close, using the same remove-then-add pattern to
			// avoid duplicates.
			base.onClick -= Skip;
			base.onClick += Skip;
		}

		private void OnTimerRefresh(object sender, EventArgs e)
		{
			UpdateTime();
			UpdateSkipCost();
		}

		/// <summary>
		/// After the end time, remaining stays zero and elapsed equals total, so the bar shows
		/// full.
		/// </summary>
		private void UpdateTime()
		{
			DateTime now = ServerTime.Now;
			TimeSpan remaining = TimeSpan.Zero;
			TimeSpan total = _endTime - _startTime;
			TimeSpan elapsed = total;
			if (now < _endTime)
			{
				remaining = _endTime - now;
				elapsed = now - _startTime;
			}
			_time.Text = TextUtilities.LocalizedFormatTime(remaining);
			_time.VAlign = TextFormatVAlign.BOTTOM;
			(_time.Parent as ContainerControl).UpdateLayout();
			// Guards against a zero total. Example: 90 s of 120 s on a 200-wide slot gives a bar
			// width of 150.
			if (total.TotalSeconds > 0.0)
			{
				_progressBar.Width = base.AnchorBounds.Width * (float)(elapsed.TotalSeconds / total.TotalSeconds);
				_progressBar.Height = base.AnchorBounds.Height;
			}
		}

		/// <summary>
		/// Only the first cost entry is used. A positive amount shows the price with the currency
		/// icon; zero or no entry shows the localized free label instead.
		/// </summary>
		private void UpdateSkipCost()
		{
			ITokenTableEntry iTokenTableEntry = _productionUnit.GetTimerSkipCost(_index)?.FirstOrDefault();
			_payAmount.Visible = false;
			_free.Visible = false;
			if (iTokenTableEntry != null)
			{
				if (iTokenTableEntry.Amount > 0)
				{
					_payAmount.Visible = true;
					_currencyIcon.Visible = true;
					_payAmount.Text = iTokenTableEntry.Amount.ToString();
				}
				else
				{
					_free.Text = LocStringExtensions.LocString("menu.FREE", dependOnInteractionType: false);
					_free.Visible = true;
					_currencyIcon.Visible = false;
				}
			}
			else
			{
				_free.Text = LocStringExtensions.LocString("menu.FREE", dependOnInteractionType: false);
				_free.Visible = true;
				_currencyIcon.Visible = false;
			}
		}

		/// <summary>
		/// Scales the slot back to 1 and then restarts the pulse through StartOnAnim. With a
		/// border, the border first snaps to the press scale at alpha 0.16 and grows back.
		/// </summary>
		protected override void PlayReleaseAnim()
		{
			base.PlayReleaseAnim();
			KillAllAnim();
			if (Border == null)
			{
				_bumpAnim = Ixtarex.Engine.UI.Animation.Tween.To(this, ButtonReleaseAnimLength, new TweenProperties(new
				{
					ScaleX = 1f,
					ScaleY = 1f
				}, 0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut)
				{
					OnComplete = StartOnAnim
				});
				return;
			}
			_bumpAnim = Ixtarex.Engine.UI.Animation.Tween.To(this, ButtonReleaseAnimLength, new TweenProperties(new
			{
				ScaleX = 1f,
				ScaleY = 1f
			}, 0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
			Border.ScaleX = (Border.ScaleY = BorderPressScale);
			Border.Alpha = 0.16f;
			_borderAnim = Ixtarex.Engine.UI.Animation.Tween.To(Border, BorderReleaseAnimLength, new TweenProperties(new
			{
				ScaleX = 1f,
				ScaleY = 1f
			}, 0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut)
			{
				OnComplete = StartOnAnim
			});
		}

		protected override void PlayPressAnim()
		{
			base.PlayPressAnim();
		}

		private void StartOnAnim(object sender)
		{
			PlayOnAnim();
		}

		/// <summary>
		/// A finished tap restarts the pulse; onClick fires only if the slot is still interactable.
		/// </summary>
		protected override void OnCompleteTapAnim(object sender)
		{
			StartOnAnim(sender);
			if (base.interactable)
			{
				base.onClick?.Invoke();
			}
		}
	}
}
