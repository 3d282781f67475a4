/*
 * Lays out a full-width popup window from a UI template and plays its reveal animation. Setting
 * BGPath, BGHeight or ContentWidth reruns the layout, which sizes the content container, title,
 * description and background nine-slice against the viewport. The layout also runs once when the
 * control is added to the stage. PlayAnim runs a tween sequence on the mask and content, and the
 * mask's sideways bounce is chained through the completion callbacks MaskXPart2 and then
 * MaskXPart3. Removal from the stage cancels the running sequence through the shared cancellation
 * token.
 */
using System;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using UserInterface.Controls;
using UserInterface.Popups.IAPBundlePopup.Component;
using System.ComponentModel;

namespace UserInterface.Widgets.FullWidthWindow
{
	[UIAsset("Menus/UITemplates/popup/full_width_popup/full_width_base_popup.ui")]
	internal class FullWidthAdaptableBaseWindow : Control
	{
		[Category("Sprites")]
		public NineSliceSprite BgNineSlice { get; set; }

		[Category("Sprites")]
		public ContainerControl content { get; set; }

		[Category("Sprites")]
		public RectangleSprite MainMask { get; set; }

		[Category("Sprites")]
		public IAPButton closeButton { get; set; }

		[Category("Sprites")]
		public TextBase Title { get; set; }

		[Category("Sprites")]
		public TextBase Description { get; set; }

		private string _bgPath;

		[FileName("ImagePath", "*.png;*.tga")]
		[Category("Settings")]
		public string BGPath
		{
			get => _bgPath;
			set
			{
				_bgPath = value;
				UpdateBitmapBG();
			}
		}

		private float _bgHeight;

		[Category("Settings")]
		public float BGHeight
		{
			get => _bgHeight;
			set
			{
				_bgHeight = value;
				UpdateSizeAndPositions();
			}
		}

		private float _contentWidth;

		[Category("Settings")]
		public float ContentWidth
		{
			get => _contentWidth;
			set
			{
				_contentWidth = value;
				UpdateSizeAndPositions();
			}
		}

		private void UpdateBitmapBG()
		{
			if (BGPath != null && BgNineSlice != null)
			{
				BgNineSlice.ImagePath = BGPath;
				UpdateSizeAndPositions();
			}
		}

		private void UpdateSizeAndPositions()
		{
			// Returns before any template part is touched while the content container is not yet
			// bound.
			if (content == null)
				return;
			// A zero BGHeight keeps the content container's own height; any other value forces
			// that height.
			float contentHeight = (BGHeight == float.NaN || BGHeight == 0) ? content.AnchorBounds.Height : BGHeight;

			// The window starts from the full local viewport. With a nonzero BGHeight it is cut to
			// that height at origin 0,0, and the mask is set to the same height.
			AnchorBounds = LocalViewport;
			if (BGHeight != float.NaN && BGHeight != 0)
			{
				AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, BGHeight);
				MainMask.Height = BGHeight;
			}

			content.AnchorBounds = new Rectangle(AnchorBounds.X, AnchorBounds.Y,
				AnchorBounds.Width - (content.Padding.Left + content.Padding.Right), contentHeight);

			// Title and description take 60% of the content width at an X of 20%, which leaves
			// equal 20% margins: with a content width of 1000 they are 600 wide at X 200.
			Description.Width = Title.Width = content.AnchorBounds.Width * 0.6f;
			Description.X = Title.X = content.AnchorBounds.Width * 0.2f;

			// The nine-slice width follows the content width around its two borders, and the
			// nine-slice is then centred in the window on both axes.
			BgNineSlice.Width = BgNineSlice.BorderRight + BgNineSlice.BorderLeft + (content.AnchorBounds.Width - 970);

			BgNineSlice.X = AnchorBounds.X + (AnchorBounds.Width * 0.5f - BgNineSlice.Width * 0.5f);
			BgNineSlice.Y = AnchorBounds.Y + (AnchorBounds.Height * 0.5f - BgNineSlice.Height * 0.5f);

			UpdateLocalBounds();
		}

		public FullWidthAdaptableBaseWindow()
		{
			AddedToStage += Init;
			RemovedFromStage += Destroy;
		}

