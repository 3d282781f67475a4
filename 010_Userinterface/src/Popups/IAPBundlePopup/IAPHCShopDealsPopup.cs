/*
 * Shows a modal deals popup made of two children: a half-transparent black blocker sized to the
 * viewport, and content loaded from a UI template and centred in the popup. Tapping the blocker,
 * pressing the content's close button or following its redirect fades the whole popup out. When
 * the fade completes, ClosePopup unhooks the content's events, removes both children and hides the
 * popup. The redirect also pushes the store menu opened on the HC shop tab before fading, while
 * the back key hides the popup at once with no fade.
 */
using System;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using static Ixtarex.Engine.UI.Animation.Tween;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Firebase;
using Ixtarex.Firebase.DynamicLinks;
using Ixtarex.Logs;
using Ixtarex.Util;
using UserInterface.Controls;
using UserInterface.Menus.Store;
using UserInterface.Widgets;
using Game.Components.CRM;

namespace UserInterface.Popups.IAPBundlePopup
{
	class IAPHCShopDealsPopup : IAPPopup
	{
		private IAPHCShopDealsContentPopup _popupContent;
		private RectangleSprite _block;

		public IAPHCShopDealsPopup(): base () 
		{
		}

		public override void Show(PopupData data)
		{
			base.Show(data);
			Rectangle viewPort = LocalViewport;
			AnchorBounds = viewPort;
			_popupContent = DisplayObject.CreateFromFile("Menus/UITemplates/popup/crm/iap_hcshop_deals_popup_template.ui") as IAPHCShopDealsContentPopup;
			AddChild(_popupContent);
			// Parent-relative centre anchors keep the content centred within the AnchorBounds set
			// to the viewport above.
			_popupContent.AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Parent;
			_popupContent.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Center;
			_popupContent.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Center;
			// Both handlers are detached again in ClosePopup before the content is removed.
			_popupContent.OnGoToRedirect += OnGoToHCShop;
			_popupContent.OnCloseButtonClick += HidePopupAnim;
			_popupContent.PlayAnim();

		}

		private void OnGoToHCShop()
		{
			StoreMenuArgs args = new StoreMenuArgs();
			args.SelectedTab = StoreMenu.EStoreSection.HcShop;
			// If Root is null no store menu is pushed, but the popup still fades out.
			Root?.MenuStack.Push(typeof(StoreMenu), args);
			HidePopupAnim();
		}

		protected override void AddBaseEventListeners() {
			base.AddBaseEventListeners();
		}

		protected override void RemoveBaseEventListeners() {
			_block.TouchTap -= HidePopup;
			base.RemoveBaseEventListeners();
		}

		protected override void Destroy(object sender, EventArgs e)
		{
			base.Destroy(sender, e);
		}

		protected override void ElementsSetup () {
			Rectangle viewPort = LocalViewport;
			// The blocker spans the whole local viewport, so any tap outside the content lands on
			// it.
			_block = new RectangleSprite(viewPort, Color32.Black, Color32.Black, 1F, -1F, -1F);
			_block.Name = "_blocker";
			_block.Alpha = 0.5F;
			_block.TouchTap += HidePopup;
			AddChild(_block);
		}

		public override void OnBackKeyPress()
		{
			// Calls Hide directly, skipping the fade and the child removal done in ClosePopup.
			Hide();
		}

		void HidePopup (object sender, TouchEventArgs touchEvent)
		{
			// Unsubscribing first means extra taps during the fade start no further tweens.
			_block.TouchTap -= HidePopup;
			HidePopupAnim();
		}

		void HidePopupAnim()
		{
			// Tweens this popup's alpha, covering content and blocker, to 0.01 over 450 with a
			// quartic ease-in, then calls ClosePopup.
			Tween.To(this, 450f, new TweenProperties(
				new { alpha = 0.01F }, 0, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseIn
				) { OnComplete = ClosePopup }
			);
		}

		void ClosePopup(object obj)
		{
			// The content is null if ClosePopup runs before Show has created it.
			if(_popupContent != null)
			{
				_popupContent.OnGoToRedirect -= OnGoToHCShop;
				_popupContent.OnCloseButtonClick -= HidePopupAnim;
				RemoveChild(_popupContent);
			}
			RemoveChild(_block);
			Hide();
		}
	}
}
