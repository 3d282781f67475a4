/*
 * Shows a storage's current and maximum amounts as text and as a proportional fill bar, sliding in
 * from the right on Show and back out on Hide. RegisterX must record the resting x first, since
 * both slides are measured from it. Show also supplies the StorageInfo that Offset and Bump read.
 * Offset lowers the displayed amount, and Bump pulses the icon while tweening the bar to the
 * stored amount.
 */
using System;
using System.ComponentModel;
using System.Timers;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Animation;
using Game.Components.PlayerProfile;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using static Game.Components.PlayerProfile.InventoryComponent;

namespace UserInterface.Components.Generic
{
	[UIAsset("Menus/UITemplates/hud/storage_container.ui")]
	public class StorageAmountBar : Ixtarex.Engine.UI.Controls.ContainerControl
	{
		public enum StorageBuilding { Storage, RawMaterial }

		public bool IsShown => _isShown;

		public Sprite bounds;

		[Category("Sprites")]
		public RectangleSprite mc_bar { get; set; }

		[Category("Sprites")]
		public RectangleSprite mc_bar_background { get; set; }

		private UserInterface.Controls.BitmapBase mc_bg_gauge;
		private UserInterface.Controls.BitmapBase mc_gauge;
		private UserInterface.Controls.BitmapBase mc_gauge_pointer;
		private UserInterface.Controls.ImageLoaderBase mc_ico;
		private TextASlashB tf_label_amount;
		[Category("Sprites")] public TextBase small_text { get; set; }
		[Category("Sprites")] public TextBase big_text { get; set; }
		[Category("Sprites")] public BitmapBase Icon { get; set; }

		public string StorageId { get; private set; }

		/// <summary>
		/// Negative values clamp to 0. Once StorageInfo exists, the texts and bar refresh without
		/// animation. For example, current 80, maximum 100 and Offset 30 show "50" and "/100", with
		/// the bar at half its usable width.
		/// </summary>
		public Int32 Offset
		{
			get => _offset;
			set
			{
				if (value < 0) {
					_offset = 0;
				}
				else {
					_offset = value;
				}
		
				if (StorageInfo != null)
				{
					small_text.Text = "/" + StorageInfo.maximum.ToString();
					big_text.Text = (StorageInfo.current - _offset).ToString();
					mc_bar.Width = (mc_bar_background.Width - 4) * ((float)(StorageInfo.current - _offset) / (float)(StorageInfo.maximum));
					SetGaugePointerRotation(StorageInfo.current - _offset, StorageInfo.maximum, false);
				}
			}
		}

		public StorageInformation StorageInfo { get; private set; } = null;

		private Tween _animGaugePointer = null;
		private Tween _animPosition = null;
		private Tween _animBump = null;

		private Boolean _isShown = false;
		private WorldDisplay mc_ModelsHolder = null;
		private VFX _blinkVfx = null;
		private Int32 _offset = 0;

		private const float _maxGaugePointerRotation = 117;
		private float _posX = 0;

		public StorageAmountBar()
		{
			// Each handler unsubscribes itself, so setup and teardown run only the first time.
			AddedToStage += Init;
			RemovedFromStage += Destroy;
		}

		private void Destroy(object sender, EventArgs e)
		{
			this.RemovedFromStage -= Destroy;
			MenuUtils.UnloadImages(this);
		}

		public void KillAnimation()
		{
			if (_animGaugePointer != null)
			{
				_animGaugePointer.Stop();
			}

			if (_animPosition != null)
			{
				_animPosition.Stop();
			}

			if (_animBump != null)
			{
				_animBump.Stop();
			}
		}

		private void Init(object sender, EventArgs e)
		{
			AddedToStage -= Init;
			this.ElementsSetup();
		}

		private void ElementsSetup()
		{
			// The effects holder ignores mouse input and is placed at the icon's position.
			mc_ModelsHolder = new WorldDisplay();
			mc_ModelsHolder.Name = "mc_vfxHolder";
			mc_ModelsHolder.MouseChildren = false;
			mc_ModelsHolder.MouseEnabled = false;
			this.AddChild(mc_ModelsHolder);

			this.AlignAssets();
		}

