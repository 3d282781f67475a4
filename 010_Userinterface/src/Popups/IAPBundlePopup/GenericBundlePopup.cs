/*
 * Fills and animates popup content for one in-app purchase bundle: title, rebate box, timer box,
 * purchase-limit text and price button, plus purchase and info buttons. The list overload keeps
 * only the first bundle and applies safe-area padding. It then calls the per-item overload with
 * null callbacks, so in that path the buttons raise only the OnPurchaseClick and OnInfoClick
 * events. Init subscribes the button handlers and Destroy unsubscribes them and stops running
 * tweens. PlayAnim slides and widens a mask, then fades the containers in; part of the mask
 * movement chains through OnComplete handlers outside the sequence.
 */
using System;
using System.Collections.Generic;
using Game.Components.CRM;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Widgets;
using UserInterface.Controls;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Popups.IAPBundlePopup
{
    [UIAsset("Menus/UITemplates/popup/crm/iap_base_bundle_template.ui")]
    [UIDesigner]
    public class GenericBundlePopup : IAPPopupContentBase
    {
        private Action<GameItemData> _onBuy;
        private Action<GameBundleItemData> _onInfo;
        /// <summary>
        /// Alias over the inherited _data field, so the base class and this class read and write
        /// the same bundle.
        /// </summary>
        private GameBundleItemData _dataList { get { return _data; } set { _data = value; } }
        /// <summary>
        /// Cancels the sequence built by PlayAnim; it is replaced on each PlayAnim call and invoked
        /// again on Destroy.
        /// </summary>
        private TweenCancellationToken _cancellationToken;
        /// <summary>
        /// Holds the latest tween from the MaskXPart2/MaskXPart3 chain, which is not part of the
        /// sequence, so Destroy can stop it separately.
        /// </summary>
        private Tween _maskTween;

        private ContainerControl MainContainer;

        private RectangleSprite MainContainerMask;

        /// <summary>
        /// Each of these properties looks the child up by name on every access; the as cast yields
        /// null if the child is missing or of another type, and callers would then throw.
        /// </summary>
        private ContainerControl LeftContainer
        {
            get { return MainContainer.GetChildByName("LeftContainer") as ContainerControl; }
        }

        private ContainerControl RightContainer
        {
            get { return MainContainer.GetChildByName("RightContainer") as ContainerControl; }
        }

        private ContainerControl CenterContainer
        {
            get { return MainContainer.GetChildByName("CenterContainer") as ContainerControl; }
        }

        private ContainerControl BgContainer
        {
            get { return MainContainer.GetChildByName("BgContainer") as ContainerControl; }
        }

        private RectangleSprite _mainContainerMask
        {
            get { return GetChildByName("MainContainerMask") as RectangleSprite; }
        }

        private TextBase _title
        {
            get { return LeftContainer.GetChildByName("Title") as TextBase; }
        }

        private IAPRebateBox _rebateBox
        {
            get { return LeftContainer.GetChildByName("IAPRebateBox") as IAPRebateBox; }
        }

        private IAPTimeBox _timeBox
        {
            get { return LeftContainer.GetChildByName("IAPTimeBox") as IAPTimeBox; }
        }

        private IAPButton _infoButton
        {
            get { return RightContainer.GetChildByName("InfoButton") as IAPButton; }
        }

        private IAPButton _purchaseButton
        {
            get { return RightContainer.GetChildByName("PurchaseButton") as IAPButton; }
        }

        private TextBase _purchaseLimit
        {
            get { return RightContainer.GetChildByName("PurchaseLimit") as TextBase; }
        }

        public GenericBundlePopup() : base() { }

        public override void SetContent(List<GameBundleItemData> dataList)
        {
            base.SetContent(dataList);
            // An empty list throws here, and any bundles after the first are ignored.
            _dataList = dataList[0];

            PlatformInfo.SafeAreaInsets safeArea = PlatformInfo.SafeArea;
            // The right column is padded by the right safe-area inset and the left column by the
            // left inset, keeping their content inside the safe area.
            RightContainer.Padding = new Borders(0, safeArea.Right, 0, 0);
            LeftContainer.Padding = new Borders(0, 0, 0, safeArea.Left);

            SetContent(_dataList, null, null);
        }

        public override void SetContent(GameItemData data, Action<GameItemData> onBuy, Action<GameBundleItemData> onInfo)
        {
            base.SetContent(data, onBuy, onInfo);
            _onBuy = onBuy;
            _onInfo = onInfo;
            // If data is not a GameBundleItemData, _dataList becomes null and the next lines
            // throw.
            _dataList = data as GameBundleItemData;

            LocalizationComponent locComp = Game.GameDll.World.GetGlobalComponent<LocalizationComponent>();
            _title.Text = locComp.ApplyVirtualFont(_dataList.Name, _title.FontName);
            _rebateBox.SetContent(_dataList);
            _timeBox.SetContent(_dataList);

            // Cleared first so content reused for another item does not keep an old limit when
            // Remaining is null.
            _purchaseLimit.Text = "";
            if (data.Remaining != null)
            {
                _purchaseLimit.Text = "menu.IAP_ONLY_LEFT".LocString(data.Remaining);
            }

            _purchaseButton.SetPriceOnButton(_dataList, true);
            SetTokenContent(-1);
            SetrelevantInformation();
        }

        protected override void Init(object sender, EventArgs e)
        {
            base.Init(sender, e);
            _purchaseButton.onClick += OnPurchase;
            _infoButton.onClick += OnInfo;
            (_purchaseButton.Button as FancyButtonAnimated).StartFocusAnimation(true);
        }

        private void OnPurchase()
        {
            // The callback given to SetContent runs first, then the OnPurchaseClick event; either
            // may be absent.
            _onBuy?.Invoke(_dataList);
            OnPurchaseClick?.Invoke(_dataList);
        }

        private void OnInfo()
        {
            _onInfo?.Invoke(_dataList);
            OnInfoClick?.Invoke(_dataList);
        }

        protected override void Destroy(object sender, EventArgs e)
        {
            base.Destroy(sender, e);
            _maskTween?.Stop();
            _cancellationToken?.Invoke(false);
            _purchaseButton.onClick -= OnPurchase;
            _infoButton.onClick -= OnInfo;
        }

        protected override FancyButton GetCloseButton()
        {
            return (MainContainer.GetChildByName("CloseButton") as IAPButton).Button;
        }

        public override void PlayAnim()
        {
            base.PlayAnim();

            // Cancelling the previous sequence keeps two sequences from driving the same controls
            // when PlayAnim is called again.
            _cancellationToken?.Invoke(false);
            _cancellationToken = new TweenCancellationToken();
            var seq = new TweenSequence(null, _cancellationToken);

            // The mask is reset to a 360-wide strip at the left edge before it slides in.
            MainContainerMask.HAnchor = HorizontalAnchor.Left;
            MainContainerMask.X = 0;
            MainContainerMask.Width = 360;

            BgContainer.Alpha = 0;
            CenterContainer.Alpha = 0;
            LeftContainer.Alpha = 0;
            RightContainer.Alpha = 0;

            var duration = 160;

            // Left edge that centres a 360-wide mask: for bounds X 0 and width 1280, 0 + 640 − 180
            // = 460.
            var startMaskX = MainContainer.AnchorBounds.X + MainContainer.AnchorBounds.Width * 0.5f - 180;
            // Finishing the slide starts MaskXPart2, which begins the chained mask moves.
            seq.Add(Tween.To(MainContainerMask, duration, new TweenProperties(new { X = startMaskX }) { Ease = Easing.Linear.EaseNone, OnComplete = MaskXPart2 }));
            // The width tween has a delay of 3.5 × 160 = 560; each update re-centres the mask as
            // it widens to the container's width.
            seq.Add(Tween.To(MainContainerMask, duration, new TweenProperties(new { Width = MainContainer.AnchorBounds.Width }) { Ease = Easing.Linear.EaseNone, Delay = duration * 3.5f, OnUpdate = UpdateMaskPos, OnComplete = UpdateMaskPos }));

            // Each fade-in lasts 2.5 × 160 = 400 with a delay of 4.5 × 160 = 720.
            seq.Add(Tween.To(BgContainer,       duration * 2.5f, new TweenProperties(new { Alpha = 1f }) { Ease = Easing.Quartic.EaseOut, Delay = duration * 4.5f }));
            seq.Add(Tween.To(CenterContainer,   duration * 2.5f, new TweenProperties(new { Alpha = 1f }) { Ease = Easing.Quartic.EaseOut, Delay = duration * 4.5f }));
            seq.Add(Tween.To(LeftContainer,     duration * 2.5f, new TweenProperties(new { Alpha = 1f }) { Ease = Easing.Quartic.EaseOut, Delay = duration * 4.5f }));
            seq.Add(Tween.To(RightContainer,    duration * 2.5f, new TweenProperties(new { Alpha = 1f }) { Ease = Easing.Quartic.EaseOut, Delay = duration * 4.5f }));

            seq.Play(0);
        }

        private void MaskXPart2(object sender)
        {
            var duration = 160;
            var startMaskX = MainContainer.AnchorBounds.X + MainContainer.AnchorBounds.Width * 0.5f - 180;
            // Moves the mask 80 past the centred position; MaskXPart3 then brings it back, giving
            // a short overshoot.
            _maskTween = Tween.To(MainContainerMask, duration, new TweenProperties(new { X = startMaskX + 80 }) { Ease = Easing.Linear.EaseNone, OnComplete = MaskXPart3 });
        }

        private void MaskXPart3(object sender)
        {
            var duration = 160;
            var startMaskX = MainContainer.AnchorBounds.X + MainContainer.AnchorBounds.Width * 0.5f - 180;
            // The centre is recomputed from the current bounds, so a layout change during the
            // animation is picked up.
            _maskTween = Tween.To(MainContainerMask, duration, new TweenProperties(new { X = startMaskX }) { Ease = Easing.Linear.EaseNone });
        }

        private void UpdateMaskPos(object sender)
        {
            // Keeps the mask centred for its current width: bounds X 0, width 1280 and mask width
            // 800 give 640 − 400 = 240.
            MainContainerMask.X = MainContainer.AnchorBounds.X + MainContainer.AnchorBounds.Width * 0.5f - MainContainerMask.Width * 0.5f;
        }
    }
}
