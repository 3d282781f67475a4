/*
 * Builds the HUD's top bar and bottom bar, and connects their buttons to the game. The top bar
 * gets a dark overlay sprite that starts hidden. The bottom bar gets fixed-position buttons on the
 * left and right, plus a right-aligned horizontal layout of buttons, several of them carrying
 * notification badges. Click handlers push menus, open popups, send social requests or load a
 * tycoon. The badge and friend-button state is refreshed once at creation and again by handlers
 * for never-seen buildings, social notifications and friend-list refreshes, which share the button
 * and badge fields set up here.
 */
using EngineOnline;
using EngineOnline.Engine;
using Game;
using Game.Components;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Utils.Extensions;
using Game.Online;
using Game.Tutorial;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Linq;
using Game.Utils;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Controls;
using UserInterface.Menus.ClanCompetition;
using UserInterface.Menus.DailyQuest;
using UserInterface.Menus.GroundPainting;
using UserInterface.Menus.HUD.Controls;
using UserInterface.Menus.ProductionCoodinator;
using UserInterface.Menus.Setting;
using UserInterface.Menus.Social;
using UserInterface.Popups;
using UserInterface.Popups.Params;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.HUD
{
    using Ixtarex.Aspects;
    using Game.Social;
    using Ixtarex.Util;

    partial class HUD : TycoonHUDBase, IFastAccess
    {
        /// <summary>
        /// The top bar goes on the freemium layer. The overlay is added as the bar's own child, so
        /// it is drawn and positioned with the bar.
        /// </summary>
        private void CreatePlayerTopBar(float width, float height)
        {
            _playerTopBar = DisplayObject.Create<TopBar>();

            Root.LayerFreemiumBar.AddChild(_playerTopBar);

            // add sprite le rectangle noir, à ajouter en enfant de TopBar
            Rectangle rect = _playerTopBar.LocalViewport;
            // The overlay takes the bar's local viewport as it is at this moment, and is filled
            // and outlined in black.
            _hilightScreen = new RectangleSprite(rect, Color32.Black, Color32.Black);
            _hilightScreen.Alpha = 0.85f;
            _hilightScreen.Visible = false;
            _hilightScreen.HAnchor = HorizontalAnchor.CENTER;
            _hilightScreen.VAnchor = VerticalAnchor.CENTER;

            _playerTopBar.AddChild(_hilightScreen);
        }

        /// <summary>
        /// The bottom bar stretches across the width and sits at the bottom. The offsets of the
        /// edit, invite and remove buttons are computed from the shop button's width, so the shop
        /// button has to be created and sized by its template first.
        /// </summary>
        private void CreateBottomBar(float width, float height)
        {
            _bottomBar = new ContainerControl();
            _bottomBar.AnchorBounds = new Rectangle(0, 0, width, height);
            _bottomBar.VAnchor = VerticalAnchor.BOTTOM;
            _bottomBar.HAnchor = HorizontalAnchor.STRETCH;

            AddChild(_bottomBar);

            // Create HOME BUTTON
            _homeButton = DisplayObject.CreateFromFile("Menus/UITemplates/hud/home_button.ui") as FancyButton;
            _homeButton.Name = "btn_home";
            _homeButton.AnchorReference = AnchorReference.Parent;
            _homeButton.HAnchor = HorizontalAnchor.LEFT;
            _homeButton.VAnchor = VerticalAnchor.BOTTOM;
            // With left and bottom anchoring, the last two padding values place the button
            // bottomMargins up from the bottom edge and 24 in from the left edge.
            _homeButton.Padding = new Borders(0, 0, bottomMargins, 24);
            _homeButton.onClick += OnButtonHome;
            _bottomBar.AddChild(_homeButton);

            // This button uses the same left/bottom anchoring as the home button but sits margins
            // + 230 from the left. It reloads the authenticated player's tycoon rather than going
            // online.
            _homeFromShowroomButton = MenuUtils.CreateHudBigButton(Hud.icn_home, 0, 0);
            _homeFromShowroomButton.Name = "btn_home_from_showroom";
            _homeFromShowroomButton.AnchorReference = AnchorReference.Parent;
            _homeFromShowroomButton.VAnchor = VerticalAnchor.BOTTOM;
            _homeFromShowroomButton.HAnchor = HorizontalAnchor.LEFT;
            _homeFromShowroomButton.Padding = new Borders(0, 0, bottomMargins, (margins + 230));
            _homeFromShowroomButton.onClick += OnButtonHomeFromShowRoom;
            _bottomBar.AddChild(_homeFromShowroomButton);

            // Create SHOP BUTTON
            _shopButton = DisplayObject.CreateFromFile("Menus/UITemplates/hud/build_button.ui") as FancyButton;
            _shopButton.AnchorReference = AnchorReference.Parent;
            _shopButton.HAnchor = HorizontalAnchor.LEFT;
            _shopButton.VAnchor = VerticalAnchor.BOTTOM;
            _shopButton.Padding = new Borders(0, 0, bottomMargins, 24);
            _shopButton.onClick += OnButtonShop;
            _shopButton.TutoOffet = 0;
            _shopButton.Name = "shopButton";
            _bottomBar.AddChild(_shopButton);
            // The shop template must contain a container named "AdditionnalContent" holding a
            // bitmap named "Ico". If either is absent, the cast yields null and the next line
            // throws.
            _shopButtonIco = (_shopButton.GetChildByName("AdditionnalContent") as DisplayObjectContainer).GetChildByName("Ico") as BitmapBase;
            // Stores the icon's starting horizontal scale so it can be referred back to later.
            _shopButtonIcoScale = _shopButtonIco.ScaleX;
            _newShopItem = new Notification(48, 32, "SairaExtraCondensed-BoldItalic", true);
            _newShopItem.AnchorReference = AnchorReference.Parent;
            _newShopItem.HAnchor = HorizontalAnchor.RIGHT;
            _newShopItem.VAnchor = VerticalAnchor.TOP;
            // The negative padding on a top-right anchor pushes the badge 24 units past the
            // button's corner, so it overhangs the button.
            _newShopItem.Padding = new Borders(-24.0f, -24, 0, 0);
            _shopButton.AddChild(_newShopItem);

            // Create BUILD BUTTON
            _editButton = DisplayObject.CreateFromFile("Menus/UITemplates/hud/road_button.ui") as FancyButton;
            _editButton.AnchorReference = AnchorReference.Parent;
            _editButton.HAnchor = HorizontalAnchor.LEFT;
            _editButton.VAnchor = VerticalAnchor.BOTTOM;
            // The left offset is 24 + shop width + 24, which puts this button to the right of the
            // shop button with a 24-unit gap. For example, a shop width of 200 gives 248.
            _editButton.Padding = new Borders(0, 0, bottomMargins, (24 + _shopButton.AnchorBounds.Width + 24));
            // This menu opens through MenuUtils.OpenMenu rather than through MenuStack.
            _editButton.onClick += delegate { MenuUtils.OpenMenu(Root, typeof(GroundPaintingMenu)); };
            _editButton.Name = "editButton";
            _bottomBar.AddChild(_editButton);

            // Create ADD FRIEND BUTTON
            _inviteFriendButton = DisplayObject.CreateFromFile("Menus/UITemplates/hud/add_friend_button.ui") as FancyButton;
            _inviteFriendButton.AnchorReference = AnchorReference.Parent;
            _inviteFriendButton.HAnchor = HorizontalAnchor.RIGHT;
            _inviteFriendButton.VAnchor = VerticalAnchor.BOTTOM;
            _inviteFriendButton.onClick += InviteFriend;
            _inviteFriendButton.Name = "_inviteFriendButton";
            // The invite and remove buttons share the same right/bottom offsets and overlap.
            // OnFriendsRefreshed shows only one of them once friendship is known.
            _inviteFriendButton.Padding = new Borders(0, _shopButton.AnchorBounds.Width + 48, bottomMargins, 0);
            _bottomBar.AddChild(_inviteFriendButton);

            // Create REMOVE FRIEND BUTTON
            _removeFriendButton = DisplayObject.CreateFromFile("Menus/UITemplates/hud/remove_friend_button.ui") as FancyButton;
            _removeFriendButton.AnchorReference = AnchorReference.Parent;
            _removeFriendButton.HAnchor = HorizontalAnchor.RIGHT;
            _removeFriendButton.VAnchor = VerticalAnchor.BOTTOM;
            _removeFriendButton.Padding = new Borders(0, _shopButton.AnchorBounds.Width + 48, bottomMargins, 0);
            _removeFriendButton.onClick += RemoveFriend;
            _removeFriendButton.Name = "_removeFriendButton";
            _bottomBar.AddChild(_removeFriendButton);

            _bottomRightContainer = new ContainerControl();
            // The container is a fixed 1024 by 200. Its horizontal layout right-aligns the
            // children added below, in their order of addition, with 24 units between them.
            _bottomRightContainer.AnchorBounds = new Rectangle(0, 0, 1024, 200.0f);
            _bottomRightContainer.AnchorReference = AnchorReference.Parent;
            _bottomRightContainer.HAnchor = HorizontalAnchor.RIGHT;
            _bottomRightContainer.VAnchor = VerticalAnchor.BOTTOM;
            _bottomRightContainer.Padding = new Borders(0, bottomMargins, 24, 0);
            _bottomBar.AddChild(_bottomRightContainer);

            // Create HORIZONTAL LAYOUT
            var horizontalLayoutRight = new HorizontalLayout();
            horizontalLayoutRight.HAnchor = HorizontalAnchor.RIGHT;
            horizontalLayoutRight.VAnchor = VerticalAnchor.BOTTOM;
            horizontalLayoutRight.HSpacing = 24;

            _bottomRightContainer.Layout = horizontalLayoutRight;

            _competitionButton = DisplayObject.CreateFromFile("Menus/UITemplates/hud/list_button.ui") as FancyButton;
            _competitionButton.Name = "competitionButton";
            _competitionButton.TutoOffet = -20;
            _competitionButton.onClick += OnButtonCompetition;
            _bottomRightContainer.AddChild(_competitionButton);

            // Built from the same template as the competition button and told apart only by name
            // and click handler.
            _prodButton = DisplayObject.CreateFromFile("Menus/UITemplates/hud/list_button.ui") as FancyButton;
            _prodButton.Name = "prodButton";
            _prodButton.onClick += this.OnProdCoordinator;
            _bottomRightContainer.AddChild(_prodButton);

            _dailyQuestButton = DisplayObject.CreateFromFile("Menus/UITemplates/hud/quest_button.ui") as FancyButton;
            _dailyQuestButton.Name = "dailyQuestButton";
            _dailyQuestButton.onClick += this.OnButtonDailyQuest;
            _bottomRightContainer.AddChild(_dailyQuestButton);

            _dailyQuestNotif = new Notification(48, 32, "SairaExtraCondensed-BoldItalic", true);
            _dailyQuestNotif.AnchorReference = AnchorReference.Parent;
            _dailyQuestNotif.HAnchor = HorizontalAnchor.RIGHT;
            _dailyQuestNotif.VAnchor = VerticalAnchor.TOP;
            _dailyQuestNotif.Padding = new Borders(-24.0f, -24, 0, 0);
            _dailyQuestButton.AddChild(_dailyQuestNotif);

            // Hide the dailyQuest notification.
            _dailyQuestNotif.SetValue(String.Empty);

            // Create FRIENDS BUTTON
            _friendsButton = DisplayObject.CreateFromFile("Menus/UITemplates/hud/friends_button.ui") as FancyButton;
            _friendsButton.Name = "friendsButton";
            _friendsButton.onClick += OnButtonFriends;
            _bottomRightContainer.AddChild(_friendsButton);

            // create notification for Friends button
            _newFriends = new Notification(48, 32, "SairaExtraCondensed-BoldItalic", true);
            _newFriends.AnchorReference = AnchorReference.Parent;
            _newFriends.HAnchor = HorizontalAnchor.RIGHT;
            _newFriends.VAnchor = VerticalAnchor.TOP;
            _newFriends.Padding = new Borders(-24.0f, -24, 0, 0);
            _friendsButton.AddChild(_newFriends);

            // Create CLANS BUTTON
            _clansButton = DisplayObject.CreateFromFile("Menus/UITemplates/hud/clans_button.ui") as FancyButton;
            _clansButton.AnchorReference = AnchorReference.Parent;
            _clansButton.HAnchor = HorizontalAnchor.RIGHT;
            _clansButton.VAnchor = VerticalAnchor.BOTTOM;
            // The clans button sits on the bottom bar, not in the layout. Its bottom offset of
            // friends-button height + 48 places it above the row. It starts hidden.
            _clansButton.Padding = new Borders(0, 24, _friendsButton.AnchorBounds.Height + 48, 0);

            _clansButton.Name = "clansButton";
            _clansButton.TutoOffet = -20;
            _clansButton.Visible = false;
            _clansButton.onClick += OnButtonClans;
            _bottomBar.AddChild(_clansButton);

            // create notification for Clans button
            _clansNotif = new Notification(48, 32, "SairaExtraCondensed-BoldItalic", true);
            _clansNotif.AnchorReference = AnchorReference.Parent;
            _clansNotif.HAnchor = HorizontalAnchor.RIGHT;
            _clansNotif.VAnchor = VerticalAnchor.TOP;
            _clansNotif.Padding = new Borders(-24.0f, -24, 0, 0);
            _clansButton.AddChild(_clansNotif);

            // hide the notification
            _clansNotif.SetValue(String.Empty);

            // Every badge now exists, so each is filled once. UpdateShopNotification does nothing
            // if its badge is still null, which is why this call comes after the badge is created.
            UpdateShopNotification();
            UpdateSocialNotifications();
            UpdateDailyQuestNotification();
            UpdateClansNotification();

            // The four buttons are registered under their menu-type keys. The null-conditional
            // skips registration entirely when Interactions is null.
            Interactions?.RegisterControl<FancyButton>(MenusTypes.SHOP, _shopButton);
            Interactions?.RegisterControl<FancyButton>(MenusTypes.HOME, _homeButton);
            Interactions?.RegisterControl<FancyButton>(MenusTypes.SOCIAL, _friendsButton);
            Interactions?.RegisterControl<FancyButton>(MenusTypes.EDIT, _editButton);

            // The layout is recomputed after all four children are in place, so their positions
            // reflect the full row.
            _bottomRightContainer.UpdateLayout();
        }

        private void OnButtonDailyQuest()
        {
            // The button stops accepting clicks before the menu is pushed, so repeated taps are
            // ignored.
            _dailyQuestButton.interactable = false;
            MenuStack.Push(typeof(DailyQuestMenu));
        }


        private void InviteFriend()
        {
            // Sends the request for the player currently being visited. The task is not awaited,
            // and its outcome does not change any button here.
            _social.SendFriendRequest(ClientComponent.CurrentPlayerFedId.Value).FireAndForgetTask();
        }

        private void RemoveFriend()
        {
            // Builds the visited player's info for a confirmation popup. The display name and the
            // level, which comes from the out parameter, are read together. FedId gets a "fed_id:"
            // prefix, while Creds holds the raw id. The actual deletion happens only if the popup
            // calls back into DeleteFriend.
            var _profile = Stage.World.GetPlayerProfile(ClientComponent.CurrentPlayerFedId.Value);
            var _playerInfo = new PlayerInfo();
            _playerInfo.DisplayName = PlayerUtils.GetVisitingName(ClientComponent.CurrentPlayerFedId, out int level);
            _playerInfo.FedId = $"fed_id:{_profile.FedId}";
            _playerInfo.Level = level;
            var _popupParam = new FriendPopupData
            {
                title = "menu.REMOVE_FRIEND_POPUP_TITLE".LocString(),
                desc = "menu.REMOVE_FRIEND_POPUP_DESC".LocString(),
                buttonName = "menu.REMOVE_FRIEND_POPUP_BTN".LocString(),
                callback = DeleteFriend,
                friend = _playerInfo,
                Creds = ClientComponent.CurrentPlayerFedId.Value
            };
            var popup = new PopupData(typeof(FriendPopup), _popupParam);
            Root.PopupManager.ShowPopup(popup);
        }

        private void DeleteFriend(PlayerInfo PlayerInfo)
        {
            // The passed PlayerInfo is not read. The remove button is hidden right away, before
            // the delete request finishes, and the deletion targets CurrentPlayerFedId.
            _removeFriendButton.Visible = false;
            _social.DeleteFriend(ClientComponent.CurrentPlayerFedId.Value).FireAndForgetTask();
        }

        private void ShowSurveyPopup()
        {
            // Shows a survey popup with localized texts and markAsOpened set, then records a
            // uiInteraction analytics event.
            var surveyParams = new SurveyPopupData()
            {
                title = "menu.SURVEY_TITLE".LocString(),
                subtitle = "menu.SURVEY_SUBTITLE".LocString(),
                desc = "menu.SURVEY_DESC".LocString(),
                button = "menu.SURVEY_BUTTON".LocString(),
                url = "https://www.surveymonkey.com/r/ae-beta",
                markAsOpened = true
            };

            // If Root is null, no popup is shown, but the event below is still recorded.
            Root?.PopupManager.ShowPopup(new PopupData(typeof(SurveyPopup), surveyParams));

            // The event carries the player's progress data from the profile, plus four fixed UI
            // parameters describing a survey popup displayed in the main view.
            var researchEvent = GameExt.AddPlayerProgress(new GameEvent("uiInteraction"), Stage.World.GetPlayerProfile())
                .AddParam("UIAction", "displaySurvey")
                .AddParam("UIName", "answerSurvey")
                .AddParam("UILocation", "mainView")
                .AddParam("UIType", "popUp");

            Singleton<DDNA>.Instance.RecordEvent(researchEvent);
        }

        private void ShowFeedbackPopup()
        {
            MenuStack.Push(typeof(Inbox.InboxMenu));
        }

        private void ShowSettingsMenu()
        {
            MenuUtils.OpenMenu(Root, typeof(Settings));
        }


        private void OnButtonHomeFromShowRoom()
        {
            // Loads the tycoon of the authenticated player's own FedId.
            Stage.World.GetGlobalComponent<GameClientComponent>()
                     .LoadTycoon(Stage.World.GetAuthentication().FedId, true);
        }

        private void OnButtonHome()
        {
            (Root as RootAction).DepositWidthdrawDisplayer.KillAllAnim();
            // Running deposit/withdraw animations are killed before the online load starts. Root
            // has to be a RootAction for this line to work.
            _playerBridgeInstance.LoadOnline();
        }

        private void OnButtonShop()
        {
            MenuStack.Push(typeof(Shop.ShopMenu));
        }

        private void OnAllTrailComplete()
        {
            // Removes the currency highlight once every trail has finished.
            RemoveCurrencyHighlight();
        }

        private void OnProdCoordinator()
        {
            MenuStack.Push(typeof(ProductionCoordinatorMenu));
        }

        private void OnButtonClans()
        {
            MenuStack.Push(typeof(ClanSidePanelMenu));
        }

        private void OnButtonCompetition()
        {
            // The menu opens only when the competition bridge reports availability and the CRM
            // does not disable clans. A missing CRM counts as not disabled. A null Root makes the
            // comparison false and leads to the error branch.
            if (Root?.GetBridge<ClanCompetitionBridge>().IsAvailable() == true
                && !(GameDll.World.GetGameCRM()?.IsClanDisabled ?? false))
            {
                MenuStack.Push(typeof(ClanCompetitionMenu));
            }
            else
            {
                // When the competition is unavailable or clans are disabled, a maintenance-feature
                // error is raised instead of opening a menu.
                GameDll.World?.GetGlobalComponent<GameComponent>()
                      .RaiseGameError(SimpleCompleteGameError.MaintenanceFeature);
            }
        }

        private void OnButtonFriends()
        {
            MenuStack.Push(typeof(FriendsMenu));
        }

        private void UpdateShopNotification()
        {
            // Called before the badge exists, this returns early. If the profile is null, the
            // badge keeps its previous value.
            if (_newShopItem == null) return;
            PlayerProfileComponent playerProfile = GameDll.World.GetPlayerProfile();

            if (playerProfile != null)
            {
                var tabList = MenuTypes.Table.ToList();
                // The tab-type list is deferred, so Contains re-enumerates the table for each
                // building.
                var tabTypeList = tabList.Where(tabData => tabData != null).Select(mt => mt.FriendlyMenuType);
                // A never-seen entry counts only if it converts to a building, its menu type
                // matches a non-null table entry, and the player owns zero of it. For example,
                // three entries with one failed conversion and one already built give a badge of
                // 1.
                var newBuildings = playerProfile.NeverSeenBuildings_v2.
                                 Select(b => b.ToBuilding()).
                                 Where(building => building != null && tabTypeList.
                                       Contains(building.MenuTypeID) && BuildingComponent.GetNumberOfBuildings(building, Stage.World, false) == 0);
                _newShopItem.SetValue(newBuildings.Count());
            }
        }

        void OnNeverSeenBuildingsChanged(object sender, EventArgs args)
        {
            UpdateShopNotification();
        }

        void OnSocialNotification(GameSocialComponent.Notification notif)
        {
            // Floating text appears only while visiting a real player, not an AI.
            if (visitPlayer == true && !ClientComponent.VisitAI)
            {
                if (notif == GameSocialComponent.Notification.FriendDeleted ||
                    notif == GameSocialComponent.Notification.FriendRequestRejected)
                {
                    (Root as RootAction)?.FloatingText
                        .SendFloatingText(("menu." + notif.ToString()).LocString());

                }
            }

            // The social badges are refreshed for every notification, whether or not text was
            // shown.
            UpdateSocialNotifications();
        }

        void OnFriendsRefreshed()
        {
            // Watch to update button
            if (visitPlayer == true && ClientComponent != null &&
                ClientComponent.CurrentPlayerFedId != null &&
                !ClientComponent.VisitAI && _inviteFriendButton != null &&
                _removeFriendButton != null)
            {
                // The result is null when there is no social component or friends list. In that
                // case both buttons keep their current visibility. Otherwise exactly one of the
                // two is shown.
                bool? IsInFriendsList = _social?.Friends?.IsInGameFriend(ClientComponent.CurrentPlayerFedId.Value);
                if (IsInFriendsList != null)
                {
                    _inviteFriendButton.Visible = !IsInFriendsList.Value;
                    _removeFriendButton.Visible = IsInFriendsList.Value;
                }
            }
        }
    }
}
