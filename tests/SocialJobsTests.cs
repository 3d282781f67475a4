/*
 * Drives the game's social screens end to end, as a player would, and asserts on what those
 * screens show and what the social component holds. Each fact boots the game, either alone with
 * Play or as several players taking turns with Together. It taps the HUD's buttons and buildings,
 * then waits on polled conditions before asserting. Small helpers find on-screen parts by their
 * runtime type name and read non-public members by reflection, so the tests break if those member
 * names change. Other players are online sessions with portal profiles; their requests, scores and
 * messages are posted straight to the services. Later steps rely on state left by earlier ones,
 * such as a clan created or a name saved on leaving.
 */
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
    /// their chat, the trophy leaderboard and the inbox. Friends, clans and the clan's chat are
    /// played between booted players (BootedGame.Together); the other players are client sessions
    /// of the online platform's stand-in, with their portal profiles; what their games would tell
    /// the player (a notification message) they post themselves.
    /// </summary>
    [Collection("GameApplication")]
    public class SocialJobsTests
    {
        /// <summary>
        /// Each read builds a new source that cancels 30 seconds later. Every call that takes T
        /// therefore gets its own 30-second limit, counted from that call, rather than one deadline
        /// shared by the whole test.
        /// </summary>
        private static CancellationToken T => new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token;


        /// <summary>A toggle (a tab button) flips on a touch that begins and ends on it.</summary>
        private static void Press(InteractiveObject toggle)
        {
            // The same object gets the begin and then the end. Sending only one of the two events
            // would not count as a touch that began and ended on it.
            toggle.DispatchBeginTouch(new TouchEventArgs(TouchEventArgs.TouchType.BEGIN));
            toggle.DispatchTouchEnd(new TouchEventArgs(TouchEventArgs.TouchType.END));
        }


        /// <summary>
        /// Matches on the short type name, not the namespace-qualified one, and keeps only
        /// containers that are visible and still attached to a stage. Only the item's own Visible
        /// flag is checked, not its parents'. That is why the friend-removal test adds its own
        /// check up the parent chain.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<DisplayObjectContainer> Shown(DisplayObject root, string typeName) =>
            ((DisplayObjectContainer)root).EnumerateAllChildren<DisplayObjectContainer>().Where(c => c.GetType().Name == typeName && c.Visible && c.Stage != null);

        /// <summary>A member of a screen's part that the tests cannot name (internal or private).</summary>
        private static object Get(object o, string member)
        {
            // These flags find instance members of any visibility declared on the runtime type. A
            // private member declared on a base class is not returned by them, so looking one up
            // yields null.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // A property is tried first. When no property has that name, or its value is null, the
            // field of that name is read instead. A name found as neither gives null, and callers
            // then cast or dereference that null.
            return o.GetType().GetProperty(member, flags)?.GetValue(o) ?? o.GetType().GetField(member, flags)?.GetValue(o);
        }

        /// <summary>
        /// The social world component keeps one user component per credential. This fetches the one
        /// for the signed-in player, from which the tests read its session, friends, clans and
        /// alias.
        /// </summary>
        private static GameSocialComponent Social(BootedGame game) =>
            game.World.GetSocial().GetUserComponent<GameSocialComponent>(game.World.GetAuthentication().FedId);

        /// <summary>
        /// The signed-in player's credential, used as the recipient when other players post
        /// messages to it.
        /// </summary>
        private static Credential Me(BootedGame game) => game.World.GetAuthentication().FedId;

        private static async Task<DisplayObjectContainer> Top(BootedGame game, string menu)
        {
            // Waits until a menu whose runtime type has this name is on top of the stack, then
            // returns it. The cast throws if that top menu is not a container.
            await game.Until(() => game.Menus.Top?.GetType().Name == menu, 20, menu + " on top");
            return (DisplayObjectContainer)game.Menus.Top;
        }

        private static Task Open(BootedGame game, string buildingId)
        {
            // First throws if the level holds no building with this id. Interacting opens the
            // building's menu, and the half second of frames lets that menu be pushed before the
            // caller looks for it.
            game.World.GetMap().GetBuildings().First(b => b.BuildingID == buildingId).Interact();
            return game.Frames(0.5);
        }

        /// <summary>
        /// Gives the portal's HTTP transport access tokens from another player's session, asking
        /// for the read-only scope on each request. Session must be set before the transport first
        /// asks for a token.
        /// </summary>
        private sealed class PortalToken : IClientAuthentication
        {
            public Session Session;
            public Task<string> GenerateToken(CancellationToken ct) => Session.GetAccessToken(new[] { "auth_ro" }, false, null, ct);
        }

        /// <summary>
        /// Another player: signed in on the online platform, with a portal profile and the name and
        /// level other players see (its matchers, in the portal's form).
        /// </summary>
        private static async Task<Session> Player(BootedGame game, string user, string name, int level = 5)
        {
            // Each distinct user string gives its own anonymous account, with a device id built
            // from it, so "alpha" and "bravo" never share a session.
            var session = await new Federation(game.Server.ClientId, game.Server.EnvironmentSwitcherUrl)
                .OpenSession(new Credential(CredentialType.anonymous, user), "secret", "device-" + user, ct: T);
            // The host is disposed right after the profile read. Only the call's effect on the
            // portal matters here; the returned profile is dropped.
            using (var portal = new HostBuilder().AddService<Portal.Common.Profile.ProfileClient>()
                .RegisterType<Transport>(_ => new HttpTransport(new Uri(game.Portal.Endpoint), new PortalToken { Session = session })).Build())
            {
                await portal.GetService<Portal.Common.Profile.ProfileClient>().GetProfileAsync(new GetProfileRequest(), T);
            }
            // Starts from the default matchers generated for an empty profile, then overwrites the
            // name and level. The matchers are stored as JSON text in the "_matchers" profile
            // field, which is how other players see this name and level.
            Portal.Common.Matcher.MatcherSection.GenerateMatchers(new JObject(), 0, out var matchers);
            matchers["EmpireName"] = name;
            matchers["PlayerLevel"] = level;
            await session.GetService<StorageService>().SetProfileField("_matchers", matchers.ToString(), T);
            return session;
        }

        // The phone takes the focus from the game (the engine stand-in's host side).
        [System.Runtime.InteropServices.DllImport("nativeengine")]
        private static extern void NativeEngineStandIn_FocusLost();

        /// <summary>The player names its empire at its name sign.</summary>
        private static async Task Named(BootedGame game, string name)
        {
            // The confirm button is found by its label matching the localized text, so changing
            // that label's text breaks the lookup. The input's text is set through its "text"
            // property rather than by typing.
            game.World.GetMap().GetBuildings().First(b => b.BuildingID == "tycoon_name").Interact();
            var menu = await Top(game, "NameYourEmpireMenu");
            var field = menu.EnumerateAllChildren<DisplayObject>().First(c => c.GetType().Name == "TextInputField");
            field.GetType().GetProperty("text").SetValue(field, name);
            Tap(menu.EnumerateAllChildren<FancyButton>().First(b => b.Label?.Text == "menu.CONFIRM".LocString()));
            // The name counts as set once the name menu has closed and only one menu is left on
            // the stack.
            await game.Until(() => game.Menus.Count == 1, 10, "the name set");
        }

        /// <summary>
        /// The player leaves the game: it saves the profile to the portal (five seconds after its load at the
        /// least), which writes the player's matchers, its name among them, for the others to read.
        /// </summary>
        private static async Task Leaves(BootedGame game)
        {
            // The wait has to come before the focus loss, so the save is not triggered too soon
            // after load.
            await game.Frames(5);
            NativeEngineStandIn_FocusLost();
        }

        /// <summary>The friends menu on the tab (my friends, requests, find).</summary>
        private static async Task<DisplayObjectContainer> Friends(BootedGame game, int tab)
        {
            // The HUD must be on top, because friendsButton is looked up under the current top
            // menu.
            Tap(Child<InteractiveObject>(game.Menus.Top, "friendsButton"));
            var menu = await Top(game, "FriendsMenu");
            // Tab 0 is the menu's default and needs no press. The other tabs are taken in
            // display-list order, so ElementAt(tab) assumes that order matches the order of the
            // tabs on screen.
            if (tab > 0)
                Press(menu.EnumerateAllChildren<InteractiveObject>().Where(c => c.Name == "TabButton").ElementAt(tab));
            await game.Frames(0.3);
            return menu;
        }

        /// <summary>A code looked up on the find tab; the player found is invited from its popup.</summary>
        private static async Task FindAndInvite(BootedGame game, DisplayObjectContainer menu, string code)
        {
            // The field is private to the view and is filled by reflection. Single on the popup
            // throws if more than one FriendPopup is shown. The invite is taken to be the first
            // FancyButton in the popup window's bottom bar.
            var find = menu.EnumerateAllChildren<DisplayObjectContainer>().First(c => c.GetType().Name == "FindFriendsView");
            var field = Get(find, "_findFriendField");
            field.GetType().GetProperty("text").SetValue(field, code);
            Tap(Child<InteractiveObject>(find, "SearchFriendButton"));
            await game.Until(() => Shown(game.Root, "FriendPopup").Any(), 20, "the found player");
            Tap(((DisplayObjectContainer)Get(Get(Shown(game.Root, "FriendPopup").Single(), "_window"), "bottomBar")).EnumerateAllChildren<FancyButton>().First());
        }

        /// <summary>
        /// A friend card's shown name, read from its private text field.
        /// </summary>
        private static string NameOn(DisplayObject view) => ((Ixtarex.Engine.UI.Flash.Text.Textfield)Get(view, "_friendName")).Text;

        /// <summary>
        /// The steps hand state to one another. The first step fills `code` with Bravo's alias, and
        /// Alpha and Charlie use it to find Bravo. Each step ends by leaving the game, so its saved
        /// name is visible to the next step.
        /// </summary>
        [Fact]
        public void TwoBootedPlayersBecomeFriendsAndVisit()
        {
            // Bravo (1) gives its friend code; Alpha (0) and Charlie (2) find Bravo by it and ask; Bravo
            // takes both requests on its requests tab; Alpha visits Bravo's city from its list.
            string code = null;
            // Names the player's empire, invites Bravo from the find tab, and waits until the
            // social component records a sent request. With twice set, a second invite must raise
            // the already-sent prompt, whose title is compared as the raw key. The player then
            // leaves so that its name is saved.
            async Task Asks(BootedGame game, string name, bool twice)
            {
                await Named(game, name);
                var social = Social(game);
                var menu = await Friends(game, 2);
                await FindAndInvite(game, menu, code);
                await game.Until(() => social.Friends.sentRequests.Any(), 20, "the request sent");
                if (twice)
                {
                    // Bravo asked again: the request is already sent.
                    await FindAndInvite(game, menu, code);
                    await game.Until(() => game.Root.PromptManager.CurrentPrompt != null, 20, "the refusal");
                    Assert.Equal("menu.ERROR_FRIEND_REQUEST_ALREADY_SENT_TITLE", game.Root.PromptManager.CurrentPrompt.data.title);
                }
                await Leaves(game);
            }
            // Each index lines up with one step after it, in order. Player 1 (Bravo) runs the
            // first and fourth steps, player 0 (Alpha) the second and fifth, and player 2
            // (Charlie) the third.
            BootedGame.Together(new[] { 1, 0, 2, 1, 0 }, async bravo =>
            {
                // The assignment inside the condition stores each polled alias. When the wait
                // ends, `code` holds the first non-empty one.
                await bravo.Until(() => !string.IsNullOrEmpty(code = Social(bravo).CachedAlias), 20, "the friend code");
            }, alpha => Asks(alpha, "Alpha Acres", true), charlie => Asks(charlie, "Charlie Cove", false), async bravo =>
            {
                await Named(bravo, "Bravo Bay");
                var menu = await Friends(bravo, 1);
                // Re-evaluated on every call, because accepting a request rebuilds the cards. Only
                // cards with a request and an accept button still on stage count.
                DisplayObjectContainer[] Requests() => Shown(menu, "FriendView").Where(v => Get(v, "request") != null && ((DisplayObject)Get(v, "_acceptButton")).Stage != null).ToArray();
                await bravo.Until(() => Requests().Length == 2, 20, "the two requests");
                // Sorted by name, so the order in which the two requests arrived does not matter.
                Assert.Equal(new[] { "Alpha Acres", "Charlie Cove" }, Requests().Select(NameOn).OrderBy(n => n));
                // left counts down from 1 to 0. With two cards, the first is accepted and the loop
                // waits for one card, then the next is accepted and it waits for none.
                for (int left = 1; left >= 0; left--)
                {
                    Tap((InteractiveObject)Get(Requests().First(), "_acceptButton"));
                    await bravo.Until(() => Requests().Length == left, 20, "the request accepted");
                }
                // The first tab button is the list of the player's own friends.
                Press(menu.EnumerateAllChildren<InteractiveObject>().First(c => c.Name == "TabButton"));
                await bravo.Until(() => Social(bravo).Friends.validProfileFriends.Count() == 2, 20, "the two friends");
                await bravo.Frames(0.3);
                // Distinct is needed because the same friend can appear on more than one
                // FriendView at once. A third name, shown as the key menu.AI_FRIEND, always sits
                // in the list beside the two real friends.
                Assert.Equal(new[] { "Alpha Acres", "Charlie Cove", "menu.AI_FRIEND" }, Shown(menu, "FriendView").Where(v => Get(v, "friend") != null).Select(NameOn).Distinct().OrderBy(n => n));
                await Leaves(bravo);
            }, async alpha =>
            {
                var menu = await Friends(alpha, 0);
                // Bravo's card in the list: a card holding a friend whose shown name is Bravo's
                // empire name.
                DisplayObjectContainer Card() => Shown(menu, "FriendView").FirstOrDefault(v => Get(v, "friend") != null && NameOn(v) == "Bravo Bay");
                await alpha.Until(() => Card() != null, 20, "Bravo in the friends list");
                Tap(Card());
                await alpha.Frames(0.3);
                Tap(Child<InteractiveObject>(alpha.Root, "VisitButton"));
                // Bravo's city loads with its own HUD, which names it.
                var client = alpha.World.GetGlobalComponent<Game.Online.GameClientComponent>();
                // Filled inside the wait's condition, so the visited city's root can be compared
                // with the next root once the player is home.
                UserInterface.RootAction visited = null;
                // The visit counts as loaded only when all of these hold: the level has loaded,
                // the visiting flag is set, and the level's stage has a root other than the
                // player's own. That root must also have its HUD on top.
                await alpha.Until(() => client.IsPlayerLevelLoaded && client.VisitedPlayer
                    && (visited = alpha.World.LevelComponents?.GetComponent<Ixtarex.Engine.SWFComponent>()?.Stage?.Children.OfType<UserInterface.RootAction>().FirstOrDefault()) != null
                    && visited != alpha.Root && visited.MenuStack.Top?.GetType().Name == "HUD", 30, "Bravo's city");
                Assert.Equal("Bravo Bay", ((Ixtarex.Engine.UI.Flash.Text.Textfield)Get(visited.MenuStack.Top, "_friendName")).Text);
                // Its home button brings the player back.
                Tap(Child<InteractiveObject>(visited, "btn_home"));
                // The return counts when a fresh root, different from the visited one, has its HUD
                // on top and the visiting flag is cleared. It is not compared with alpha.Root.
                await alpha.Until(() => client.IsPlayerLevelLoaded && !client.VisitedPlayer && alpha.World.LevelComponents?.GetComponent<Ixtarex.Engine.SWFComponent>()?.Stage?.Children.OfType<UserInterface.RootAction>().FirstOrDefault() is var root
                    && root != null && root != visited && root.MenuStack.Top?.GetType().Name == "HUD", 30, "the player's own city");
            });
        }

        /// <summary>
        /// The player asks two others to be friends through its own session. Each other player
        /// accepts its one pending request and posts the notification that the game expects. The
        /// player then removes one friend from the friends menu, and the removal must show on both
        /// sides.
        /// </summary>
        [Fact]
        public void AFriendIsRemoved() => BootedGame.Play(async game =>
        {
            var social = Social(game);
            var others = new[] { await Player(game, "alpha", "Alpha"), await Player(game, "bravo", "Bravo") };
            // Two players took the player's friend requests.
            foreach (var other in others)
            {
                await social.Session.GetService<SocialService>().GetAddConnectionRequest(other.FedId, ct: T);
                // Single assumes the other player has exactly one pending request, the one just
                // sent.
                var request = (await other.GetService<SocialService>().GetPendingRequests(ct: T)).Single();
                await other.GetService<SocialService>().MakeChoiceOnPendingRequest(SocialApi.RequestOperation.accept, request.Id, T);
                // The message text is the tag, a semicolon, then the accepting player's id.
                await new Messaging(other).PostMessage(Me(game), "FriendRequestAccepted;" + (string)other.FedId, ct: T);
            }
            Tap(Child<InteractiveObject>(game.Menus.Top, "friendsButton"));
            var menu = await Top(game, "FriendsMenu");
            await game.Until(() => social.Friends.validProfileFriends.Count() == 2, 20, "the two friends");
            await game.Frames(0.5);
            // A friend's card in the list on show (the hint tile a card was before keeps its friend).
            bool Seen(DisplayObject d) => d == null || d.Visible && Seen(d.Parent);
            // Hint tiles are skipped, and a card is matched by the shown name in its friend's
            // info.
            DisplayObjectContainer Card(string name) => Shown(menu, "FriendView").FirstOrDefault(v => Seen(v) && !(bool)Get(v, "isHint") && Get(v, "friend") != null && ((PlayerInfo)Get(Get(v, "friend"), "info")).DisplayName == name);

            Tap(Card("Alpha"));
            await game.Frames(0.3);
            // RemoveButton appears under the root only after a card has been selected, which is
            // why the wait above comes first.
            Tap(Child<InteractiveObject>(game.Root, "RemoveButton"));
            await game.Until(() => Shown(game.Root, "FriendPopup").Any(), 5, "the question");
            Tap(((DisplayObjectContainer)Get(Get(Shown(game.Root, "FriendPopup").Single(), "_window"), "bottomBar")).EnumerateAllChildren<FancyButton>().First());
            await game.Until(() => social.Friends.validProfileFriends.Count() == 1, 20, "the friend removed");
            // The removal reaches the other player's side as well: Alpha has no connections left.
            Assert.Empty(await others[0].GetService<SocialService>().ListConnections(ct: T));
            // Bravo's card has to stay while Alpha's disappears, so the list is redrawn without
            // wiping the remaining friend.
            await game.Until(() => Card("Alpha") == null && Card("Bravo") != null, 5, "the friend's card gone, the other's kept");
        });

        // What the phone's clipboard holds (the engine stand-in's host side).
        [System.Runtime.InteropServices.DllImport("nativeengine")]
        private static extern IntPtr NativeEngineStandIn_Clipboard();

        /// <summary>
        /// Covers two paths of the find tab: copying the player's own code, and searching with an
        /// empty field.
        /// </summary>
        [Fact]
        public void TheFindTabCopiesThePlayersCodeAndLooksUpNoEmptyOne() => BootedGame.Play(async game =>
        {
            var menu = await Friends(game, 2);
            var find = menu.EnumerateAllChildren<DisplayObjectContainer>().First(c => c.GetType().Name == "FindFriendsView");
            // The player's own code, from its button, goes to the phone's clipboard, and the game says so.
            Tap(Child<InteractiveObject>(find, "AliasButton"));
            await game.Until(() => game.Root.PopupManager.CurrentPopup?.GetType().Name == "GenericPopup", 5, "the code copied");
            // The clipboard holds the alias prefixed with "#". The native string is read back as
            // UTF-8.
            Assert.Equal("#" + Social(game).CachedAlias, System.Runtime.InteropServices.Marshal.PtrToStringUTF8(NativeEngineStandIn_Clipboard()));
            Tap(game.Root.PopupManager.CurrentPopup.EnumerateAllChildren<FancyButton>().First(b => b.Label?.Text == "menu.OK".LocString()));
            await game.Until(() => game.Root.PopupManager.CurrentPopup == null, 5, "the popup closed");
            // An empty code is not looked up.
            var field = Get(find, "_findFriendField");
            field.GetType().GetProperty("text").SetValue(field, "");
            Tap(Child<InteractiveObject>(find, "SearchFriendButton"));
            // Half a second of frames gives a lookup time to answer, so no popup after that means
            // no lookup was made.
            await game.Frames(0.5);
            Assert.Empty(Shown(game.Root, "FriendPopup"));
        });

        /// <summary>
        /// Every login event's result is recorded in order and the list is never cleared. The two
        /// sign-in paths therefore add up in it.
        /// </summary>
        [Fact]
        public void ASocialSignInIsRefusedWithItsPrompt() => BootedGame.Play(async game =>
        {
            var results = new System.Collections.Generic.List<SnsResult>();
            Social(game).LoginEvent += (_, e) => results.Add(e.Result);
            // The phone's sign-in refuses; the game tells so, and the prompt's button closes it.
            async Task Refused(int times)
            {
                await game.Until(() => game.Root.PromptManager.CurrentPrompt != null, 10, "the refusal");
                Assert.Equal("menu.ERROR_CONNECTION_FAILED_TITLE".LocString(), game.Root.PromptManager.CurrentPrompt.data.title);
                // For times = 2 the expected list is Connecting, Failed, Connecting, Failed,
                // covering the first attempt and then the second.
                Assert.Equal(Enumerable.Repeat(new[] { SnsResult.Connecting, SnsResult.Failed }, times).SelectMany(r => r), results);
                Tap(game.Root.PromptManager.CurrentPrompt.EnumerateAllChildren<FancyButton>().First(b => b.Label?.Text == "menu.OK".LocString()));
                await game.Until(() => game.Root.PromptManager.CurrentPrompt == null, 5, "the prompt closed");
            }

            // The friends list's tile that connects to Facebook.
            var menu = await Friends(game, 0);
            // The tile that connects a social account is the first FriendView flagged as a hint.
            Tap(Shown(menu, "FriendView").First(v => (bool)Get(v, "isHint")));
            await Refused(1);
            // The friends menu is closed with its window's close button, and the HUD must be back
            // on top before the settings are opened.
            Tap(menu.EnumerateAllChildren<TopBarWindow>().First().closeButton);
            await Top(game, "HUD");

            // The settings' Facebook button, the first of their social ones.
            Tap(game.Root.LayerFreemiumBar.Children.OfType<UserInterface.Menus.HUD.Controls.TopBar>().Single().SettingsButton);
            var settings = await Top(game, "Settings");
            // The button to press is taken to be the first FancyButton directly inside
            // SocialLayout.
            Tap(Child<DisplayObjectContainer>(settings, "SocialLayout").Children.OfType<FancyButton>().First());
            await Refused(2);
        });

        /// <summary>
        /// Three players each run one step in turn. After A's and B's steps, C's searches expect
        /// all three clans to exist, including the two whose creators have left them.
        /// </summary>
        [Fact]
        public void TheClansMenuSearchesJoinsLeavesAndCreatesClans() => BootedGame.Together(new[] { 0, 1, 2 }, async a =>
        {
            // A clan with no name is not created.
            var menu = await Clans(a);
            // With the name field left empty, the confirm button must create nothing; one second
            // of frames leaves time for a clan to appear.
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
            // An empty search lists every clan. "alpha" finds "Alpha Racers" despite the different
            // case.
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
            // The request list holds only this player's request, even though Bravo also asked to
            // join the same clan.
            Assert.Equal("Alpha Racers", (await menu.Social.GetClanRequestsAsync()).Result.Single().Clan.GetDisplayName());
        });

        /// <summary>
        /// An open clans menu is reused, so the building is interacted with only when that menu is
        /// not already on top.
        /// </summary>
        private static async Task<ClansMenu> Clans(BootedGame game)
        {
            if (game.Menus.Top is ClansMenu menu)
                return menu;
            await Open(game, "menu_clans");
            return await game.Top<ClansMenu>();
        }

        /// <summary>
        /// Single throws unless exactly one tab holds a content view of that type.
        /// </summary>
        private static FullWidthTab Tab(ClansMenu menu, string view) =>
            menu.Tabs.TabsContainer.Children.OfType<FullWidthTab>().Single(t => t.Content.GetType().Name == view);

        /// <summary>
        /// Clan items are taken only from a visible search view, and each item must itself be
        /// visible and on stage.
        /// </summary>
        private static ClanItem[] Listed(ClansMenu menu) =>
            menu.EnumerateAllChildren<SearchClansView>().Where(v => v.Visible).SelectMany(v => v.EnumerateAllChildren<ClanItem>()).Where(i => i.Visible && i.Stage != null).ToArray();

        /// <summary>The player's own clan, made in the clans menu, whose home shows it.</summary>
        private static async Task<ClansMenu> CreateClan(BootedGame game, string name)
        {
            var menu = await Clans(game);
            Tap(Tab(menu, "CreateClanView"));
            ((UserInterface.Widgets.TextFieldContainer)Get(menu.EnumerateAllChildren<DisplayObjectContainer>().Single(c => c.GetType().Name == "CreateClanView"), "NameTextInput")).InputTextfield.Text = name;
            Tap(menu.EnumerateAllChildren<CreateClanDetails>().Single().ConfirmButton);
            // The clan counts as made only when its home view is showing and the social component
            // holds a clan of that name.
            await game.Until(() => menu.EnumerateAllChildren<ClanHomeView>().Single().Visible && menu.Social.PlayerClan?.DisplayName == name, 20, "the clan created");
            return menu;
        }

        private static async Task LeaveClan(BootedGame game, ClansMenu menu)
        {
            Tap(menu.EnumerateAllChildren<ClanHomeView>().Single().ClanDetails.LeaveClanButton);
            await game.Until(() => Shown(game.Root, "FullWidthAdaptableConfirmWindow").Any(), 20, "the confirmation");
            Tap((InteractiveObject)Get(Shown(game.Root, "FullWidthAdaptableConfirmWindow").Single(), "OkButton"));
            // Leaving ends when the player has no clan and the search list shows clans again.
            await game.Until(() => menu.Social.PlayerClan == null && Listed(menu).Any(), 20, "the clan left");
        }

        /// <summary>The player asks to join the clan from the clans menu's search list.</summary>
        private static async Task JoinClan(BootedGame game, string name)
        {
            var menu = await Clans(game);
            Tap(Tab(menu, "SearchClansView"));
            await game.Until(() => Listed(menu).Any(i => i.ClanName.Text == name), 20, "the clan listed");
            Tap(Listed(menu).First(i => i.ClanName.Text == name).JoinButton);
            // The request counts as sent when the menu counts exactly one pending request.
            await game.Until(() => menu.PendingRequests == 1, 20, "the request sent");
        }

        private static async Task<ClanSidePanel> SidePanel(BootedGame game)
        {
            // The player's clan is read once the base level is up.
            await game.Until(() => Social(game).PlayerClan != null, 20, "the player's clan");
            Tap(Child<InteractiveObject>(game.Menus.Top, "clansButton"));
            // Returns the side panel inside the menu that the clans button opens; Single throws
            // unless there is exactly one.
            return (await game.Top<ClanSidePanelMenu>()).EnumerateAllChildren<ClanSidePanel>().Single();
        }

        private static ClanSidePanelRequestItem[] Requests(ClanSidePanel panel) =>
            panel.EnumerateAllChildren<ClanSidePanelRequestItem>().Where(i => i.Visible && i.Stage != null).ToArray();

        /// <summary>The side panel's requests tab, with the requests to join the leader's clan.</summary>
        private static async Task Requested(BootedGame game, ClanSidePanel panel, int count)
        {
            Tap(panel.TabRequestsButton);
            await game.Until(() => Requests(panel).Length == count, 20, "the requests");
        }

        /// <summary>The leader takes the first request into the clan.</summary>
        private static async Task Accept(BootedGame game, ClanSidePanel panel)
        {
            // Counted before the tap: with 3 requests shown, the wait is for 2.
            int left = Requests(panel).Length - 1;
            Tap(Requests(panel).First().AcceptButton);
            await game.Until(() => Requests(panel).Length == left, 20, "a request accepted");
        }

        /// <summary>
        /// Player 0 runs the first and fifth steps, players 1, 2 and 3 each ask to join, and player
        /// 2 runs the last step. The leader accepts the first two requests in list order and
        /// declines the third. It then kicks the first member row that offers actions.
        /// </summary>
        [Fact]
        public void TheClanLeaderAnswersRequestsAndKicksAMember() => BootedGame.Together(new[] { 0, 1, 2, 3, 0, 2 }, async a =>
        {
            await CreateClan(a, "Alpha Racers");
        }, b => JoinClan(b, "Alpha Racers"), c => JoinClan(c, "Alpha Racers"), d => JoinClan(d, "Alpha Racers"), async a =>
        {
            // The leader comes back: the side panel shows the clan and the three requests.
            var panel = await SidePanel(a);
            // The panel shows the clan's name upper-cased.
            Assert.Equal("ALPHA RACERS", panel.ClanName.Text);
            await Requested(a, panel, 3);
            await Accept(a, panel);
            await Accept(a, panel);
            Tap(Requests(panel).Single().DeclineButton);
            // Declining clears the list and shows the container for the empty state.
            await a.Until(() => Requests(panel).Length == 0 && panel.TabRequestsContainer.NoRequestContainer.Visible, 20, "a request declined");

            Tap(panel.InfoButton);
            var menu = await a.Top<ClansMenu>();
            ClanHomeMemberItem[] Members() => menu.EnumerateAllChildren<ClanHomeMemberItem>().Where(i => i.Visible && i.Stage != null).ToArray();
            // Three rows: the leader plus the two accepted members.
            await a.Until(() => Members().Length == 3, 20, "the three members");
            // The leader's own row offers nothing; the members' a kick and a friend request.
            Assert.False(Members().Single(i => i.PlayerTitle.Text == "menu.PRESIDENT").ActionsContainer.Visible);
            var others = Members().Where(i => i.ActionsContainer.Visible).ToArray();
            Assert.Equal(2, others.Count(i => i.PlayerTitle.Text == "menu.MEMBER" && i.KickButton.Visible));
            Tap(others[0].KickButton);
            await a.Until(() => Shown(a.Root, "FullWidthAdaptableConfirmWindow").Any(), 20, "the confirmation");
            Tap((InteractiveObject)Get(Shown(a.Root, "FullWidthAdaptableConfirmWindow").Single(), "OkButton"));
            await a.Until(() => Members().Length == 2, 20, "a member kicked");
            // After the kick, exactly one row still offers actions, and its add-friend button
            // sends a friend request.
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

        /// <summary>The lines of the clan's chat on show, top to bottom: the text, who sent it and the sender's title.</summary>
        private static (string text, string sender, string title)[] Lines(ClanSidePanelChat chat) =>
            chat.EnumerateAllChildren<ClanSidePanelChatItem>().Where(i => i.Visible && i.Stage != null).OrderBy(i => i.Y)
                .Select(i => (i.Message.PlainText, i.PlayerName.HtmlText == "menu.YOU" ? "me" : "other", i.PlayerTitle.Text)).ToArray();

        /// <summary>A line typed in the clan's chat and sent: shown, and the input cleared.</summary>
        private static async Task Say(BootedGame game, ClanSidePanelChat chat, string line)
        {
            // After sending, the input shows the localized placeholder again, so "cleared" is
            // checked against that text.
            var placeholder = "menu.CHAT_MESSAGE_PLACEHOLDER".LocString();
            chat.Input.Text = line;
            Tap(chat.SendButton);
            await game.Until(() => chat.Input.Text == placeholder && Lines(chat).Any(l => l.text == line), 20, "the line sent and shown");
        }

        /// <summary>
        /// Players 0 and 1 alternate, 0 first. The leader's first step opens the chat right after
        /// making the clan. That chat object must exist before any member has joined.
        /// </summary>
        [Fact]
        public void TheClanChatSendsAndShowsMessages() => BootedGame.Together(new[] { 0, 1, 0, 1, 0 }, async a =>
        {
            // The leader's clan, its chat opened as soon as the clan is made, before the clan's chat is joined.
            Tap((await CreateClan(a, "Alpha Racers")).EnumerateAllChildren<ClanHomeView>().Single().ClanDetails.ChatButton);
            var chat = (await a.Top<ClanSidePanelMenu>()).EnumerateAllChildren<ClanSidePanelChat>().Single();
            await a.Until(() => Get(chat, "_chat") != null, 20, "the clan's chat");
        }, b => JoinClan(b, "Alpha Racers"), async a =>
        {
            // The leader takes Bravo into the clan and writes in the clan's chat.
            var panel = await SidePanel(a);
            await Requested(a, panel, 1);
            await Accept(a, panel);
            Tap(panel.TabChatButton);
            var chat = panel.TabChatContainer;
            await a.Until(() => Get(chat, "_chat") != null, 20, "the clan's chat");
            // An empty line: the input taken (its placeholder cleared), nothing typed, the send button
            // tapped (which takes the focus): nothing is sent.
            chat.Input.DispatchFocusIn(new FocusEventArgs());
            chat.Input.DispatchFocusOut(new FocusEventArgs());
            Tap(chat.SendButton);
            await Say(a, chat, "Gear up");
            await Say(a, chat, "Bring spare tyres");
            // One second of frames lets any unexpected extra line arrive before the exact
            // comparison.
            await a.Frames(1);
            Assert.Equal(new[] { ("Gear up", "me", "menu.PRESIDENT"), ("Bring spare tyres", "me", "menu.PRESIDENT") }, Lines(chat));
        }, async b =>
        {
            // Bravo, now a member, finds the leader's lines in the clan's chat and answers.
            var chat = (await SidePanel(b)).TabChatContainer;
            // Bravo sees the leader's two lines marked as another's, with the president's title.
            await b.Until(() => Lines(chat).Length == 2, 20, "the leader's lines");
            Assert.Equal(new[] { ("Gear up", "other", "menu.PRESIDENT"), ("Bring spare tyres", "other", "menu.PRESIDENT") }, Lines(chat));
            await Say(b, chat, "On my way");
        }, async a =>
        {
            // The leader comes back to Bravo's answer.
            var chat = (await SidePanel(a)).TabChatContainer;
            // The three lines are in sending order; Bravo's answer carries the member's title.
            await a.Until(() => Lines(chat).Length == 3, 20, "the clan's three lines");
            Assert.Equal(new[] { ("Gear up", "me", "menu.PRESIDENT"), ("Bring spare tyres", "me", "menu.PRESIDENT"), ("On my way", "other", "menu.MEMBER") }, Lines(chat));
        });

        /// <summary>
        /// The test runs against its own server and a freshly created game application, with a
        /// world holding only the chat component. A new anonymous player, whose profile names no
        /// language, must still join the room.
        /// </summary>
        [Fact]
        public void TheChatJoinsItsChannelWhenTheProfileHasNoLanguage()
        {
            using (var server = GameSetUp.NewServer())
            {
                Ixtarex.Engine.GameApplication.Destroy();
                Ixtarex.Engine.GameApplication.Create(new Ixtarex.Engine.GameApplication.Arguments());
                var chat = new Ixtarex.Engine.World().WorldComponents.AddComponent<ChatComponent>();
                var joined = new TaskCompletionSource<bool>();
                // Either event settles the task, with true for joined and false for an error.
                // TrySetResult keeps a second event from throwing.
                chat.ChatRoomJoined += (_, e) => joined.TrySetResult(true);
                chat.ChatConnectionError += (_, e) => joined.TrySetResult(false);
                async Task Job()
                {
                    // A new player: its profile names no language.
                    chat.Session = await new Federation(server.ClientId, server.EnvironmentSwitcherUrl)
                        .OpenSession(new Credential(CredentialType.anonymous, "player-chat"), "secret", "device-chat", ct: T);
                    var listening = chat.Start("lobby");
                    // WaitAsync throws a TimeoutException if neither event arrives within 30
                    // seconds.
                    Assert.True(await joined.Task.WaitAsync(TimeSpan.FromSeconds(30)));
                    await chat.CloseConnection();
                    await listening.WaitAsync(TimeSpan.FromSeconds(30));
                }
                Task run = Job();
                // The game's synchronization context is given the running job, and the application
                // is destroyed only after Join returns. GetResult then rethrows any failure from
                // the job.
                Ixtarex.Engine.GameSynchronizationContext.Join(run);
                Ixtarex.Engine.GameApplication.Destroy();
                run.GetAwaiter().GetResult();
            }
        }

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
            // 340, 200 and 120 in descending order give Bravo rank 1, the player rank 2 and Alpha
            // rank 3.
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
            // Each message's JSON holds its text and a gifts array of name and value pairs, with
            // the value as a string.
            foreach (var (text, token, amount) in new[] { ("Sorry for the wait", "hc", 5), ("Some planks for you", "plank", 3) })
                await care.PostMessage(Me(game), new JObject { ["message"] = text, ["gifts"] = new JArray(new JObject { ["name"] = token, ["value"] = amount.ToString() }) }.ToString(), isGift: true, ct: T);
            var inbox = game.World.GetInboxProfile();
            var inventory = game.World.GetInventory();
            await game.Until(() => inbox.Messages.Count == 2, 20, "the two messages");
            // Counted after the messages arrive but before any claim. The final check then expects
            // these counts plus exactly what the gifts carry.
            int hc = inventory.GetToken("hc"), planks = inventory.GetToken("plank");

            Tap(Child<InteractiveObject>(game.Root, "NewsButton"));
            var menu = await game.Top<UserInterface.Menus.Inbox.InboxMenu>();
            var rows = menu.EnumerateAllChildren<UserInterface.Menus.Inbox.Components.InboxMessageView>().Where(r => r.Visible).ToArray();
            Assert.Equal(new[] { "Some planks for you", "Sorry for the wait" }, rows.Select(r => r.Data.Text).OrderBy(t => t));
            var detail = menu.EnumerateAllChildren<DisplayObject>().Single(c => c.GetType().Name == "InboxMessageDetailView");
            var claim = (FancyButton)Get(detail, "_claimButton");
            // Each row is selected and then claimed through the one shared claim button in the
            // detail view.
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

        /// <summary>
        /// A message whose gift sets one token to a given amount and also gives another token is
        /// applied without opening the inbox.
        /// </summary>
        [Fact]
        public void AResetGiftThatAlsoGivesATokenIsDeposited() => BootedGame.Play(async game =>
        {
            // Customer care sets the player's hard currency and gives three planks in one message.
            var care = new Messaging(await Player(game, "care", "Care"), "secured");
            var inventory = game.World.GetInventory();
            // The targets are worked out in advance. If the player starts with 40 of "hc", the
            // reset gift carries 50 and the count must end at 50. The planks must end 3 above
            // where they started.
            int hc = inventory.GetToken("hc") + 10, planks = inventory.GetToken("plank") + 3;
            await care.PostMessage(Me(game), new JObject { ["message"] = "Your account is fixed", ["gifts"] = new JArray(new JObject { ["name"] = "Resethc", ["value"] = hc.ToString() }, new JObject { ["name"] = "plank", ["value"] = "3" }) }.ToString(), isGift: true, ct: T);
            await game.Until(() => inventory.GetToken("plank") == planks, 20, "the planks given");
            // Checked only after the planks arrive, so both gifts from the message have been
            // handled.
            Assert.Equal(hc, inventory.GetToken("hc"));
        });

        [Fact]
        public void ThePlayersClanStaysWhenItsRefreshFindsTheNetworkDown() => BootedGame.Play(async game =>
        {
            var social = (await CreateClan(game, "Alpha Racers")).Social;
            // The network drops while the clans refresh: each request fails as it is sent.
            EventHandler<FedRequestMessage> down = (_, request) => throw new OnlineRequestFailedException("The network is down");
            social.Session.Federation.RequestStarted += down;
            try
            {
                // The refresh must not throw to the test. The handler is removed in finally
                // whether or not it does, so the rest of the game keeps its network.
                await social.RefreshClansAsync(true);
            }
            finally
            {
                social.Session.Federation.RequestStarted -= down;
            }
            // A failed refresh keeps the clan the player already had.
            Assert.Equal("Alpha Racers", social.PlayerClan?.DisplayName);
        });
    }
}