		private void Init(object sender, EventArgs e)
		{
			// Unsubscribes itself so that the initial layout runs once per instance.
			AddedToStage -= Init;
			// A null or empty BGPath goes straight to the layout.
			if (!String.IsNullOrEmpty(BGPath))
			{
				UpdateBitmapBG();
			}
			else
			{
				UpdateSizeAndPositions();
			}
		}

		private void OnCloseButtonClicked()
		{
		}

		private void Destroy(object sender, EventArgs e)
		{
			AddedToStage -= Init;
			RemovedFromStage -= Destroy;
			closeButton.onClick -= OnCloseButtonClicked;
			_cancellationToken?.Invoke(false);
		}

		private TweenCancellationToken _cancellationToken;
		private Tween _maskTween;
		private int _initMaskWidth;

		public void PlayAnim()
		{
			// Cancelling the previous token keeps a second call from stacking its tweens on a
			// sequence that is still running.
			_cancellationToken?.Invoke(false);
			_cancellationToken = new TweenCancellationToken();
			var seq = new TweenSequence(null, _cancellationToken);
			_initMaskWidth = 360;

			MainMask.HAnchor = HorizontalAnchor.Left;
			MainMask.X = 0;
			MainMask.Width = _initMaskWidth;

			content.Alpha = 0;

			int fadeTimeDuration = 160;
			// Centres the 360-wide mask: in a window at X 0 that is 1920 wide, the target is 960 −
			// 180 = 780.
			var maskTargetX = AnchorBounds.X + AnchorBounds.Width * 0.5f - _initMaskWidth * 0.5f;

			seq.Add(Tween.To(MainMask, fadeTimeDuration, new TweenProperties(new
			{
				X = maskTargetX,
			})
			{
				Ease = Ixtarex.Engine.UI.Animation.Easing.Linear.EaseNone,
				OnComplete = MaskXPart2,
			}));

			// Widening waits 560 (3.5 × 160), and UpdateMaskPos keeps the growing mask centred on
			// every step.
			seq.Add(Tween.To(MainMask, fadeTimeDuration, new TweenProperties(new
			{
				Width = AnchorBounds.Width,
			})
			{
				Ease = Ixtarex.Engine.UI.Animation.Easing.Linear.EaseNone,
				Delay = fadeTimeDuration * 3.5f,
				OnUpdate = UpdateMaskPos,
				OnComplete = UpdateMaskPos,
			}));

			seq.Add(Tween.To(content, fadeTimeDuration * 2.5f, new TweenProperties(new
			{
				Alpha = 1f,
			})
			{
				Ease = Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut,
				Delay = fadeTimeDuration * 4.5f,
			}));
			seq.Play(0);
		}

		/// <summary>
		/// Moves the centred mask 80 to the right, and MaskXPart3 then returns it, for example 780
		/// → 860 → 780.
		/// </summary>
		private void MaskXPart2(object sender)
		{
			int fadeTimeDuration = 160;

			var maskTargetX = AnchorBounds.X + AnchorBounds.Width * 0.5f - _initMaskWidth * 0.5f;

			_maskTween = Tween.To(MainMask, fadeTimeDuration, new TweenProperties(new
			{
				X = maskTargetX + 80,
			})
			{
				Ease = Ixtarex.Engine.UI.Animation.Easing.Linear.EaseNone,
				OnComplete = MaskXPart3,
			});
		}

		private void MaskXPart3(object sender)
		{
			int fadeTimeDuration = 160;

			var maskTargetX = AnchorBounds.X + AnchorBounds.Width * 0.5f - _initMaskWidth * 0.5f;
			_maskTween = Tween.To(MainMask, fadeTimeDuration, new TweenProperties(new
			{
				X = maskTargetX,
			})
			{
				Ease = Ixtarex.Engine.UI.Animation.Easing.Linear.EaseNone,
			});
		}

		private void UpdateMaskPos(object sender)
		{
			MainMask.X = AnchorBounds.X + AnchorBounds.Width * 0.5f - MainMask.Width * 0.5f;
		}
	}
}