		private void AlignAssets()
		{
			mc_ModelsHolder.X = this.Icon.X;
			mc_ModelsHolder.Y = this.Icon.Y;
		}

		/// <summary>
		/// Despite its name, this sets the fill bar's width to the background width minus 4, scaled
		/// by value/maxValue. A background of 104 with 25 of 100 gives 25. With anim set it tweens
		/// there over 350 ms; otherwise it snaps.
		/// </summary>
		private void SetGaugePointerRotation(float value, float maxValue, bool anim = false)
		{
			float width = (mc_bar_background.Width - 4) * (value / maxValue);

			if (anim)
			{
				_animGaugePointer = Ixtarex.Engine.UI.Animation.Tween.To(mc_bar, 350, new TweenProperties(new
				{
					Width = width
				},
				0, Easing.Quintic.EaseOut));
			}
			else
			{
				mc_bar.Width = width;
			}
		}

		public void RegisterX()
		{
			// Without this call the resting x stays 0.
			_posX = base.X;
		}

		public void Show(StorageInformation storage, String storageId)
		{
			// A repeated Show while already shown is ignored, so it neither updates the storage
			// nor restarts the slide.
			if (!_isShown)
			{
				if (_animPosition != null)
					_animPosition.Stop();

				StorageInfo = storage;
				this.StorageId = storageId;
				_isShown = true;
				this.Visible = true;
				this.small_text.Text = "/" + this.StorageInfo.maximum.ToString();
				this.big_text.Text = this.StorageInfo.current.ToString();
				this.mc_bar.Width = (this.mc_bar_background.Width - 4) * ((float)(this.StorageInfo.current) / (float)(this.StorageInfo.maximum));

				// Layout is updated first so Width is current when computing the off-screen start
				// x.
				this.UpdateLayout();
				this.X = _posX + this.Width;

				if (_animPosition != null)
					_animPosition.Stop();

				_animPosition = Ixtarex.Engine.UI.Animation.Tween.To(this, 250, new TweenProperties(new
				{
					X = _posX
				},
				0, Easing.Quartic.EaseOut));
			}
		}

		public void Hide()
		{
			if (_isShown)
			{
				// Only the field is reset, so the texts keep their last values until the next
				// Show.
				_offset = 0;
				_isShown = false;

				if (_animPosition != null)
					_animPosition.Stop();

				_animPosition = Ixtarex.Engine.UI.Animation.Tween.To(this, 350, new TweenProperties(new
				{
					X = _posX + this.Width + 10
				},
				0, Easing.Quartic.EaseOut)
				{
					// Visibility and the blink effect are dropped only once the slide-out
					// finishes.
					OnComplete = onHideAnimComplete
				});
			}
		}

		private void onHideAnimComplete(object sender)
		{
			this.Visible = false;
			this.UnloadVFX(ref _blinkVfx);
			_blinkVfx = null;
		}

		public void Bump()
		{
			this.UnloadVFX(ref _blinkVfx);

			var scale = Icon.ScaleX;
			// The icon jumps 0.2 above its current scale, then eases back over 475 ms.
			Icon.ScaleX = Icon.ScaleY = scale + 0.2f;

			_animBump = Ixtarex.Engine.UI.Animation.Tween.To(this.Icon, 475, new TweenProperties(new
			{
				_ScaleX = scale,
				_ScaleY = scale
			},
			0, Easing.Exponential.EaseOut));

			// StorageInfo must be set; the bar tweens to the stored amount, ignoring Offset.
			SetGaugePointerRotation(StorageInfo.current, StorageInfo.maximum, true);
		}

		/// <summary>
		/// t is normalised by d, and the result is b plus c times a quintic in t. The coefficients
		/// sum to 1, so it returns b at t 0 and b + c at t = d.
		/// </summary>
		public double BounceBack(double t, double b, double c, double d)
		{
			t /= d;
			double squared = t * t;
			double cubed = squared * t;
			return b + c * (31.3975 * cubed * squared + -52.195 * squared * squared + 42.295 * cubed + -42.795 * squared + 22.2975 * t);
		}
	}
}
