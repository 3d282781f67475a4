/*
 * Drives the clan side panel: it shows either the player's clan name or a no-clan view, hosts the
 * chat and requests tabs, and overlays a dimming spinner while clan operations run. Init wires the
 * info button, stretches backgrounds into the left safe area, builds the hidden spinner, creates
 * the tabs, then calls RefreshInfo. RefreshInfo re-reads Social.PlayerClan on each call, so
 * callers can invoke it again after outside changes. The DoLenghtyOperation overloads wrap a task
 * with the spinner and show OfflineContainer when the result reports NoConnections. Removal from
 * the stage unhooks handlers and resets input focus.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EngineOnline.Engine;
using Game.Social;
using Game.Utils;
using UserInterface.Animations;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Components.Generic;
using UserInterface.Menus.Social.Clans;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Menus.Social
{
	[Ixtarex.Engine.UI.Flash.Display.UIAsset("Menus/UITemplates/menu/clans/clans_side_panel.ui")]
	public class ClanSidePanel : ContainerControl
	{
		private ClanSidePanelTabs _tabs;
		private ContainerControl _spinner;
		
		public ClanSidePanel()
			: base()
		{
			// This handler unsubscribes itself on first run, so it fires only once per panel
			// instance.
			base.RemovedFromStage += OnRemovedFromStage;
		}
		
		public void Init()
		{
			if (InfoButton != null)
				InfoButton.onClick += OnInfoButtonClick;

			// The spinner is created before the tabs and hidden at once, so ShowSpinner works from
			// the start. InitTabs must run before RefreshInfo, because UpdateTabs does nothing
			// while _tabs is null.
			AdaptToNotch();
			CreateSpinner();
			_spinner.Visible = false;
			
			InitTabs();
			RefreshInfo();
		}
		
		private void AdaptToNotch()
		{
			// Backgrounds are pulled left past the panel origin by the safe-area inset plus this
			// fixed margin, so they reach the screen edge behind a notch.
			var paddingX = 24.0f; 	
			var paddingR = PlatformInfo.SafeArea.Left;
			var allItems = new List<DisplayObject>()
			{
				HeaderBackground,
				ContentBackground,
				TabsBackground,
				TabsBorder,
				NewMessageBorder
			};
			
			foreach (var item in allItems)
			{
				if (item != null)
				{
					// Example: with a width of 400 and a left inset of 44, each item is 468 wide
					// at X = -68, and ContentBackground gets 469.
					item.Width = AnchorBounds.Width + paddingR + paddingX;
					item.X = -paddingR - paddingX;
					if (item == ContentBackground)
						item.Width += 1;
				}
			}
			// Puts the left safe-area inset into the fourth Padding slot. The other three slots
			// are zero.
			Padding = new Borders(0, 0, 0, paddingR);
		}
		
		public void RefreshInfo()
		{
			SetClanInfo();
			//must update newly created buttons with current Social values
			UpdateTabs();
			
			//Deal with chats and requests being updated externally, so every time refresh info is called TabRequestContainer + TabChatContainer must be refreshed
			TabChatContainer?.CheckChat();
			TabRequestsContainer?.Refresh();
		}

		private void InitTabs()
		{
			// Tabs are added only when both the button and its container exist, so a template
			// missing either leaves that tab out.
			_tabs = new ClanSidePanelTabs(TabsContainerControl);
			if (TabChatButton != null && TabChatContainer != null)
			{
				_tabs.AddTab(TabChatButton, TabChatContainer);
				TabChatContainer.Init(this, FullWidthInput);
			}
			if (TabRequestsButton != null && TabRequestsContainer != null)
			{
				_tabs.AddTab(TabRequestsButton, TabRequestsContainer);
				TabRequestsContainer.Init(TabRequestsButton, this);
			}
		}
		
		private void CreateSpinner()
		{
			_spinner = new ContainerControl();
			// The overlay matches the panel's anchor size, and the half-transparent rectangle dims
			// the whole panel behind the spinner.
			_spinner.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height);
			var rect = Draw.DrawRectangle(_spinner.AnchorBounds, 0, null);
			rect.Alpha = 0.5f;
			_spinner.AddChild(rect);
			Spin spinnyGif = new Spin(100, 100, .5f, Linear.EaseNone);
			// Centres the spin control. For example, a 400x600 panel and a 100-wide, 100-tall spin
			// give X = 150 and Y = 250.
			spinnyGif.X = (_spinner.AnchorBounds.Width - spinnyGif.AnchorBounds.Width) / 2;
			spinnyGif.Y = (_spinner.AnchorBounds.Height - spinnyGif.AnchorBounds.Height) / 2;
			spinnyGif.Start();
			_spinner.AddChild(spinnyGif);
			// The spinner bitmap is scaled to 100x100 and placed inside the rotating container, so
			// it is what visibly turns.
			BitmapBase spinner = new BitmapBase(common.spinner, false, 50, 50);
			spinner.Width = 100;
			spinner.Height = 100;
			spinnyGif.spinnyContainer.AddChild(spinner);
			// Added after the template's children, so the overlay sits above the panel content.
			AddChild(_spinner);
		}
		
		private void UpdateTabs()
		{
			if (_tabs == null)
				return;
			
			// With no clan, the chat tab is hidden and the requests tab is selected. With a clan,
			// chat is shown and reselected on every refresh, which replaces any tab the user
			// picked.
			if (Social?.PlayerClan == null)
			{
				_tabs.HideTab(TabChatButton);
				_tabs.SelectTab(TabRequestsButton);
			}
			else
			{
				_tabs.ShowTab(TabChatButton);
				_tabs.SelectTab(TabChatButton);
			}
		}
		
		private void SetClanInfo()
		{
			// Exactly one of ClanInfoContainer and NoClanContainer is visible. With no clan, the
			// name text is cleared to empty.
			var clanInfo = Social?.PlayerClan;
			
			if (ClanInfoContainer != null)
				ClanInfoContainer.Visible = clanInfo != null;
			if (NoClanContainer != null)
				NoClanContainer.Visible = clanInfo == null;
			
			if (ClanName != null)
				ClanName.Text = clanInfo?.DisplayName.ToLocalUpper() ?? "";
		}
		
		private void OnRemovedFromStage(object sender, EventArgs e)
		{
			RemovedFromStage -= OnRemovedFromStage;

			if (InfoButton != null)
				InfoButton.onClick -= OnInfoButtonClick;
			
			//when closing the menu reset focus
			base.Stage?.Component?.Input?.ResetFocus();
		}
		
		private void OnInfoButtonClick()
		{
			MenuStack?.Push(typeof(ClansMenu));
		}
		
		public void ShowSpinner(bool visible)
		{
			if (_spinner == null)
				return;
			_spinner.Visible = visible;
		}
		
		/// <summary>
		/// Spinner is shown for the whole await and hidden when the task completes or throws.
		/// </summary>
		public async Task<GameSocialComponent.ClanOpResult> DoLenghtyOperation(Task<GameSocialComponent.ClanOpResult> t, FancyButton retryAction)
		{
			ShowSpinner(true);
			GameSocialComponent.ClanOpResult result;
			try
			{
				// ConfigureAwait(true) resumes on the captured context, so ShowSpinner and
				// OfflineContainer.Show run there after the await.
				result = await t.ConfigureAwait(true);
			}
			finally
			{
				// The finally hides the spinner even when the task throws. The exception still
				// propagates to the caller.
				ShowSpinner(false);
			}
			// A null result skips the offline view and is returned as null. Other statuses are
			// left for the caller to handle.
			if (result != null)
			{
				if (result.Status == Game.Social.SocialRequestStatus.NoConnections)
				{
					OfflineContainer.Show(ContentContainer, retryAction);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Same flow as the non-generic overload, for results that carry an int.
		/// </summary>
		public async Task<GameSocialComponent.ClanOpResult<int>> DoLenghtyOperation(Task<GameSocialComponent.ClanOpResult<int>> t, FancyButton retryAction)
		{
			ShowSpinner(true);
			GameSocialComponent.ClanOpResult<int> result;
			try
			{
				result = await t.ConfigureAwait(true);
			}
			finally
			{
				ShowSpinner(false);
			}
			if (result != null)
			{
				if (result.Status == Game.Social.SocialRequestStatus.NoConnections)
				{
					OfflineContainer.Show(ContentContainer, retryAction);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Same flow again, for results that carry a list of social requests.
		/// </summary>
		public async Task<GameSocialComponent.ClanOpResult<IReadOnlyList<EngineOnline.OnlinePlatform.SocialRequestObject>>> DoLenghtyOperation(Task<GameSocialComponent.ClanOpResult<IReadOnlyList<EngineOnline.OnlinePlatform.SocialRequestObject>>> t, FancyButton retryAction)
		{
			ShowSpinner(true);
			GameSocialComponent.ClanOpResult<IReadOnlyList<EngineOnline.OnlinePlatform.SocialRequestObject>> result;
			try
			{
				result = await t.ConfigureAwait(true);
			}
			finally
			{
				ShowSpinner(false);
			}
			if (result != null)
			{
				if (result.Status == Game.Social.SocialRequestStatus.NoConnections)
				{
					OfflineContainer.Show(ContentContainer, retryAction);
				}
			}
			return result;
		}
		
		[System.ComponentModel.Category("Sprites")]
		public FancyButtonAnimated InfoButton { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public ContainerControl ClanInfoContainer { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public ContainerControl NoClanContainer { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public TextBase ClanName { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public ContainerControl TabsContainerControl { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public ClanSidePanelTabItem TabChatButton { get; set; }
		
		[System.ComponentModel.Category("Sprites")]
		public ClanSidePanelTabItem TabRequestsButton { get; set; }
		
		[System.ComponentModel.Category("Sprites")]
		public ClanSidePanelChat TabChatContainer { get; set; }
		
		[System.ComponentModel.Category("Sprites")]
		public ClanSidePanelRequests TabRequestsContainer { get; set; }
		
		[System.ComponentModel.Category("Sprites")]
		public ContainerControl ContentContainer { get; set; }
		
		[System.ComponentModel.Category("Sprites")]
		public ClanOfflineContainer OfflineContainer { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public RectangleSprite HeaderBackground { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public ImageSprite ContentBackground { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public RectangleSprite TabsBackground { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public RectangleSprite TabsBorder { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public RectangleSprite NewMessageBorder { get; set; }
		
		[System.ComponentModel.Category("Sprites")]
		public FullWidthTextInput FullWidthInput { get; set; }
		
		private UserInterface.Managers.RootManager Root => PlayerUtils.Root; 
		
		private MenuStack MenuStack => Root?.MenuStack;
		
		/// <summary>
		/// Resolved anew on every access, keyed by the FedId from the panel's own stage
		/// authentication. It yields null when Root is null.
		/// </summary>
		public GameSocialComponent Social => Root?.Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(base.Stage.World.GetAuthentication().FedId);
	}
}
