/*
 * Shows a recap after an in-app purchase, then animates the purchased tokens into the HUD before
 * closing. Show reads the item list from the popup args and picks one of two boxes: a single-token
 * box or a multi-item unlock box. When that box finishes animating, or the user taps close,
 * continue or the blocker, ShowTokenCollection hands the same list to the root's deposit
 * displayer. For a single item, the displayer's completion event leads to OnAllTrailComplete,
 * which unfreezes the HUD and schedules Hide. Destroy stops that scheduled call, clears the
 * currency highlight and detaches the box and blocker handlers.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game;
using Game.Components.CRM;
using Game.Data;
using UserInterface.Menus.HUD;
using UserInterface.Menus.HUD.Controls;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Popups.LevelUp;
using UserInterface.Config;
using Ixtarex.Aspects;

namespace UserInterface.Popups.IAPBundlePopup
{
	public class IAPPurchaseRecapPopup : PopupBase
	{
		private RectangleSprite _blocker;

		private LevelUpUnlockBox _levelUpUnlockBox;

		private IReadOnlyList<BundleItem> _dataList;

		private SingleTokenRecapBox _singleTokenRecapBox;

		private Tween _delay;

		public IAPPurchaseRecapPopup()
		{
		}

		protected override void ElementsSetup()
		{
			base.ElementsSetup();

			Rectangle viewPort = base.LocalViewport;
			// A full-viewport layer kept at an almost-zero alpha, so it is effectively invisible;
			// OnAnimDone later wires its taps to OnClose.
			_blocker = new RectangleSprite(viewPort, Color32.Black, Color32.Black, 1f, -1.0f, -1.0f);
			_blocker.Alpha = 0.00001f;
			AddChild(_blocker);

			_singleTokenRecapBox = new SingleTokenRecapBox();
			_singleTokenRecapBox.Visible = false;
			AddChild(_singleTokenRecapBox);

			_singleTokenRecapBox.X = viewPort.X + viewPort.Width * 0.5f - _singleTokenRecapBox.AnchorBounds.Width * 0.5f;
			// The top bar height is subtracted and then added back, so the two cancel. For
			// example, with Y=0, Height=1000, bar 100 and box height 200: 0 + (500 - 100) - 100 +
			// 100 = 400, which is vertically centred.
			_singleTokenRecapBox.Y = viewPort.Y + (viewPort.Height * 0.5f - HUD.topBarHeight) - _singleTokenRecapBox.AnchorBounds.Height * 0.5f + HUD.topBarHeight;

			_levelUpUnlockBox = new LevelUpUnlockBox(LevelUpUnlockBox.RecapBoxMode.IAPRecap);
			_levelUpUnlockBox.Visible = false;
			AddChild(_levelUpUnlockBox);

			_levelUpUnlockBox.X = viewPort.X + viewPort.Width * 0.5f - _levelUpUnlockBox.AnchorBounds.Width * 0.5f;
			_levelUpUnlockBox.Y = viewPort.Y + viewPort.Height * 0.5f - _levelUpUnlockBox.AnchorBounds.Height * 0.5f;
		}

		private void OnTapContinue()
		{
			ShowTokenCollection();
			Hide();
		}

		public override void Show(PopupData data)
		{
			base.Show(data);

			// Precondition: data.Data must be an IAPPurchaseRecapPopupArgs, or the cast yields
			// null.
			_dataList = (data.Data as IAPPurchaseRecapPopupArgs).ItemList;

			// Exactly one item that is not a BUNDLE takes the single-token path, for example one
			// pack of gems. A lone bundle, or any list of two or more items, goes to the unlock
			// box.
			if (_dataList.Count == 1 && _dataList[0].Token.Type != Token.EType.BUNDLE)
			{
				_singleTokenRecapBox.Visible = true;

				_singleTokenRecapBox.SetContent(_dataList[0]);

				// The HUD highlight matches the purchased currency; any other single token
				// highlights the whole screen instead.
				HUD hud = Root.MenuStack.GetMenuByType(typeof(HUD)) as HUD;

				if (hud != null)
				{
					if (_dataList[0].Token.Id == UserInterface.Config.Constants.CURRENCYID_HARD)
					{
						hud.HighligthCurrency(HUD.HighligthCurreny.Hard);
					}
					else if (_dataList[0].Token.Id == UserInterface.Config.Constants.CURRENCYID_SOFT)
					{
						hud.HighligthCurrency(HUD.HighligthCurreny.Soft);
					}
					else if (_dataList[0].Token.Id == UserInterface.Config.Constants.CURRENCYID_KEYS)
					{
						hud.HighligthCurrency(HUD.HighligthCurreny.Keys);
					}
					else
					{
						hud.HighligthScreen();
					}
				}

				// Collection starts by itself when this animation ends, with no tap needed.
				_singleTokenRecapBox.AnimationDone += OnSingleTokenAnimDone;
				_singleTokenRecapBox.StartAnimation();
			}
			else
			{
				_levelUpUnlockBox.Visible = true;

				// BOOST tokens are left out here and in the collection animation, so the two lists
				// stay the same.
				_levelUpUnlockBox.SetContent(_dataList.Where(bi => bi.Token.Type != Token.EType.BOOST).ToList());

				// Input stays off until OnAnimDone turns it back on, so the buttons cannot be
				// tapped mid-animation.
				_levelUpUnlockBox.MouseChildren = _levelUpUnlockBox.MouseEnabled = false;

				_levelUpUnlockBox.OnAnimationDone += OnAnimDone;

				_levelUpUnlockBox.CloseButton.TouchTap += OnClose;

				_levelUpUnlockBox.ContinueButton.TouchTap += OnClose;

				_levelUpUnlockBox.StartAnimation();
			}
		}

		public override void OnBackKeyPress()
		{
			ShowTokenCollection();
			base.OnBackKeyPress();
		}

		private void ShowTokenCollection()
		{
			// Nothing is animated once the popup is off the stage; the viewport centre is
			// converted to global coordinates as the start point of the trail.
			if (this.Stage != null)
			{
				RootAction rootAction = Root as RootAction;
				Rectangle viewPort = LocalViewport;
				Vector2 startPoint = new Vector2(viewPort.X + viewPort.Width * 0.5f, viewPort.Y + viewPort.Height * 0.5f);
				startPoint = Parent.LocalToGlobal(startPoint);

				// Matches Show: only exactly one non-bundle item takes the single-token path and
				// reads _dataList[0]; everything else uses the list animation.
				if (!(_dataList.Count == 1 && _dataList[0].Token.Type != Token.EType.BUNDLE))
				{
					rootAction.DepositWidthdrawDisplayer.ShowCollectTokenList(_dataList.Where(bi => bi.Token.Type != Token.EType.BOOST).ToList(), startPoint);
				}
				else
				{
					var hud = rootAction.MenuStack.GetMenuByType(typeof(HUD)) as HUD;
					// The button stays null for any token other than the three currencies. That
					// case falls back to the generic single-token deposit animation.
					CurrencyButton button = null;

					if (_dataList[0].Token.Id == UserInterface.Config.Constants.CURRENCYID_SOFT)
					{
						button = hud.CoinButton;
					}
					else if (_dataList[0].Token.Id == UserInterface.Config.Constants.CURRENCYID_HARD)
					{
						button = hud.GemsButton;
					}
					else if (_dataList[0].Token.Id == UserInterface.Config.Constants.CURRENCYID_KEYS)
					{
						button = hud.KeysButton;
					}

					if (button == null)
					{
						rootAction.DepositWidthdrawDisplayer.OnTokenDepositAnimDone += OnAllTrailComplete;
						rootAction.DepositWidthdrawDisplayer.ShowCollectSingleToken(_dataList[0].Token, _dataList[0].Quantity, startPoint);
					}
					else
					{
						// The last argument is the negation of ResumeTransaction, so a resumed
						// transaction passes false.
						bool isResumeTransaction = (this.data.Data as IAPPurchaseRecapPopupArgs).ResumeTransaction;
						Vector2 endPoint = (new Vector2(button.X + button.AnchorBounds.Width * 0.5f, button.Y + button.AnchorBounds.Height * 0.5f));
						endPoint = button.Parent.LocalToGlobal(endPoint);
						rootAction.DepositWidthdrawDisplayer.OnIAPTrailAllComplete += OnAllTrailComplete;
						rootAction.DepositWidthdrawDisplayer.ShowIAPCollect(_dataList[0].Token, _dataList[0].Quantity, startPoint, endPoint, !isResumeTransaction);
					}
				}
			}
		}

		/// <summary>
		/// Only one of these two events was subscribed, depending on the path taken, so both are
		/// removed.
		/// </summary>
		private void OnAllTrailComplete()
		{
			(Root as RootAction).DepositWidthdrawDisplayer.OnTokenDepositAnimDone -= OnAllTrailComplete;
			(Root as RootAction).DepositWidthdrawDisplayer.OnIAPTrailAllComplete -= OnAllTrailComplete;

			// The delayed call is kept in _delay so Destroy can stop it if the popup goes away
			// first.
			_delay = Tween.DelayedCall(850, CallHide);

			HUD hud = Root.MenuStack.GetMenuByType(typeof(HUD)) as HUD;
			hud.IsUpdateFrozen = false;
		}

		private void CallHide(object sender)
		{
			Hide();
		}

		private void OnClose(object sender, TouchEventArgs touchEvent)
		{
			ShowTokenCollection();
			Hide();
		}

		private void OnSingleTokenAnimDone()
		{
			ShowTokenCollection();
		}

		private void OnAnimDone()
		{
			// The blocker only closes the popup after the unlock animation, never during it.
			_blocker.TouchTap += OnClose;

			_levelUpUnlockBox.OnAnimationDone -= OnAnimDone;

			_levelUpUnlockBox.MouseChildren = _levelUpUnlockBox.MouseEnabled = true;
		}

		protected override void Destroy(object sender, System.EventArgs e)
		{
			_delay?.Stop();

			// Show highlights a currency only when the list holds a single item, so the highlight
			// is removed only in that case.
			if (_dataList.Count == 1)
			{
				HUD hud = Root.MenuStack.GetMenuByType(typeof(HUD)) as HUD;

				if (hud != null)
				{
					hud.RemoveCurrencyHighlight();
				}
			}

			_singleTokenRecapBox.AnimationDone -= OnSingleTokenAnimDone;

			_blocker.TouchTap -= OnClose;

			_levelUpUnlockBox.OnAnimationDone -= OnAnimDone;

			_levelUpUnlockBox.CloseButton.TouchTap -= OnClose;

			_levelUpUnlockBox.ContinueButton.TouchTap -= OnClose;

			base.Destroy(sender, e);
		}
	}

	/// <summary>
	/// The popup's input. ShowTokenCollection reads ResumeTransaction, which defaults to false.
	/// </summary>
	public class IAPPurchaseRecapPopupArgs
	{
		public GameItemData BundleData;

		public IReadOnlyList<BundleItem> ItemList;

		public bool ResumeTransaction = false;
	}
}
