/*
 * Fills a multi-deal purchase popup from a list of bundles, with its widgets found by name inside
 * TopBarWindow's content. SetContent uses the first bundle for the title and countdown box, then
 * gives each IAPBundleView child, in child order, the bundle at the same index along with purchase
 * and info callbacks. A purchase from any view is passed on to the base's OnPurchaseClick. Advance
 * keeps per-frame updates on only while _timeLeft is positive, and each such update refreshes the
 * time box from the first bundle.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using Ixtarex.Cinematic.Player;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Logs;
using UserInterface.Widgets.FlatGrey;
using Game.Components.CRM;
using UserInterface.Menus.Store;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Widgets;
using UserInterface.Popups.IAPBundlePopup.Component;
using Ixtarex.Engine.UI.Flash.Geom;
using System.Collections.Generic;
using System.Linq;
using Game.Utils;
using Game.Components;
using Game;

namespace UserInterface.Popups.IAPBundlePopup
{
	[UIAsset("Menus/UITemplates/popup/crm/multiple_pack_base_template.ui")]
	[UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Popups\\IAPBundlePopup\\IAPMultiplePackPopup.cs", "", 23)]
	public class IAPMultiplePackPopup : IAPPopupContentBase
	{
		#region UI Binding
		private TopBarWindow TopBarWindow;

		/// <summary>
		/// Each access searches the content children by name and yields null if the child is
		/// missing or of another type.
		/// </summary>
		private IAPTimeBox _timeBox
		{
			get
			{
				return TopBarWindow.content.GetChildByName("time_box") as IAPTimeBox;
			}
		}

		private BitmapBase _charImage
		{
			get
			{
				return TopBarWindow.content.GetChildByName("charImage") as BitmapBase;
			}
		}

		private TextBase _purchaseLimit
		{
			get
			{
				return TopBarWindow.content.GetChildByName("purchase_limit_text") as TextBase;
			}
		}

		private TextBase _sideLabel
		{
			get
			{
				return TopBarWindow.content.GetChildByName("sideLabel") as TextBase;
			}
		}

		private NineSliceSprite _contentBg
		{
			get
			{
				return TopBarWindow.content.GetChildByName("contentBg") as NineSliceSprite;
			}
		}

		#endregion UI Binding

		private string _bundleId = "brun";
		private TimeSpan _timeLeft = default(TimeSpan);
		private List<GameBundleItemData> _dataList = null;

		// Initialisation ---------------------------------------------------
		public IAPMultiplePackPopup() : base()
		{
		}

		public override void SetContent(List<GameBundleItemData> dataList)
		{
			base.SetContent(dataList);

			_dataList = dataList;
			var loc = GameDll.World.GetGlobalComponent<LocalizationComponent>();
			// The list must hold at least one item, because index 0 supplies the title and the
			// timer.
			var title = loc.ApplyIdealFont(dataList[0].Name);
			TopBarWindow.SetTitle(title);

			_sideLabel.Text = "menu.SELECT_DEAL".LocString();
			_purchaseLimit.Text = "THE LIMIT IS GOING TO BE PROBLEMATIC";

			_timeBox.SetContent(dataList[0]);
			
			// With 3 views and 2 bundles, views 0 and 1 get bundles 0 and 1 and view 2 is hidden.
			// Bundles beyond the view count get no view.
			var views = TopBarWindow.content.Children.Where(c => c is IAPBundleView).ToList();
			
			for (var i = 0; i < views.Count; i++)
			{
				if (i < dataList.Count)
					(views[i] as IAPBundleView).SetContent(dataList[i], OnPurchase, OnInfo);
				else
				{
					views[i].Visible = false;
				}
			}
		}

		private void OnInfo(GameBundleItemData obj)
		{
		
		}

		public override void Advance(ref TimeSpan dt)
		{
			base.Advance(ref dt);
			// Once _timeLeft is zero or less, NeedsAdvance is cleared and these updates stop until
			// it is set again.
			if (_timeLeft.TotalSeconds > 0d)
			{
				NeedsAdvance = true;
				RefreshTime();
			} else
			{
				NeedsAdvance = false;
			}
		}

		private void RefreshTime()
		{
			if (_timeLeft.TotalSeconds > 0d)
			{
				// Rebuilds the time box from the first bundle on every advance while time remains.
				_timeBox.SetContent(_dataList[0]);
			} else
			{ 
				NeedsAdvance = false;
			}
		}
		protected override void Init(object sender, System.EventArgs e)
		{
			base.Init(sender, e);
		}

		protected override void Destroy(object sender, System.EventArgs e)
		{
			base.Destroy(sender, e);
		}

		private void OnPurchase(GameItemData bundleData)
		{
			// With no listener attached, the purchase click is dropped.
			OnPurchaseClick?.Invoke(bundleData);
		}

		protected override FancyButton GetCloseButton()
		{
			// The base class gets its close button through this override.
			return TopBarWindow.closeButton;
		}

		private void InitializeEvents()
		{
		}
	}
}
#pragma warning restore 0219
