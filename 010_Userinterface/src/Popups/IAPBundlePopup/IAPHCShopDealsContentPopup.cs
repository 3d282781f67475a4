/*
 * Shows a deals popup with a close button and an action button, a row of animated token views and
 * a mask reveal animation. Init either rebuilds the two buttons in code inside ButtonsContainer or
 * uses the ones already set. It then hooks their clicks, numbers and starts the token views, and
 * lays out the popup for the viewport and safe area. A close click goes to OnCloseButtonClick and
 * an action click goes to the OnGoToRedirect delegate. PlayAnim moves the mask to the centre,
 * bounces it 80 units right and back through MaskXPart2 and MaskXPart3, widens it to full width
 * while keeping it centred, and fades the content in.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils;
using System;
using System.ComponentModel;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Popups.IAPBundlePopup
{
    [UIAsset("Menus/UITemplates/popup/crm/iap_hcshop_deals_popup_template.ui"), UIDesignerAttribute("D:\\projects\\grease\\local_game\\UserInterface\\Popups\\IAPBundlePopup\\IAPHCShopDealsContentPopup.cs", "", 20)]
    internal class IAPHCShopDealsContentPopup : IAPPopupContentBase
    {
        #region UI sprite references
        [Category("Sprites")]
        public UserInterface.Controls.BitmapBase BgBitmap { get; set; }

        [Category("Sprites")]
        public ContainerControl Content { get; set; }

        [Category("Sprites")]
        public ContainerControl TokenContainer { get; set; }

        [Category("Sprites")]
        public ContainerControl ButtonsContainer { get; set; }

        [Category("Sprites")]
        public RectangleSprite MainMask { get; set; }

        [Category("Sprites")]
        public FancyButton CloseButton { get; set; }

        [Category("Sprites")]
        public FancyButton ActionButton { get; set; }

        [Category("Sprites")]
        public UserInterface.Controls.TextBase Title { get; set; }

        [Category("Sprites")]
        public UserInterface.Controls.TextBase Description { get; set; }
        #endregion

        protected override void Init(object sender, EventArgs e)
        {
            base.Init(sender, e);

            // When the container exists, its children are cleared and two new buttons replace any
            // CloseButton or ActionButton set before.
            if (ButtonsContainer != null)
            {
                ButtonsContainer.RemoveAllChildren();
                
                CloseButton = MenuUtils.CreatePlainColorButton(LocStringExtensions.LocString("menu.MAYBE_LATER", false), 32, 400, 80);
                CloseButton.Name = "LaterButton";
                
                ButtonsContainer.AddChild(CloseButton);
                
                ActionButton = MenuUtils.CreateNewUIColorButton(LocStringExtensions.LocString("menu.GO", false), 400, 80, 0xFFEA00);
                ActionButton.Name = "GoButton";
                
                ButtonsContainer.AddChild(ActionButton);

                (ActionButton as FancyButtonAnimated).StartFocusAnimation(true);
            }

            // The click handlers are attached only here, after the buttons may have been rebuilt,
            // so they are attached to the buttons actually shown.
            if (ActionButton != null)
            {
                ActionButton.onClick += OnActionClicked;
                (ActionButton as FancyButtonAnimated).StartFocusAnimation(true);
            }

            if (CloseButton != null)
                CloseButton.onClick += OnCloseButton;

            if (TokenContainer != null)
            {
                // ix counts only IAPTokenView children, so other children get no index. For
                // example, children token, label, token get indexes 0 and 1.
                int ix = 0;
                foreach (DisplayObject c in TokenContainer.Children)
                {
                    if (c is UserInterface.Popups.IAPBundlePopup.Component.IAPTokenView)
                    {
                        (c as UserInterface.Popups.IAPBundlePopup.Component.IAPTokenView).Index = ix;
                        (c as UserInterface.Popups.IAPBundlePopup.Component.IAPTokenView).StartAnimation();
                        ix++;
                    }
                }
            }

            UpdateSizeAndPositions();
        }

        private void OnCloseButton()
        {
            OnCloseButtonClick?.Invoke();
        }

        public delegate void OnGO();
        /// <summary>
        /// Public delegate set by the caller; a null value makes the action click do nothing.
        /// </summary>
        public OnGO OnGoToRedirect;
        private void OnActionClicked()
        {
            OnGoToRedirect?.Invoke();
        }

        TweenCancellationToken _cancellationToken;
        Tween _maskTween;

        public void PlayAnim()
        {
            // The previous run's token is invoked before a new one replaces it.
            if (_cancellationToken != null)
                _cancellationToken.Invoke(false);

            _cancellationToken = new TweenCancellationToken();
            TweenSequence tweenSequence = new TweenSequence(cancellationToken:_cancellationToken);
            // The width is kept in a field because MaskXPart2 and MaskXPart3 compute the same
            // centred X from it.
            _initMaskWidth = 360;

            MainMask.HAnchor = HorizontalAnchor.None;
            MainMask.X = 0;
            MainMask.Width = _initMaskWidth;

            Content.Alpha = 0;

            int duration = 160;

            // For example, X 0 and width 1080 give 0 + 540 - 180 = 360.
            float finalX = AnchorBounds.X + AnchorBounds.Width * 0.5f - _initMaskWidth * 0.5f;

            tweenSequence.Add(Tween.To(MainMask, duration, new TweenProperties(new { X = finalX }) { Ease = Easing.Linear.EaseNone, OnComplete = MaskXPart2 }));
            // The delay is 3.5 × 160 = 560. While the width grows, UpdateMaskPos re-centres the
            // mask on every update.
            tweenSequence.Add(Tween.To(MainMask, duration, new TweenProperties(new { Width = AnchorBounds.Width }) { Ease = Easing.Linear.EaseNone , Delay = duration * 3.5f, OnUpdate = UpdateMaskPos, OnComplete = UpdateMaskPos }));
            // The fade lasts 2.5 × 160 = 400 and waits 4.5 × 160 = 720.
            tweenSequence.Add(Tween.To(Content, duration * 2.5f, new TweenProperties(new { Alpha = 1f }) { Ease = Easing.Quartic.EaseOut, Delay = duration * 4.5f }));

            tweenSequence.Play();
        }

        int _initMaskWidth;
        private void MaskXPart2(object sender)
        {            
            int duration = 160;

            float finalX = AnchorBounds.X + AnchorBounds.Width * 0.5f - _initMaskWidth * 0.5f;
            // Overshoots the centred X by 80 units, and MaskXPart3 brings the mask back.
            _maskTween = Tween.To(MainMask, duration, new TweenProperties(new { X = finalX + 80 }) { Ease = Easing.Linear.EaseNone, OnComplete = MaskXPart3 });
        }

        private void MaskXPart3(object sender)
        {
            int duration = 160;

            float finalX = AnchorBounds.X + AnchorBounds.Width * 0.5f - _initMaskWidth * 0.5f;
            _maskTween = Tween.To(MainMask, duration, new TweenProperties(new { X = finalX}) { Ease = Easing.Linear.EaseNone });
        }

        private void UpdateMaskPos(object sender)
        {
            // For example, a width of 720 inside a 1080 popup at X 0 gives X = 180.
            MainMask.X = AnchorBounds.X + AnchorBounds.Width * 0.5f - MainMask.Width * 0.5f;
        }

        private void UpdateSizeAndPositions()
        {
            if (Content == null)
                return;

            // The background height is used when it is set and non-zero; otherwise Content's own
            // height is used.
            float desiredHeight = !float.IsNaN(BgBitmap.Height) && BgBitmap.Height != 0 ? BgBitmap.Height : Content.AnchorBounds.Height;
            AnchorBounds = this.LocalViewport;
            if (!float.IsNaN(BgBitmap.Height) && BgBitmap.Height != 0)
            {
                // The viewport width is kept, but the height becomes the background's, and the
                // mask height matches it.
                AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, BgBitmap.Height);
                this.MainMask.Height = BgBitmap.Height;
            }

            PlatformInfo.SafeAreaInsets sa = PlatformInfo.SafeArea;
            // The width loses the left and right safe-area insets. For example, 1080 with insets
            // of 40 each gives 1000, so Title and Description get 800 and Title X is 500 - 400 =
            // 100.
            Content.AnchorBounds = new Rectangle(AnchorBounds.X, AnchorBounds.Y, AnchorBounds.Width - (sa.Left + sa.Right), desiredHeight);

            Title.Width = Description.Width = Content.AnchorBounds.Width * 0.8f;
            Title.X = Content.AnchorBounds.Width * 0.5f - Title.Width * 0.5f;

            if(TokenContainer != null)
                TokenContainer.AnchorBounds = new Rectangle(0, 0, Content.AnchorBounds.Width, Content.AnchorBounds.Height * 0.5f);
        }

        protected override void Destroy(object sender, EventArgs e)
        {
            // The handlers are removed before base.Destroy runs.
            if (ActionButton != null)
                ActionButton.onClick -= OnActionClicked;

            if (CloseButton != null)
                CloseButton.onClick -= OnCloseButton;

            base.Destroy(sender, e);
        }
    }
}
