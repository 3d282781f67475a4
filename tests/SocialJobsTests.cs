using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Components.PlayerProfile;
using Game.Social;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Rpc.Core;
using Ixtarex.Rpc.Core.Client;
using Ixtarex.Rpc.Transport.Http.Client;
using Newtonsoft.Json.Linq;
using GetProfileRequest = Portal.Common.GetProfileRequest;
using UserInterface.Controls;
using UserInterface.Menus.Social;
using UserInterface.Menus.Social.Clans;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Xunit;
using static Tests.BootedGame;

namespace Tests
{
    /// <summary>
    /// The social jobs as a player does them, in the booted game from the HUD's own handlers (its
    /// buttons, the base level's race crew and trophy leaderboard buildings): friends, clans and
    /// their chat, the trophy leaderboard and the inbox. The other players are client sessions of
    /// the online platform's stand-in, with their portal profiles; what their games would tell the
    /// player (a notification message) they post themselves.
    /// </summary>
    [Collection("GameApplication")]
    public class SocialJobsTests
    {
        private static CancellationToken T => new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token;


        /// <summary>A toggle (a tab button) flips on a touch that begins and ends on it.</summary>
        private static void Press(InteractiveObject toggle)
        {
            toggle.DispatchBeginTouch(new TouchEventArgs(TouchEventArgs.TouchType.BEGIN));
            toggle.DispatchTouchEnd(new TouchEventArgs(TouchEventArgs.TouchType.END));
        }


        private static System.Collections.Generic.IEnumerable<DisplayObjectContainer> Shown(DisplayObject root, string typeName) =>
            ((DisplayObjectContainer)root).EnumerateAllChildren<DisplayObjectContainer>().Where(c => c.GetType().Name == typeName && c.Visible && c.Stage != null);

        /// <summary>A member of a screen's part that the tests cannot name (internal or private).</summary>
        private static object Get(object o, string member)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return o.GetType().GetProperty(member, flags)?.GetValue(o) ?? o.GetType().GetField(member, flags)?.GetValue(o);
        }

        private static GameSocialComponent Social(BootedGame game) =>
            game.World.GetSocial().GetUserComponent<GameSocialComponent>(game.World.GetAuthentication().FedId);

        private static Credential Me(BootedGame game) => game.World.GetAuthentication().FedId;

        private static async Task<DisplayObjectContainer> Top(BootedGame game, string menu)
        {
            await game.Until(() => game.Menus.Top?.GetType().Name == menu, 20, menu + " on top");
            return (DisplayObjectContainer)game.Menus.Top;
        }

        private static Task Open(BootedGame game, string buildingId)
        {
            game.World.GetMap().GetBuildings().First(b => b.BuildingID == buildingId).Interact();
            return game.Frames(0.5);
        }

        private sealed class PortalToken : IClientAuthentication
        {
            public Session Session;
            public Task<string> GenerateToken(CancellationToken ct) => Session.GetAccessToken(new[] { "auth_ro" }, false, null, ct);
        }

        /// <summary>
        /// Another player: signed in on the online platform, with a portal profile and the name and
        /// level other players see (its matchers).
        /// </summary>
        private static async Task<Session> Player(BootedGame game, string user, string name, int level = 5)
        {
            var session = await new Federation(game.Server.ClientId, game.Server.EnvironmentSwitcherUrl)
                .OpenSession(new Credential(CredentialType.anonymous, user), "secret", "device-" + user, ct: T);
            using (var portal = new HostBuilder().AddService<Portal.Common.Profile.ProfileClient>()
                .RegisterType<Transport>(_ => new HttpTransport(new Uri(game.Portal.Endpoint), new PortalToken { Session = session })).Build())
            {
                await portal.GetService<Portal.Common.Profile.ProfileClient>().GetProfileAsync(new GetProfileRequest(), T);
            }
            await session.GetService<StorageService>().SetProfileField("_matchers", new JObject { ["EmpireName"] = name, ["PlayerLevel"] = level }.ToString(), T);
            return session;
        }

