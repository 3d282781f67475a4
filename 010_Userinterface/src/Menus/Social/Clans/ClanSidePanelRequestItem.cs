using System;
using System.ComponentModel;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Controls;
using UserInterface.Widgets;

namespace UserInterface.Menus.Social.Clans
{
	/// <summary>
	/// One row of the clan side panel's requests page: the player's own request shows the clan
	/// asked and a cancel button; a request to the player's clan shows the asking player with
	/// accept and decline.
	/// </summary>
	[UIAsset("Menus/UITemplates/menu/clans/clans_side_panel_request_item.ui")]
	public class ClanSidePanelRequestItem : ContainerControl
	{
		private SocialRequestObject _request;
		private Action<SocialRequestObject, SocialApi.RequestOperation, FancyButton> _onAnswer;
		private Action<SocialRequestObject, FancyButton> _onCancel;

		[Category("Sprites")]
		public TextBase NameLabel { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated AcceptButton { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated DeclineButton { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated CancelButton { get; set; }

		public ClanSidePanelRequestItem()
		{
		}

		public void SetContent(SocialRequestObject request, bool ownRequest,
			Action<SocialRequestObject, SocialApi.RequestOperation, FancyButton> onAnswer,
			Action<SocialRequestObject, FancyButton> onCancel)
		{
			_request = request;
			_onAnswer = onAnswer;
			_onCancel = onCancel;

			if (NameLabel != null)
				NameLabel.Text = (ownRequest ? request?.Clan?.Name : request?.Requester?.DisplayName) ?? "";

			SetButton(AcceptButton, !ownRequest, OnAccept);
			SetButton(DeclineButton, !ownRequest, OnDecline);
			SetButton(CancelButton, ownRequest, OnCancel);
		}

		private static void SetButton(FancyButton button, bool visible, FancyButton.OnClick handler)
		{
			if (button == null)
				return;

			// Removing first keeps a single handler when the list reuses the row.
			button.onClick -= handler;
			button.Visible = visible;
			if (visible)
				button.onClick += handler;
		}

		private void OnAccept() => _onAnswer?.Invoke(_request, SocialApi.RequestOperation.accept, AcceptButton);

		private void OnDecline() => _onAnswer?.Invoke(_request, SocialApi.RequestOperation.reject, DeclineButton);

		private void OnCancel() => _onCancel?.Invoke(_request, CancelButton);
	}
}
