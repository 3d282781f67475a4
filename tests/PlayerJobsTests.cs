using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Utils.Extensions;
using EngineOnline.Engine;
using Ixtarex.Engine;
using UserInterface.Menus.Store;
using UserInterface.Popups.IAPBundlePopup;
using UserInterface.Popups.IAPBundlePopup.Component;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Menus.HUD.Controls;
using UserInterface.Widgets;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The player's own screens, each opened in the booted game (BootedGame) from the HUD's own handler: a button
    /// of its top bar, the phone's back key, or a tap on a building of the base level.
    /// </summary>
    [Collection("GameApplication")]
    public class PlayerJobsTests
    {
        private static void Tap(InteractiveObject target) =>
            target.DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP, primaryTouch: true));

        /// <summary>A finger put on the control and lifted (what a toggle answers to).</summary>
        private static void Press(InteractiveObject target)
        {
            target.DispatchBeginTouch(new TouchEventArgs(TouchEventArgs.TouchType.BEGIN, primaryTouch: true));
            target.DispatchTouchEnd(new TouchEventArgs(TouchEventArgs.TouchType.END, primaryTouch: true));
        }

        /// <summary>The menu on top once it is the named one (most of the screens are internal to the UI).</summary>
        private static async Task<Ixtarex.Engine.UI.Controls.Menu> TopIs(BootedGame game, string menu)
        {
            await game.Until(() => game.Menus.Top?.GetType().Name == menu, what: menu + " on top, not " + game.Menus.Top?.GetType().Name);
            return game.Menus.Top;
        }

        private static FancyButton PurchaseButton(StorageBundleView bundle) => ((IAPButton)bundle.GetChildByName("purchaseButton")).Button;

        private static TopBar TopBar(BootedGame game) => game.Root.LayerFreemiumBar.Children.OfType<TopBar>().Single();

        private static FancyButton Button(DisplayObjectContainer within, string name) =>
            within.EnumerateAllChildren<FancyButton>().Single(button => button.Name == name);

        [Fact]
        public void TheBackKeyOnTheHudAsksWhetherToQuit() => BootedGame.Play(async game =>
        {
            // The quit question; the back key again answers it (no), and so does its cancel button.
            for (int answer = 0; answer < 2; answer++)
            {
                await game.BackKey();
                var popup = game.Root.PopupManager.CurrentPopup;
                Assert.Equal("GenericPopup", popup?.GetType().Name);
                Assert.Single(popup.EnumerateAllChildren<FancyButton>(), button => button.Name == "WarningQuitGamePopupQuitBtn");
                if (answer == 0)
                    await game.BackKey();
                else
                    Tap(Button(popup, "WarningQuitGamePopupCancelBtn"));
                await game.Until(() => game.Root.PopupManager.CurrentPopup == null, what: "the question answered");
                Assert.Equal("HUD", game.Menus.Top.GetType().Name);
            }

            // Its quit button ends the game's loop (waited for off the game's context, whose frames end with it).
            await game.BackKey();
            Tap(Button(game.Root.PopupManager.CurrentPopup, "WarningQuitGamePopupQuitBtn"));
            Assert.True(await Task.Run(() => SpinWait.SpinUntil(() => !MainLoop.IsStarted(), 20000)).ConfigureAwait(false));
        });

        [Fact]
        public void TheStoreListsItsBundlesAndSellsThemForGems() => BootedGame.Play(async game =>
        {
            var inventory = game.World.GetPlayerProfile().GetComponent<InventoryComponent>();
            var wood = "wood".ToToken();
            Tap(TopBar(game).CashBox);
            await TopIs(game, "StoreMenu");

            // The gem-paid bundles of the CRM's offline store and the phone store's real-money one.
            List<StorageBundleView> bundles = null;
            await game.Until(() => (bundles = game.Root.EnumerateAllChildren<StorageBundleView>().ToList()).Count == 3, what: "three bundles");
            Assert.Equal(new[] { "USD 4.99", "10", "25" }, bundles.Select(view => ((TextBase)PurchaseButton(view).additionalContent.GetChildByName("Label")).Text));

            // 300 coins for 10 gems, once the spend is confirmed; the thank-you popup for them.
            async Task<IAPPurchaseRecapPopup> Buy(int gemsLeft)
            {
                Tap(PurchaseButton(bundles[1]));
                var confirm = game.Root.PopupManager.CurrentOverlayPopup;
                Assert.Equal("InsufficientResourcesPopup", confirm?.GetType().Name);
                Tap(confirm.EnumerateAllChildren<FancyButton>().Single(button => button.Name == "PayButton"));
                await game.Until(() => inventory.GetToken(Token.HCToken) == gemsLeft && game.Root.PopupManager.CurrentOverlayPopup == null, what: "the gems paid");
                IAPPurchaseRecapPopup thanks = null;
                await game.Until(() => (thanks = game.Root.PopupManager.CurrentPopup as IAPPurchaseRecapPopup) != null, what: "the thank-you popup");
                return thanks;
            }

            // Once nothing flies to the top bar, its counters show the gems and coins the inventory holds.
            async Task CountersShow(int gems, int coins)
            {
                var flying = game.Root.DepositWidthdrawDisplayer;
                await game.Until(() => !flying.EnumerateAllChildren<CurrencyVfxSteer>().Any() && !flying.EnumerateAllChildren<TokenDisplayerAnimated>().Any(), what: "the coins landed");
                Assert.Equal((gems, coins, gems, coins), (inventory.GetToken(Token.HCToken), inventory.GetToken(Token.SCToken), TopBar(game).CashBox.CurrencyValue, TopBar(game).CoinBox.CurrencyValue));
            }

            // With 10 of the new player's 20 gems; the thank-you popup closes by its CONTINUE.
            var box = (await Buy(10)).EnumerateAllChildren<SingleTokenRecapBox>().Single();
            await game.Until(() => box.ContinueButton.Alpha == 1, what: "its CONTINUE shown");
            Tap(box.ContinueButton);
            await game.Until(() => game.Root.PopupManager.CurrentPopup == null, what: "the popup closed by CONTINUE");
            await CountersShow(10, 800);

            // 25 gems with 10 left: closing the popup refuses the bundle, nothing is taken or given.
            Tap(PurchaseButton(bundles[2]));
            var missing = game.Root.PopupManager.CurrentOverlayPopup;
            Assert.NotNull(missing);
            Tap(missing.EnumerateAllChildren<IAPButton>().Single(button => button.Name == "closeButton").Button);
            await game.Until(() => game.Root.PopupManager.CurrentOverlayPopup == null, what: "the popup closed");
            await game.Frames(0.5);
            Assert.Equal((10, 800, 0), (inventory.GetToken(Token.HCToken), inventory.GetToken(Token.SCToken), inventory.GetToken(wood)));

            // With the other 10; the back key closes the store under the thank-you popup first (the store takes it
            // before any popup), then the popup.
            await Buy(0);
            await game.BackKey();
            await TopIs(game, "HUD");
            await game.BackKey();
            await game.Until(() => game.Root.PopupManager.CurrentPopup == null, what: "the popup closed by the back key");
            await CountersShow(0, 1100);
        });

        [Fact]
        public void AStoreBundleThatListsAGoodTwiceHandsOverBothAmounts() => BootedGame.Play(game =>
        {
            // An offline store bundle (OfflineStoreData) with gems on two lines, 10 and 5: the store
            // shows, and a purchase hands over, one line of the 15 gems.
            var bundle = new EngineOnline.OnlinePlatform.OfflineStoreItem(Newtonsoft.Json.Linq.JObject.Parse(
                @"{ ""item"": ""gems"", ""group"": ""gem_pack"", ""billing_methods"": [],
                    ""bundle"": [ { ""item"": ""hc"", ""quantity"": 10 }, { ""item"": ""hc"", ""quantity"": 5 } ] }"));
            var item = new Game.Components.CRM.CRMStoreItemData(bundle, game.World.GetPlayerProfile()).Items.Single();
            Assert.Equal((Token.HCToken, new Game.Components.CRM.BundleItem(Token.HCToken, 15).Quantity), (item.Token, item.Quantity));
            return Task.CompletedTask;
        });

        [Fact]
        public void AStoreBundlesEarlyBuyBoxGoesOnceItsDiscountEnds() => BootedGame.Play(async game =>
        {
            Tap(TopBar(game).CashBox);
            await TopIs(game, "StoreMenu");
            StorageBundleView coins = null;
            await game.Until(() => (coins = game.Root.EnumerateAllChildren<StorageBundleView>().FirstOrDefault(view => ((TextBase)PurchaseButton(view).additionalContent.GetChildByName("Label")).Text == "10")) != null, what: "the coin bundle");

            // Its offer again with a discount ending in a second and the next bundle an hour later: the early-buy
            // box shows while the discount runs and is gone once it has run out.
            var offer = Newtonsoft.Json.Linq.JObject.Parse(
                @"{ ""item"": ""coins"", ""group"": ""coin_pack"", ""category"": [ ""#Bundle"", ""#ExtraTime1h"" ],
                    ""billing_methods"": [ { ""type"": ""offline"", ""price"": [ { ""currency"": ""hc"", ""price"": 10 } ], ""replaced_price"": [] } ],
                    ""bundle"": [ { ""item"": ""sc"", ""quantity"": 300 } ] }");
            offer["promotion"] = new Newtonsoft.Json.Linq.JObject { ["end_date"] = Game.Utils.ServerTime.Now.AddSeconds(1) };
            coins.SetContent(new Game.Components.CRM.GameBundleItemData(new EngineOnline.OnlinePlatform.OfflineStoreItem(offer), null, game.World.GetPlayerProfile(), false), null, null);
            var box = coins.GetChildByName("earlyDiscountBox");
            Assert.True(box.Visible);
            await game.Frames(1.5);
            Assert.False(box.Visible);
        });

        [Fact]
        public void ARealMoneyPurchaseComesBackUnpaid() => BootedGame.Play(async game =>
        {
            var inventory = game.World.GetPlayerProfile().GetComponent<InventoryComponent>();
            var store = game.World.EnumerateActiveComponents<Game.GameIapStoreComponent>().Single();
            var results = new List<EngineOnline.Engine.IapStoreComponent.PurchaseResult>();
            store.OnError += result => results.Add(result);
            Tap(TopBar(game).CashBox);
            await TopIs(game, "StoreMenu");
            StorageBundleView chest = null;
            await game.Until(() => (chest = game.Root.EnumerateAllChildren<StorageBundleView>().FirstOrDefault(view => ((TextBase)PurchaseButton(view).additionalContent.GetChildByName("Label")).Text == "USD 4.99")) != null, what: "the real-money bundle");

            // The phone's store answers unpaid: nothing is given, and the store can be tried again.
            Tap(PurchaseButton(chest));
            await game.Until(() => results.Count == 1, what: "the purchase's answer");
            Tap(PurchaseButton(chest));
            await game.Until(() => results.Count == 2, what: "the second purchase's answer");
            Assert.All(results, result => Assert.Equal(EngineOnline.Engine.IapStoreComponent.PurchaseResult.Unavailable, result));
            Assert.Equal((20, 500, 0), (inventory.GetToken(Token.HCToken), inventory.GetToken(Token.SCToken), inventory.GetToken("wood".ToToken())));
        });
        [Fact]
        public void TheXpBarOpensThePlayersProfile() => BootedGame.Play(async game =>
        {
            Tap(TopBar(game).XpBar);
            var profile = await TopIs(game, "PlayerProfileMenu");
            var texts = profile.EnumerateAllChildren<TextBase>().Select(text => text.Text).ToList();
            // The player's level on its gauge, the friend code the social service gave, and what the next levels unlock.
            var social = game.World.GetSocial().GetUserComponent<Game.Social.GameSocialComponent>(game.World.GetAuthentication().FedId);
            Assert.Contains("01", texts);
            Assert.Contains("#" + social.CachedAlias, texts);
            Assert.True(profile.EnumerateAllChildren<UserInterface.Menus.PlayerProfile.LevelunlockItem>().Count() >= 2);

            // The bar tapped again while the profile is up opens nothing more.
            int menus = game.Menus.Count;
            Tap(TopBar(game).XpBar);
            await game.Frames(0.2);
            Assert.Equal((menus, profile), (game.Menus.Count, game.Menus.Top));
        });

        [Fact]
        public void TheSettingsButtonOpensTheSettingsWithTheirTabsAndCredits() => BootedGame.Play(async game =>
        {
            var saved = GameApplication.Instance.Settings.GetComponent<Game.Components.Settings.GreaseSettingsComponent>().SavedSettings;
            Tap(TopBar(game).SettingsButton);
            var settings = await TopIs(game, "Settings");

            // The general tab: sound effects and music turned off, each from its slider.
            var sliders = settings.EnumerateAllChildren<ToggleSlider>().ToList();
            Assert.Equal((true, true), (saved.IsSFXEnabled, saved.IsMusicEnabled));
            Tap(sliders[0]);
            Tap(sliders[1]);
            Assert.Equal((false, false), (saved.IsSFXEnabled, saved.IsMusicEnabled));

            // Two check boxes turned over from their labels: the daily quests shown at the start, the notifications.
            var boxes = settings.EnumerateAllChildren<UserInterface.Components.Generic.CheckBox>().Take(2).ToList();
            var (quests, notifications) = (saved.DailyQuestShow, saved.EnableNotification);
            foreach (var label in new[] { "settings.DAILY_QUEST_SHOW_ON_BOOT", "settings.GENERAL_ENABLE_NOTIFICATION" })
                Tap(settings.EnumerateAllChildren<TextBase>().Single(text => text.StringID == label));
            Assert.Equal((!quests, !notifications), (saved.DailyQuestShow, saved.EnableNotification));
            Assert.Equal((!quests, !notifications), (boxes[0].Checked, boxes[1].Checked));

            // The settings button again while they are open opens nothing more.
            int menus = game.Menus.Count;
            Tap(TopBar(game).SettingsButton);
            await game.Frames(0.2);
            Assert.Equal((menus, settings), (game.Menus.Count, game.Menus.Top));

            // The about tab and its credits: the Credits_Entries lines, the first with the game's version.
            var about = settings.EnumerateAllChildren<DisplayObjectContainer>().Single(tab => tab.Name == "AboutTabs");
            Press(settings.EnumerateAllChildren<Toggle>().Single(tab => tab.EnumerateAllChildren<TextBase>().Any(text => text.StringID == "settings.OPTION_ABOUT")));
            Assert.True(about.Visible);
            Tap(Button(about, "settings.ABOUT_CREDIT"));
            await game.Until(() => game.Root.PopupManager.CurrentPopup?.GetType().Name == "CreditsPopup", what: "the credits");
            var credits = game.Root.PopupManager.CurrentPopup;
            Assert.Equal(new[] { "Version " + GameApplication.Instance.Version, "Game design", "Programming", "Art", "Sound" },
                credits.EnumerateAllChildren<UserInterface.Popups.Credits.CreditsEntry>().Select(entry => entry.EnumerateAllChildren<TextBase>().Single().Text));

            // They scroll to their end on their own and close by their button; opened again, by the back key; then
            // the parental information opens.
            var pane = credits.EnumerateAllChildren<Ixtarex.Engine.UI.Controls.ScrollPane>().Single();
            await game.Until(() => pane.PositionRatioY > 0.99f, what: "the credits scrolled");
            Tap(Button(credits, "CloseButton"));
            await game.Until(() => game.Root.PopupManager.CurrentPopup == null, what: "the credits closed by their button");
            Tap(Button(about, "settings.ABOUT_CREDIT"));
            await game.Until(() => game.Root.PopupManager.CurrentPopup?.GetType().Name == "CreditsPopup", what: "the credits again");
            await game.BackKey();
            await game.Until(() => game.Root.PopupManager.CurrentPopup == null, what: "the credits closed by the back key");
            Tap(Button(about, "settings.ABOUT_PARENTAL_INFO"));
            await game.Until(() => game.Root.PopupManager.CurrentPopup?.GetType().Name == "ParentalInfoPopup", what: "the parental information");
            Assert.Same(settings, game.Menus.Top);
        });

        // The legal pages the phone's in-game browser was asked to show (the online libraries' stand-in's record).
        [DllImport("NativeAtlas")]
        private static extern IntPtr NativeAtlasStandIn_ShownPages();

        [Fact]
        public void TheAboutTabOpensTheLegalScreens() => BootedGame.Play(async game =>
        {
            Tap(TopBar(game).SettingsButton);
            var settings = await TopIs(game, "Settings");
            Press(settings.EnumerateAllChildren<Toggle>().Single(tab => tab.EnumerateAllChildren<TextBase>().Any(text => text.StringID == "settings.OPTION_ABOUT")));
            var about = settings.EnumerateAllChildren<DisplayObjectContainer>().Single(tab => tab.Name == "AboutTabs");

            // The privacy policy, the terms of use and the licence agreement open in the phone's browser.
            string before = Marshal.PtrToStringUTF8(NativeAtlasStandIn_ShownPages());
            foreach (var page in new[] { "settings.ABOUT_PRIVACY_POLICY", "settings.ABOUT_TERM_OF_USER", "settings.ABOUT_EULA" })
                Tap(Button(about, page));
            await game.Until(() => Marshal.PtrToStringUTF8(NativeAtlasStandIn_ShownPages()).Length > before.Length + 20, what: "the three pages");
            Assert.EndsWith("privacy_policy terms_of_use eula", Marshal.PtrToStringUTF8(NativeAtlasStandIn_ShownPages()));

            // The parental information is the game's own popup.
            Tap(Button(about, "settings.ABOUT_PARENTAL_INFO"));
            await game.Until(() => game.Root.PopupManager.CurrentPopup?.GetType().Name == "ParentalInfoPopup", what: "the parental information");
            Tap(Button(game.Root.PopupManager.CurrentPopup, "CloseButton"));
            await game.Until(() => game.Root.PopupManager.CurrentPopup == null, what: "the parental information closed");
            Assert.Same(settings, game.Menus.Top);
        });

        [Fact]
        public void TheAdsBuildingOpensTheAdsMenu() => BootedGame.Play(async game =>
        {
            var building = game.World.GetMap().GetBuildings().OfType<Game.Components.Gameplay.Buildings.MenuComponent>().Single(b => b.BuildingID == "menu_video_ads");
            building.Interact();
            var menu = (DisplayObjectContainer)await TopIs(game, "AdsMenu");
            // The ads library has no ad to show: the menu says so instead of offering one.
            Assert.False(menu.EnumerateAllChildren<Ixtarex.Engine.UI.Controls.ContainerControl>().Single(c => c.Name == "HasAdsContainer").Visible);
            Assert.True(menu.EnumerateAllChildren<Ixtarex.Engine.UI.Controls.ContainerControl>().Single(c => c.Name == "NoMoreAdsContainer").Visible);
            // The key's tooltip names its token; a tap while it shows closes it.
            var tooltip = game.Root.EnumerateAllChildren<DisplayObjectContainer>().Single(c => c.GetType().Name == "TokenTooltip");
            var key = BootedGame.Child<InteractiveObject>(menu, "KeyToolTip");
            Tap(key);
            Assert.True(tooltip.Visible);
            Assert.Contains(Game.Utils.LocStringExtensions.ToLocalUpper("tool_storage_1c".ToToken().Name), tooltip.EnumerateAllChildren<Ixtarex.Engine.UI.Flash.Text.Textfield>().Select(text => text.Text));
            Tap(key);
            Assert.False(tooltip.Visible);
            Tap(Button(menu, "CloseButton"));
            await TopIs(game, "HUD");
        });

        [Fact]
        public void TheKeysTooltipShowsWhileHeldAndATappedOneStaysUntilTheNextTap() => BootedGame.Play(async game =>
        {
            var building = game.World.GetMap().GetBuildings().OfType<Game.Components.Gameplay.Buildings.MenuComponent>().Single(b => b.BuildingID == "menu_video_ads");
            building.Interact();
            var menu = (DisplayObjectContainer)await TopIs(game, "AdsMenu");
            var tooltip = game.Root.EnumerateAllChildren<DisplayObjectContainer>().Single(c => c.GetType().Name == "TokenTooltip");
            var key = BootedGame.Child<InteractiveObject>(menu, "KeyToolTip");
            // A finger held on the key shows its tooltip; lifting it closes the tooltip.
            key.DispatchBeginTouch(new TouchEventArgs(TouchEventArgs.TouchType.BEGIN, primaryTouch: true));
            await game.Until(() => tooltip.Visible, 5, "the held key's tooltip");
            key.DispatchTouchEnd(new TouchEventArgs(TouchEventArgs.TouchType.END, primaryTouch: true));
            Assert.False(tooltip.Visible);
            // A tap as a finger makes it (put on, lifted, then the tap) opens it; it stays when the next
            // finger lifts, and that finger's tap closes it.
            Press(key);
            Tap(key);
            Assert.True(tooltip.Visible);
            Press(key);
            Assert.True(tooltip.Visible);
            Tap(key);
            Assert.False(tooltip.Visible);
            Tap(Button(menu, "CloseButton"));
            await TopIs(game, "HUD");
        });

        // A development build of the engine (the engine stand-in's host side): its player is a developer.
        [DllImport("nativeengine")]
        private static extern void NativeEngineStandIn_SetDevelopment([MarshalAs(UnmanagedType.U1)] bool development);

        /// <summary>
        /// The debug menu from the root's debug button, its category picked and its list dragged until the entry
        /// shows, and the entry tapped.
        /// </summary>
        private static async Task DebugEntry(BootedGame game, string category, string entry)
        {
            Tap(game.Root.LayerDebug.Children.OfType<InteractiveObject>().Single(c => c.GetType().Name == "DebugMenuButton"));
            var debug = (DisplayObjectContainer)await TopIs(game, "DebugMenu");
            Tap(debug.EnumerateAllChildren<Ixtarex.Engine.UI.Controls.Button>().Single(b => b.Label == category));
            var list = debug.Children.OfType<Ixtarex.Engine.UI.Controls.ScrollableListView>().ElementAt(1);
            Ixtarex.Engine.UI.Controls.Button button = null;
            for (int drags = 0; (button = list.EnumerateAllChildren<Ixtarex.Engine.UI.Controls.Button>().SingleOrDefault(b => b.Name == entry)) == null; drags++)
            {
                Assert.True(drags < 100, entry + " in the debug menu");
                list.MoveItemsBy(new Vector2(0, -50));
            }
            Tap(button);
        }

        /// <summary>The job played on a development build of the engine, whose player is a developer.</summary>
        private static void PlayAsDeveloper(Func<BootedGame, Task> job)
        {
            NativeEngineStandIn_SetDevelopment(true);
            try
            {
                BootedGame.Play(job);
            }
            finally
            {
                NativeEngineStandIn_SetDevelopment(false);
            }
        }

        [Fact]
        public void TheDebugMenuOpensTheKitchenSink() => PlayAsDeveloper(async game =>
        {
            await DebugEntry(game, "Menus", "ShowKitchenSink");
            var sink = (DisplayObjectContainer)await TopIs(game, "KitchenSink");

            // Each button of its box turns off when tapped.
            var buttons = sink.EnumerateAllChildren<IAPButton>().Where(button => button.Name.StartsWith("Button")).Select(button => button.Button).ToList();
            Assert.Equal(2, buttons.Count);
            foreach (var button in buttons)
                Tap(button);
            Assert.All(buttons, button => Assert.False(button.interactable));

            // Its close button goes back to the debug menu.
            Tap(sink.EnumerateAllChildren<FancyButton>().Single(button => button.EnumerateAllChildren<TextBase>().Any(text => text.Text == "close")));
            await TopIs(game, "DebugMenu");
        });

        [Fact]
        public void TheRateTheGamePopupTakesTheRating() => PlayAsDeveloper(async game =>
        {
            // The CRM's rate-the-game trigger, from the debug menu.
            await DebugEntry(game, "CRM", "TriggerGameRating");
            await game.Until(() => game.Root.PopupManager.CurrentPopup?.GetType().Name == "RateGamePopup", what: "the rate-the-game popup");
            var popup = game.Root.PopupManager.CurrentPopup;
            var stars = popup.EnumerateAllChildren<Ixtarex.Engine.UI.Controls.ContainerControl>().Single(c => c.Name == "Stars");
            var rate = popup.EnumerateAllChildren<IAPButton>().Single(button => button.Name == "RateButton").Button;

            // No star picked: the rate button does nothing.
            Assert.False(rate.interactable);
            Tap(rate);
            Assert.Same(popup, game.Root.PopupManager.CurrentPopup);

            // Two stars lit, then five: five is the player's rating.
            Tap((InteractiveObject)stars.Children[1]);
            Tap((InteractiveObject)stars.Children[4]);
            Assert.Equal(5, stars.Children.Count(star => ((DisplayObjectContainer)star).GetChildByName("On").Visible));
            Tap(rate);
            await game.Until(() => game.Root.PopupManager.CurrentPopup == null, what: "the popup closed");
            Assert.Equal(5, game.World.GetPlayerProfile().GameRating);
            // The rating saved, the store's review page opens in the phone's browser.
            Assert.EndsWith("game_review", Marshal.PtrToStringUTF8(NativeAtlasStandIn_ShownPages()));
        });

        [Fact]
        public void TheTutorialRunsItsFirstStepOnTheBaseLevel() => BootedGame.Play(async game =>
        {
            // The base level's tutorial sequence, started by the player's tutorial component once the level
            // plays: its first step ends and earns its achievement.
            var tutorial = game.World.GetPlayerProfile().GetComponent<Game.Tutorial.SyncTutorialComponent>();
            await game.Until(() => tutorial.IsStepFinished("TUT_CARCENTER_UNLOCK_1"), what: "the first step's end");
            Assert.Equal(new[] { "ACH_CARCENTER" }, tutorial.Requirements);
            // The steps of the race map and of a friend's map do not start on the player's own map.
            Assert.Equal(new[] { "TUT_CARCENTER_UNLOCK_1" }, tutorial.Steps.Keys);
        });
    }
}