        /// <summary>
        /// Another player who has played: the portal keeps a base of theirs, saved as the player's own is.
        /// </summary>
        private static async Task HasPlayed(BootedGame game, Session other)
        {
            static Host Portal(BootedGame game, Session session) => new HostBuilder().AddService<Portal.Common.Profile.ProfileClient>()
                .RegisterType<Transport>(_ => new HttpTransport(new Uri(game.Portal.Endpoint), new PortalToken { Session = session })).Build();
            await game.World.GetPlayerProfile().SaveToPortalAsync(T);
            using var mine = Portal(game, Social(game).Session);
            var saved = (await mine.GetService<Portal.Common.Profile.ProfileClient>().GetProfileAsync(new GetProfileRequest(), T)).OnlineProfile;
            using var theirs = Portal(game, other);
            var client = theirs.GetService<Portal.Common.Profile.ProfileClient>();
            var kept = (await client.GetProfileAsync(new GetProfileRequest(), T)).OnlineProfile;
            await client.SetProfileAsync(new Portal.Common.SetProfileRequest { LocalProfile = new Portal.Common.LocalProfile { OnlineProfile = new Portal.Common.OnlineProfile { Data = saved.Data, Etag = kept.Etag } } }, T);
        }

        [Fact]
        public void TheFriendsListTakesTwoPlayersRequests() => BootedGame.Play(async game =>
        {
            var others = new[] { await Player(game, "alpha", "Alpha"), await Player(game, "bravo", "Bravo") };
            foreach (var other in others)
            {
                await other.GetService<SocialService>().GetAddConnectionRequest(Me(game), ct: T);
                await new Messaging(other).PostMessage(Me(game), "NewFriendRequest;" + (string)other.FedId, ct: T);
            }
            Tap(Child<InteractiveObject>(game.Menus.Top, "friendsButton"));
            var menu = await Top(game, "FriendsMenu");
            var social = Social(game);
            await game.Until(() => social.Friends.receivedRequests.Count() == 2, 20, "the two requests");

            var tabs = menu.EnumerateAllChildren<InteractiveObject>().Where(c => c.Name == "TabButton").ToList();
            Press(tabs[1]);
            for (int accepted = 1; accepted <= 2; accepted++)
            {
                await game.Frames(0.3);
                var request = Shown(menu, "FriendView").First(v => Get(v, "request") != null);
                Tap((InteractiveObject)Get(request, "_acceptButton"));
                await game.Until(() => social.Friends.validProfileFriends.Count() == accepted, 20, "friend " + accepted);
            }
            Press(tabs[0]);
            await game.Frames(0.5);
            var cards = Shown(menu, "FriendView").Where(v => Get(v, "friend") != null).ToList();
            Assert.Equal(new[] { "Alpha", "Bravo", "menu.AI_FRIEND" }, cards.Select(v => ((PlayerInfo)Get(Get(v, "friend"), "info")).DisplayName).Distinct().OrderBy(n => n));
            foreach (var other in others)
                Assert.Equal(new[] { (string)Me(game) }, (await other.GetService<SocialService>().ListConnections(ct: T)).Select(c => c.FedId));

            // The helper friend's card offers only to visit it.
            Tap(cards.First(v => (bool)Get(v, "isAi")));
            await game.Frames(0.3);
            var shownMenu = ((DisplayObjectContainer)game.Root).EnumerateAllChildren<DisplayObject>().Where(c => c.Stage != null).ToList();
            Assert.Contains(shownMenu, c => c.Name == "VisitButton");
            Assert.DoesNotContain(shownMenu, c => c.Name == "RemoveButton");
        });

