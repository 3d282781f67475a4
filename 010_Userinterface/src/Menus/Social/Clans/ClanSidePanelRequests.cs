/*
 * Shows clan join requests in a scrolling list that creates one ClanSidePanelRequestItem row per
 * entry. The social component is looked up when the panel first reaches the stage. Init then
 * builds the list, hooks the component's refresh event and loads. Every load and every accept,
 * decline or cancel goes through the menu's DoLenghtyOperation, and after each the list, the
 * empty-state container and the tab badge are updated from _requests. Leaving the stage unhooks
 * the events and clears the references, which turns later refreshes into no-ops.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Social;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using UserInterface.Utilities;
using UserInterface.Widgets;

#endregion

namespace UserInterface.Menus.Social.Clans
{
	/// <summary>
	/// Requests page of the clan side panel. Without a clan it lists the player's own pending join
	/// requests, which can be cancelled; in a clan it lists the players asking to join, who can be
	/// accepted or declined. The count of entries shows on the tab's badge.
	/// </summary>
	[UIAsset("Menus/UITemplates/menu/clans/clans_side_panel_requests.ui")]
	public class ClanSidePanelRequests : ContainerControl
	{
		private ScrollingList _requestItemsList;
		/// <summary>
		/// Starts empty so Count can be read before the first successful load.
		/// </summary>
		private IReadOnlyList<SocialRequestObject> _requests = new List<SocialRequestObject>();

		private GameSocialComponent _social;
		private ClanSidePanel _menu;
		private ClanSidePanelTabItem _tab;

		[Category("Sprites")]
		public ContainerControl NoRequestContainer { get; set; }

		public ClanSidePanelRequests()
		{
			AddedToStage += OnAddedToStage;
			RemovedFromStage += OnRemovedFromStage;
		}

		/// <summary>
		/// Like the chat page, Init must run after the panel is on stage, because _social is set in
		/// OnAddedToStage.
		/// </summary>
		public void Init(ClanSidePanelTabItem tab, ClanSidePanel menu)
		{
			_tab = tab;
			_menu = menu;

			float width = AnchorBounds.Width;
			float height = AnchorBounds.Height;

			VerticalLayout layout = new VerticalLayout()
			{
				HAnchor = HorizontalAnchor.Center,
				VAnchor = VerticalAnchor.Top,
				VSpacing = 8
			};

			RectangleSprite mask = new RectangleSprite(new Rectangle(0, 0, width, height),
				Color32.Black, Color32.Black, 1f);
			mask.MouseEnabled = mask.MouseChildren = false;

			// Inner bounds leave 14 at the top and bottom inside the masked outer area: for a
			// 600-high panel, rows span Y 14 to 586.
			_requestItemsList = new ScrollingList(typeof(ClanSidePanelRequestItem))
			{
				Layout = layout,
				InnerBounds = new Rectangle(0, 14, width, height - 28),
				OuterBounds = new Rectangle(0, 0, width, height),
				Mask = mask
			};
			_requestItemsList.ItemData += OnEntryData;
			// Index 0 puts the list behind the template's own children, such as
			// NoRequestContainer.
			AddChildAt(_requestItemsList, 0);

			if (_social != null)
			{
				_social.OnClanRequestsRefreshed += Refresh;
			}
			Refresh();
		}

		/// <summary>
		/// Reloads the requests; a failed load keeps the last list shown.
		/// </summary>
		public void Refresh()
		{
			RefreshAsync().FireAndForgetTask();
		}

		private async Task RefreshAsync()
		{
			// Before Init, or after removal from stage, one of these is null, so nothing loads.
			if (_social == null || _menu == null)
				return;

			var result = await _menu.DoLenghtyOperation(_social.GetClanRequestsAsync(), null);
			if (result != null && result.Status == SocialRequestStatus.Success && result.Result != null)
			{
				_requests = result.Result;
			}

			// These updates also run after a failed load, so they reapply the previous list's
			// count.
			if (_requestItemsList != null)
				_requestItemsList.ItemCount = _requests.Count;
			if (NoRequestContainer != null)
				NoRequestContainer.Visible = _requests.Count == 0;
			_tab?.SetCount(_requests.Count);
		}

		private void OnEntryData(object sender, ListViewItemEventArgs e)
		{
			ClanSidePanelRequestItem item = e.DisplayItem as ClanSidePanelRequestItem;
			if (item == null || e.ItemIndex < 0 || e.ItemIndex >= _requests.Count)
				return;

			// Without a clan, every row is treated as the player's own request and gets the cancel
			// button.
			item.SetContent(_requests[e.ItemIndex], _social?.PlayerClan == null, OnAnswer, OnCancel);
		}

		private void OnAnswer(SocialRequestObject request, SocialApi.RequestOperation op, FancyButton button)
		{
			DoAndRefresh(_social.AnswerClanRequestAsync(request, op), button).FireAndForgetTask();
		}

		private void OnCancel(SocialRequestObject request, FancyButton button)
		{
			DoAndRefresh(_social.CancelClanRequestAsync(request), button).FireAndForgetTask();
		}

		private async Task DoAndRefresh(Task<GameSocialComponent.ClanOpResult> t, FancyButton button)
		{
			await _menu.DoLenghtyOperation(t, button);
			// Reloads after the operation whether it succeeded or not.
			await RefreshAsync();
		}

		private void OnAddedToStage(object sender, EventArgs e)
		{
			// Unsubscribing here means the lookup happens only on the first add.
			AddedToStage -= OnAddedToStage;

			_social = PlayerUtils.Root?.Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(Stage.World.GetAuthentication().FedId);
		}

		private void OnRemovedFromStage(object sender, EventArgs e)
		{
			RemovedFromStage -= OnRemovedFromStage;

			if (_requestItemsList != null)
				_requestItemsList.ItemData -= OnEntryData;
			if (_social != null)
				_social.OnClanRequestsRefreshed -= Refresh;

			// Clearing these makes pending or later refreshes return early.
			_social = null;
			_menu = null;
			_tab = null;
		}
	}
}
