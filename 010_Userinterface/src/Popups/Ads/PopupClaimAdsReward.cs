/*
 * Shows a centred popup with a rewarded token and its quantity, plays an entrance animation, and
 * lets the player claim the reward. Show reads the args and dims the screen with the blocker
 * sprite built in ElementsSetup. It also turns off mouse input on the freemium bar and starts
 * staggered tweens; the claim button becomes clickable only when the last tween finishes. Clicking
 * shrinks and fades the popup, then a delayed call fades the blocker and hands the token to the
 * deposit displayer. When that fade ends the popup hides, and Hide restores input, removes the
 * blocker and stops the stored tweens.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Popups.IAPBundlePopup.Component;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Popups;
using Ixtarex.Engine.UI.Animation;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Utilities;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Managers;
using Game.Utils;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.VSS;
using Ixtarex.Aspects;
using System.Runtime.CompilerServices;

namespace UserInterface.Popups.Ads
{
	[UIAsset("Menus/UITemplates/popup/ads_popup/popup_claim_ads_reward.ui"), UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Popups\\Ads\\PopupClaimAdsReward.cs", "", 19)]
	public class PopupClaimAdsReward : PopupBase, IFastAccess
	{
		public PopupClaimAdsReward()
		{
		}

		protected override void ElementsSetup()
		{
			base.ElementsSetup();

			Rectangle rectLocalViewport = LocalViewport;

			// Start point to center the aanchorbounds:
			this.NormalizedPivot = new Vector2(0.5f, 0.5f);
			this.TokenImage.NormalizedPivot = new Vector2(0.5f, 0.5f);
			this.ClaimButton.NormalizedPivot = new Vector2(0.5f, 0.5f);

			// Centres the popup in the viewport; for example, a viewport at X 0 with width 1280
			// and a popup width of 600 gives X = 0 + 640 - 300 = 340.
			this.X = rectLocalViewport.X + rectLocalViewport.Width * 0.5f - this.AnchorBounds.Width * 0.5f;
			this.Y = rectLocalViewport.Y + rectLocalViewport.Height * 0.5f - this.AnchorBounds.Height * 0.5f;


			RootManager rootMan = DisplayObjectUtilities.GetRoot(this.Stage);
			// The blocker is created only when a root is found, covering the popup layer's
			// viewport in half-transparent black.
			if (rootMan != null)
			{

				_blocker = new RectangleSprite(rootMan.LayerPopUps.LocalViewport, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1f, -1, -1);
				_blocker.Alpha = 0.5f;

			}
		}

		public override void Hide()
		{
			RootManager rootMan = DisplayObjectUtilities.GetRoot(this.Stage);
			// Undoes the input lock that Show puts on the freemium bar.
			rootMan.LayerFreemiumBar.MouseEnabled = rootMan.LayerFreemiumBar.MouseChildren = true;
			rootMan.LayerPopUps.RemoveChild(_blocker);
            

			// Stops every stored tween so none keeps animating or firing callbacks on a hidden
			// popup.
			_windowAnim?.Stop();
			_tokenAnim?.Stop();
			_tokenDelay?.Stop();
			_titleAnim?.Stop();
			_descAnim?.Stop();
			_quantityAnim?.Stop();
			_buttonAnim?.Stop();
			_bgAnim?.Stop();
			_blockerAnim?.Stop();

			base.Hide();
		}

		[FastAccess]
		private PopupClaimAdsRewardArgs _data;

		[FastAccess]
		private RectangleSprite _blocker;

		/// <summary>
		/// Tween handles are kept only so Hide can stop them.
		/// </summary>
		[FastAccess]
		private Tween _windowAnim;

		[FastAccess]
		private Tween _tokenAnim;

		[FastAccess]
		private Tween _tokenDelay;

		[FastAccess]
		private Tween _titleAnim;

		[FastAccess]
		private Tween _descAnim;

		[FastAccess]
		private Tween _quantityAnim;

		[FastAccess]
		private Tween _buttonAnim;

		[FastAccess]
		private Tween _bgAnim;

		[FastAccess]
		private Tween _blockerAnim;

		[FastAccess]
		private BitmapBase Bg;

		[FastAccess]
		private TextBase Title;

		[FastAccess]
		private TextBase Description;

		[FastAccess]
		private BitmapBase TokenImage;

		[FastAccess]
		private IAPButton ClaimButton;

		[FastAccess]
		private TextBase Quantity;





		public override void Show(PopupData data)
		{
			base.Show(data);


			_data = data.Data as PopupClaimAdsRewardArgs;

			if (_data != null)
			{
				TokenImage.Img = _data.Token.ProductionWheelIcon;
                Quantity.Text = "x" + TextUtilities.FormatNumber(_data.Quantity);
			}

			// The button stays disabled until SetButtonActive runs at the end of the entrance
			// animation.
			ClaimButton.SetLabel("menu.CLAIM".LocString());

			ClaimButton.onClick += OnClickClaim;

			RootManager rootMan = DisplayObjectUtilities.GetRoot(this.Stage);
			rootMan.LayerFreemiumBar.MouseEnabled = rootMan.LayerFreemiumBar.MouseChildren = false;
			// Index 0 places the blocker beneath the popups already in that layer.
			rootMan.LayerPopUps.AddChildAt(_blocker, 0);



			// Hit zone matches the token image's size and position so hovering the token shows its
			// tooltip with description.
			ToolTipHitZone h = new ToolTipHitZone(TokenImage.Width, TokenImage.Height, null, 0f);
			h.X = TokenImage.X;
			h.Y = TokenImage.Y;
			h.TooltipData = new UserInterface.Components.Info.TokenToolTipData(_data.Token);
			h.TooltipData.ShowDesc = true;
			this.AddChild(h);

			this.ClaimButton.Button.interactable = false;

			StartAnimation();

            
			AudioGlobalActorComponent audETGC = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
			audETGC.StartAction("play_ads_thankyou");
		}

		private void StartAnimation()
		{
			const float DURATION = 420f;
            Title.Alpha = 0f;
            Description.Alpha = 0f;
            ClaimButton.Alpha = 0f;
            Quantity.Alpha = 0f;
			float bgScaleX = ScaleX;
			float tokenScaleX = TokenImage.ScaleX;
			float mmTargetScaleX = ClaimButton.ScaleX;
			this.ScaleX = this.ScaleY = 0.4f;
			this.TokenImage.Alpha = 0f;
			this.ClaimButton.ScaleX = this.ClaimButton.ScaleY = 0.65f;
			this.TokenImage.ScaleX = this.TokenImage.ScaleY = 0.1f;

			// The second TweenProperties argument is the start offset; with DURATION 420 the text
			// fades over 252–462, the token over 466.2–676.2 and the button over 596.4–806.4. Both
			// axes return to the X scale captured before shrinking.
			this._windowAnim = Tween.To(this, DURATION,
				new TweenProperties(new { ScaleX = bgScaleX, ScaleY = bgScaleX },
					0,
					Back.EaseOut)
			);
			this._tokenAnim = Tween.To(this.TokenImage, DURATION * 0.5f,
				new TweenProperties(new { Alpha = 1f, ScaleX = tokenScaleX, ScaleY = tokenScaleX },
					DURATION * 1.11f,
					Back.EaseOut)
			);
			this._titleAnim = Tween.To(this.Title, DURATION * 0.5f,
				new TweenProperties(new { Alpha = 1f },
					DURATION * 0.60f,
					Quartic.EaseOut)
			);
			this._descAnim = Tween.To(this.Description, DURATION * 0.5f,
				new TweenProperties(new { Alpha = 1f },
					DURATION * 0.60f,
					Quartic.EaseOut)
			);
			this._quantityAnim = Tween.To(this.Quantity, DURATION * 0.5f,
				new TweenProperties(new { Alpha = 1f },
					DURATION * 0.60f,
					Quartic.EaseOut)
			);
            this._buttonAnim = Tween.To(this.ClaimButton, DURATION * 0.5f,
				new TweenProperties(new { Alpha = 1f, ScaleX = mmTargetScaleX, ScaleY = mmTargetScaleX },
					DURATION * 1.42f,
					Back.EaseOut) { OnComplete = this.SetButtonActive }
			);
		}


        private void SetButtonActive(object sender)
        {
            this.ClaimButton.Button.interactable = true;
		}






		private void OnClickClaim()
		{
            // Disabling the button at once blocks repeated claims during the exit animation.
            this.ClaimButton.Button.interactable = false;

            const float DURATION = 420f;
            // This reuses the _tokenAnim field for a tween on the whole popup: it fades and
            // shrinks to 0.01 over 350 after a 400 offset.
            this._tokenAnim = Tween.To(this, 350f,
               new TweenProperties(new { Alpha = 0f, ScaleX = 0.01f, ScaleY = 0.01f },
                   400f,
                   Back.EaseIn)
           );

            this._tokenDelay = Tween.DelayedCall(450f, this.OnTokenDelay);
        }

		private void OnTokenDelay(object sender)
		{



            // The blocker fades nearly to zero over 850 after a 450 offset, and its completion
            // hides the popup.
            this._blockerAnim = Tween.To(this._blocker, 850f,
                new TweenProperties(new { Alpha = 0.0001f },
                    450f,
                    Quartic.EaseOut) { OnComplete = this.AnimDone }
            );

            RootManager rootMan = DisplayObjectUtilities.GetRoot(this.Stage);       
		    // Start point is the token's centre shifted 30 left and 10 down in popup coordinates,
		    // converted to global space for the collect effect.
		    Vector2 gl = new Vector2(TokenImage.X + TokenImage.Width * 0.5f - 30f, TokenImage.Y + TokenImage.Height * 0.5f + 10f);
            gl = this.LocalToGlobal(gl);
            (rootMan as RootAction).DepositWidthdrawDisplayer.ShowCollectSingleToken(_data.Token, _data.Quantity, gl);
		}

		private void AnimDone(object sender)
		{
			this.Hide();
		}

		private void InitializeEvents()
		{
		}
	}
}