        [Fact]
        public void AFriendIsRemovedAndAnotherVisited() => BootedGame.Play(async game =>
        {
            var social = Social(game);
            var others = new[] { await Player(game, "alpha", "Alpha"), await Player(game, "bravo", "Bravo") };
            // Two players took the player's friend requests.
            foreach (var other in others)
            {
                await social.Session.GetService<SocialService>().GetAddConnectionRequest(other.FedId, ct: T);
                var request = (await other.GetService<SocialService>().GetPendingRequests(ct: T)).Single();
                await other.GetService<SocialService>().MakeChoiceOnPendingRequest(SocialApi.RequestOperation.accept, request.Id, T);
                await new Messaging(other).PostMessage(Me(game), "FriendRequestAccepted;" + (string)other.FedId, ct: T);
            }
            Tap(Child<InteractiveObject>(game.Menus.Top, "friendsButton"));
            var menu = await Top(game, "FriendsMenu");
            await game.Until(() => social.Friends.validProfileFriends.Count() == 2, 20, "the two friends");
            await game.Frames(0.5);
            // A friend's card in the list on show (the hint tile a card was before keeps its friend).
            bool Seen(DisplayObject d) => d == null || d.Visible && Seen(d.Parent);
            DisplayObjectContainer Card(string name) => Shown(menu, "FriendView").FirstOrDefault(v => Seen(v) && !(bool)Get(v, "isHint") && Get(v, "friend") != null && ((PlayerInfo)Get(Get(v, "friend"), "info")).DisplayName == name);

            Tap(Card("Alpha"));
            await game.Frames(0.3);
            Tap(Child<InteractiveObject>(game.Root, "RemoveButton"));
            await game.Until(() => Shown(game.Root, "FriendPopup").Any(), 5, "the question");
            Tap(((DisplayObjectContainer)Get(Get(Shown(game.Root, "FriendPopup").Single(), "_window"), "bottomBar")).EnumerateAllChildren<FancyButton>().First());
            await game.Until(() => social.Friends.validProfileFriends.Count() == 1, 20, "the friend removed");
            Assert.Empty(await others[0].GetService<SocialService>().ListConnections(ct: T));
            await game.Until(() => Card("Alpha") == null, 5, "the friend's card gone");
            await game.Frames(0.3);

            await HasPlayed(game, others[1]);
            Tap(Card("Bravo"));
            await game.Frames(0.3);
            Tap(Child<InteractiveObject>(game.Root, "VisitButton"));
            // The friend's base loads with its own HUD, whose home button brings the player back.
            var client = game.World.GetGlobalComponent<Game.Online.GameClientComponent>();
            UserInterface.RootAction Root() => game.World.LevelComponents?.GetComponent<Ixtarex.Engine.SWFComponent>()?.Stage?.Children.OfType<UserInterface.RootAction>().FirstOrDefault();
            UserInterface.RootAction visited = null;
            await game.Until(() => client.IsPlayerLevelLoaded && client.VisitedPlayer && (visited = Root()) != null && visited != game.Root
                && visited.MenuStack.Top?.GetType().Name == "HUD", 30, "the friend's base");
            Assert.Equal((string)others[1].FedId, (string)client.CurrentPlayerFedId);
            var home = Child<InteractiveObject>(visited, "btn_home");
            Assert.True(home.Visible);
            Tap(home);
            await game.Until(() => client.IsPlayerLevelLoaded && !client.VisitedPlayer && Root() is var root && root != null && root != visited
                && root.MenuStack.Top?.GetType().Name == "HUD", 30, "the player's own base");
        });

        [Fact]
        public void AFriendIsFoundByCode() => BootedGame.Play(async game =>
        {
            var others = new[] { await Player(game, "alpha", "Alpha"), await Player(game, "bravo", "Bravo") };
            Tap(Child<InteractiveObject>(game.Menus.Top, "friendsButton"));
            var menu = await Top(game, "FriendsMenu");
            var social = Social(game);
            Press(menu.EnumerateAllChildren<InteractiveObject>().Where(c => c.Name == "TabButton").ElementAt(2));
            var find = menu.EnumerateAllChildren<DisplayObjectContainer>().First(c => c.GetType().Name == "FindFriendsView");
            var field = Get(find, "_findFriendField");
            var search = Child<InteractiveObject>(find, "SearchFriendButton");

            // An empty code is not looked up.
            field.GetType().GetProperty("text").SetValue(field, "");
            Tap(search);
            await game.Frames(0.5);
            Assert.Empty(Shown(game.Root, "FriendPopup"));

            foreach (var other in others)
            {
                field.GetType().GetProperty("text").SetValue(field, await other.CreateAlias(T));
                Tap(search);
                await game.Until(() => Shown(game.Root, "FriendPopup").Any(), 20, "the found player");
                var popup = Shown(game.Root, "FriendPopup").Single();
                Tap(((DisplayObjectContainer)Get(Get(popup, "_window"), "bottomBar")).EnumerateAllChildren<FancyButton>().First());
                await game.Until(() => social.Friends.sentRequests.Any(r => r.info.FedId == (string)other.FedId), 20, "the invitation");
            }
            Assert.Equal(new[] { "Alpha", "Bravo" }, social.Friends.sentRequests.Select(r => r.info.DisplayName).OrderBy(n => n));
            foreach (var other in others)
                Assert.Equal((string)Me(game), (await other.GetService<SocialService>().GetPendingRequests(ct: T)).Single().Requester.FedId);
        });

        [Fact]
        public void TheClansMenuSearchesJoinsLeavesAndCreatesClans() => BootedGame.Together(new[] { 0, 1, 2 }, async a =>
        {
            // A clan with no name is not created.
            var menu = await Clans(a);
            Tap(Tab(menu, "CreateClanView"));
            Tap(menu.EnumerateAllChildren<CreateClanDetails>().Single().ConfirmButton);
            await a.Frames(1);
            Assert.Null(menu.Social.PlayerClan);
            await CreateClan(a, "Alpha Racers");
        }, async b =>
        {
            await LeaveClan(b, await CreateClan(b, "Bravo Speedsters"));
            await JoinClan(b, "Alpha Racers");
        }, async c =>
        {
            var menu = await CreateClan(c, "Charlie Crew");
            await LeaveClan(c, menu);
            var search = menu.EnumerateAllChildren<SearchClansView>().Single();
            foreach (var (words, found) in new[] { ("", new[] { "Alpha Racers", "Bravo Speedsters", "Charlie Crew" }), ("alpha", new[] { "Alpha Racers" }) })
            {
                search.SearchClansField.Text = words;
                Tap(search.SearchButton);
                await c.Until(() => Listed(menu).Length == found.Length, 20, "the clans found");
                Assert.Equal(found, Listed(menu).Select(i => i.ClanName.Text).OrderBy(n => n));
            }
            await JoinClan(c, "Alpha Racers");
            // With a request out, no other is sent.
            Assert.All(Listed(menu), i => Assert.False(i.JoinButton.Visible));
            Assert.Equal("Alpha Racers", (await menu.Social.GetClanRequestsAsync()).Result.Single().Clan.GetDisplayName());
        });

        private static async Task<ClansMenu> Clans(BootedGame game)
        {
            if (game.Menus.Top is ClansMenu menu)
                return menu;
            await Open(game, "race_crew");
            return await game.Top<ClansMenu>();
        }

        private static FullWidthTab Tab(ClansMenu menu, string view) =>
            menu.Tabs.TabsContainer.Children.OfType<FullWidthTab>().Single(t => t.Content.GetType().Name == view);

        private static ClanItem[] Listed(ClansMenu menu) =>
            menu.EnumerateAllChildren<SearchClansView>().Where(v => v.Visible).SelectMany(v => v.EnumerateAllChildren<ClanItem>()).Where(i => i.Visible && i.Stage != null).ToArray();

        /// <summary>The player's own clan, made in the clans menu, whose home shows it.</summary>
        private static async Task<ClansMenu> CreateClan(BootedGame game, string name)
        {
            var menu = await Clans(game);
            Tap(Tab(menu, "CreateClanView"));
            ((UserInterface.Widgets.TextFieldContainer)Get(menu.EnumerateAllChildren<DisplayObjectContainer>().Single(c => c.GetType().Name == "CreateClanView"), "NameTextInput")).InputTextfield.Text = name;
            Tap(menu.EnumerateAllChildren<CreateClanDetails>().Single().ConfirmButton);
            await game.Until(() => menu.EnumerateAllChildren<ClanHomeView>().Single().Visible && menu.Social.PlayerClan?.DisplayName == name, 20, "the clan created");
            return menu;
        }

        private static async Task LeaveClan(BootedGame game, ClansMenu menu)
        {
            Tap(menu.EnumerateAllChildren<ClanHomeView>().Single().ClanDetails.LeaveClanButton);
            await game.Until(() => Shown(game.Root, "FullWidthAdaptableConfirmWindow").Any(), 20, "the confirmation");
            Tap((InteractiveObject)Get(Shown(game.Root, "FullWidthAdaptableConfirmWindow").Single(), "OkButton"));
            await game.Until(() => menu.Social.PlayerClan == null && Listed(menu).Any(), 20, "the clan left");
        }

        /// <summary>The player asks to join the clan from the clans menu's search list.</summary>
        private static async Task JoinClan(BootedGame game, string name)
        {
            var menu = await Clans(game);
            Tap(Tab(menu, "SearchClansView"));
            await game.Until(() => Listed(menu).Any(i => i.ClanName.Text == name), 20, "the clan listed");
            Tap(Listed(menu).First(i => i.ClanName.Text == name).JoinButton);
            await game.Until(() => menu.PendingRequests == 1, 20, "the request sent");
        }

        private static async Task<ClanSidePanel> SidePanel(BootedGame game)
        {
            // The player's clan is read once the base level is up.
            await game.Until(() => Social(game).PlayerClan != null, 20, "the player's clan");
            Tap(Child<InteractiveObject>(game.Menus.Top, "clansButton"));
            return (await game.Top<ClanSidePanelMenu>()).EnumerateAllChildren<ClanSidePanel>().Single();
        }

        [Fact]
        public void TheClanLeaderAnswersRequestsAndKicksAMember() => BootedGame.Together(new[] { 0, 1, 2, 3, 0, 2 }, async a =>
        {
            await CreateClan(a, "Alpha Racers");
        }, b => JoinClan(b, "Alpha Racers"), c => JoinClan(c, "Alpha Racers"), d => JoinClan(d, "Alpha Racers"), async a =>
        {
            // The leader comes back: the side panel shows the clan and the three requests.
            var panel = await SidePanel(a);
            Assert.Equal("ALPHA RACERS", panel.ClanName.Text);
            Tap(panel.TabRequestsButton);
            ClanSidePanelRequestItem[] Requests() => panel.EnumerateAllChildren<ClanSidePanelRequestItem>().Where(i => i.Visible && i.Stage != null).ToArray();
            await a.Until(() => Requests().Length == 3, 20, "the three requests");
            foreach (var left in new[] { 2, 1 })
            {
                Tap(Requests().First().AcceptButton);
                await a.Until(() => Requests().Length == left, 20, "a request accepted");
            }
            Tap(Requests().Single().DeclineButton);
            await a.Until(() => Requests().Length == 0 && panel.TabRequestsContainer.NoRequestContainer.Visible, 20, "a request declined");

            Tap(panel.InfoButton);
            var menu = await a.Top<ClansMenu>();
            ClanHomeMemberItem[] Members() => menu.EnumerateAllChildren<ClanHomeMemberItem>().Where(i => i.Visible && i.Stage != null).ToArray();
            await a.Until(() => Members().Length == 3, 20, "the three members");
            // The leader's own row offers nothing; the members' a kick and a friend request.
            Assert.False(Members().Single(i => i.PlayerTitle.Text == "menu.PRESIDENT").ActionsContainer.Visible);
            var others = Members().Where(i => i.ActionsContainer.Visible).ToArray();
            Assert.Equal(2, others.Count(i => i.PlayerTitle.Text == "menu.MEMBER" && i.KickButton.Visible));
            Tap(others[0].KickButton);
            await a.Until(() => Shown(a.Root, "FullWidthAdaptableConfirmWindow").Any(), 20, "the confirmation");
            Tap((InteractiveObject)Get(Shown(a.Root, "FullWidthAdaptableConfirmWindow").Single(), "OkButton"));
            await a.Until(() => Members().Length == 2, 20, "a member kicked");
            Tap(Members().Single(i => i.ActionsContainer.Visible).AddFriendButton);
            await a.Until(() => menu.Social.Friends.sentRequests.Any(), 20, "the friend request");
        }, async c =>
        {
            // The member who stayed comes back to the clan.
            var panel = await SidePanel(c);
            Assert.Equal("ALPHA RACERS", panel.ClanName.Text);
            Tap(panel.InfoButton);
            var menu = await c.Top<ClansMenu>();
            await c.Until(() => menu.EnumerateAllChildren<ClanHomeMemberItem>().Count(i => i.Visible && i.Stage != null) == 2, 20, "the two members");
        });

        [Fact]
        public void TheClanChatSendsAndShowsMessages() => BootedGame.Play(async game =>
        {
            var alpha = await Player(game, "alpha", "Alpha");
            var clan = await alpha.GetService<ClanService>().CreateClan(T, "Alpha Racers", "Clan", clanMaxSize: 20, clanMembership: ClanMembership.Open);
            var room = await alpha.GetService<ChatService>().SubscribeToRoom("clan_" + clan.Id, null, null, T);
            var heard = new System.Collections.Concurrent.ConcurrentQueue<string>();
            room.ChatMessageReceived += (_, message) => heard.Enqueue(message.Message);
            var listening = room.StartListening(T);

            await Open(game, "race_crew");
            var menu = await game.Top<ClansMenu>();
            var search = menu.EnumerateAllChildren<SearchClansView>().Single();
            Tap(search.SearchButton);
            await game.Until(() => search.EnumerateAllChildren<ClanItem>().Any(i => i.Visible && i.Stage != null), 20, "the clan listed");
            Tap(search.EnumerateAllChildren<ClanItem>().First(i => i.Visible && i.Stage != null).JoinButton);
            await game.Until(() => menu.Social.PlayerClanChat != null, 20, "the clan's chat");
            Tap(menu.EnumerateAllChildren<ClanHomeView>().Single().ClanDetails.ChatButton);
            var chat = (await game.Top<ClanSidePanelMenu>()).EnumerateAllChildren<ClanSidePanelChat>().Single();
            Assert.True(chat.Visible);

            var props = new CustomProperties();
            GameSocialComponent.ChatMessageMetaData.SaveTo(GameSocialComponent.ChatMessageMetaData.EType.Message, props);
            await room.SendMessage(new ChatUser { Nickname = "Alpha" }, "Welcome to the crew", props, T);
            // Nothing typed: the placeholder is not sent.
            var placeholder = chat.Input.Text;
            Tap(chat.SendButton);
            chat.Input.Text = "Hello crew";
            Tap(chat.SendButton);
            await game.Until(() => chat.Input.Text == placeholder, 20, "the message sent");
            ClanSidePanelChatItem[] Items() => chat.EnumerateAllChildren<ClanSidePanelChatItem>().Where(i => i.Visible && i.Stage != null).ToArray();
            await game.Until(() => Items().Length == 2, 20, "the two messages");
            // The list stays where it scrolled: the messages stay in view.
            await game.Frames(1);
            Assert.Equal(new[] { "Welcome to the crew", "Hello crew" }, Items().OrderBy(i => i.Y).Select(i => i.Message.PlainText));
            var senders = Items().OrderBy(i => i.Y).Select(i => i.PlayerName.HtmlText).ToArray();
            Assert.Contains("ALPHA", senders[0]);
            Assert.Equal("menu.YOU", senders[1]);
            await game.Until(() => heard.Count == 2, 20, "the player's message heard by the clan");
            Assert.Equal(new[] { "Welcome to the crew", "Hello crew" }, heard);
            room.StopListening();
        });

        [Fact]
        public void TheTrophyLeaderboardRanksThePlayers() => BootedGame.Play(async game =>
        {
            var board = game.World.GetPlayerProfile().TROPHY_LEADERBOARD_ID;
            foreach (var (user, name, trophies) in new[] { ("alpha", "Alpha", 120), ("bravo", "Bravo", 340) })
                await (await Player(game, user, name)).GetService<LeaderboardService>().GetLeaderboard(board, Leaderboard.LeaderboardSort.Descending).PostScore(trophies, name, ct: T);
            await Social(game).Session.GetService<LeaderboardService>().GetLeaderboard(board, Leaderboard.LeaderboardSort.Descending).PostScore(200, "Me", ct: T);

            await Open(game, "trophy_leaderboard");
            var menu = await Top(game, "LeaderboardMenu");
            UserInterface.Menus.Leaderboards.LeaderboardEntry[] Rows() => menu.EnumerateAllChildren<UserInterface.Menus.Leaderboards.LeaderboardEntry>().Where(e => e.Visible && e.Stage != null).ToArray();
            await game.Until(() => Rows().Length == 3, 20, "the three players");
            Assert.Equal(new[] { (1, 340, "Bravo"), (2, 200, "Me"), (3, 120, "Alpha") }, Rows().Select(r => (r.data.leaderboardRank, r.data.leaderboardScore, r.data.info.DisplayName)).OrderBy(r => r.leaderboardRank));
            Assert.True(Rows().Single(r => r.data.leaderboardRank == 2).data.isMe);

            // The player's own row offers nothing; another player's row offers a visit.
            var contextual = (DisplayObjectContainer)Get(menu.EnumerateAllChildren<DisplayObject>().First(c => c.GetType().Name == "LeaderboardView" && c.Visible), "_contextualMenu");
            Tap(Rows().Single(r => r.data.isMe));
            await game.Frames(0.3);
            Assert.Empty(contextual.Children);
            Tap(Rows().Single(r => r.data.leaderboardRank == 3));
            await game.Frames(0.3);
            Assert.NotEmpty(contextual.Children);
        });

        [Fact]
        public void TheInboxShowsMessagesAndTheirGiftsAreClaimed() => BootedGame.Play(async game =>
        {
            // Customer care sends the player two gifts.
            var care = new Messaging(await Player(game, "care", "Care"), "secured");
            foreach (var (text, token, amount) in new[] { ("Sorry for the wait", "hc", 5), ("Some planks for you", "plank", 3) })
                await care.PostMessage(Me(game), new JObject { ["message"] = text, ["gifts"] = new JArray(new JObject { ["name"] = token, ["value"] = amount.ToString() }) }.ToString(), isGift: true, ct: T);
            var inbox = game.World.GetInboxProfile();
            var inventory = game.World.GetInventory();
            await game.Until(() => inbox.Messages.Count == 2, 20, "the two messages");
            int hc = inventory.GetToken("hc"), planks = inventory.GetToken("plank");

            Tap(Child<InteractiveObject>(game.Root, "NewsButton"));
            var menu = await game.Top<UserInterface.Menus.Inbox.InboxMenu>();
            var rows = menu.EnumerateAllChildren<UserInterface.Menus.Inbox.Components.InboxMessageView>().Where(r => r.Visible).ToArray();
            Assert.Equal(new[] { "Some planks for you", "Sorry for the wait" }, rows.Select(r => r.Data.Text).OrderBy(t => t));
            var detail = menu.EnumerateAllChildren<DisplayObject>().Single(c => c.GetType().Name == "InboxMessageDetailView");
            var claim = (FancyButton)Get(detail, "_claimButton");
            foreach (var row in rows)
            {
                Tap(row);
                await game.Frames(0.2);
                Assert.True(row.Selected);
                Tap(claim);
                await game.Until(() => row.Data.IsClaimed, 20, "the gift claimed");
                // A claimed gift is not claimed again.
                Tap(claim);
                await game.Frames(0.2);
            }
            Assert.Equal((hc + 5, planks + 3), (inventory.GetToken("hc"), inventory.GetToken("plank")));
            Tap(((TopBarWindow)Get(menu, "_window")).closeButton);
            await game.Until(() => game.Menus.Count == 1, 5, "the inbox closed");
            // The gifts fly to their counters.
            var flying = (System.Collections.IList)Get(game.Root.DepositWidthdrawDisplayer, "_depositStack");
            await game.Until(() => flying.Count == 0, 10, "the gifts at their counters");
        });
    }
}
