using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Game.Components.CRM;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.PlayerProfile;
using Game.Components.Social;
using Game.Social;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Flash.Display;
using Newtonsoft.Json.Linq;
using UserInterface.Menus.Social;
using UserInterface.Menus.Social.Clans;
using UserInterface.Widgets;
using Xunit;
using static Tests.BootedGame;

namespace Tests
{
    /// <summary>
    /// The special events and the clan competition from the HUD, in the booted game: the event
    /// the online platform schedules (the CRM configuration names the events the player takes part in),
    /// shown in the calendar, its menu and its progressive rewards; the clan competition of the player's clan.
    /// </summary>
    [Collection("GameApplication")]
    public class EventsJobsTests
    {

        private static void Interact(BootedGame game, string id) =>
            game.World.GetMap().GetBuildings().First(b => b.BuildingID == id).Interact();

        private static async Task<DisplayObjectContainer> Top(BootedGame game, string type, double seconds = 20)
        {
            await game.Until(() => game.Menus.Top?.GetType().Name == type, seconds, type + " on top, not " + game.Menus.Top?.GetType().Name);
            return (DisplayObjectContainer)game.Menus.Top;
        }

        private static EventManagerComponent Manager => EventManagerComponent.SafeLoader.Client;

        /// <summary>Plays the job in the booted game; what it leaves open above the HUD is closed before the game ends.</summary>
        private static void Play(Func<BootedGame, Task> job) => BootedGame.Play(async game =>
        {
            try
            {
                await job(game);
            }
            finally
            {
                game.Menus?.PopAllAbove(game.Menus.Top?.GetType().Assembly.GetType("UserInterface.Menus.HUD.HUD"));
            }
        });

        /// <summary>
        /// The racing event of the CRM configuration, scheduled on the online platform from the start to the
        /// end given (UTC), with its SEM template: the event's class and design row, its sponsor, its results'
        /// and ranks' times and the rewards of its milestones, and the tournament given; the player's events are
        /// then fetched again, as on a level-up.
        /// </summary>
        private static async Task Schedule(BootedGame game, DateTime start, DateTime end, JObject tournament = null)
        {
            JObject Param(JToken value) => new JObject { ["private"] = "true", ["value"] = value };
            var template = new JObject
            {
                ["event_tuning"] = new JObject
                {
                    ["event_type"] = Param("Game.Data.SemEvents.RacingEvent"),
                    ["param_EventId"] = Param("racing_event"),
                    ["param_SponsorId"] = Param("Default"),
                    ["param_results_duration"] = Param(1),
                    ["param_rank_computing"] = Param(0.2),
                    ["param_milestone_rewards"] = Param(JArray.Parse(@"[
                        { ""Score"": 100, ""reward"": [ { ""item"": ""sc"", ""quantity"": 500 } ] },
                        { ""Score"": 300, ""reward"": [ { ""item"": ""hc"", ""quantity"": 5 } ] } ]")),
                },
            };
            game.Server.ScheduleEvent("racing_event", "Racing event", start, end,
                new JObject { ["_template"] = template.ToString(Newtonsoft.Json.Formatting.None), ["_priority"] = "1" }, tournament: tournament);
            await game.Until(() => GameTleComponent.SafeLoader.Client != null, 10, "the player's events");
            await GameTleComponent.SafeLoader.Client.ForceRefresh();
        }

        [Fact]
        public void TheCalendarShowsTheScheduledEvent() => Play(async game =>
        {
            // Nothing scheduled: the calendar asks to come back soon.
            Interact(game, "event_calendar");
            var calendar = await Top(game, "CalendarMenu");
            await game.Frames(0.3);
            Assert.DoesNotContain(calendar.EnumerateAllChildren<UserInterface.Menus.SpecialEvents.CalendarItem>(), i => i.Stage != null);
            game.Menus.Pop();

            await Schedule(game, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddDays(2));
            await game.Until(() => Manager.ActiveEvent?.State == EventComponent.EEventState.InProgress, 10, "the event in progress");
            Interact(game, "event_calendar");
            calendar = await Top(game, "CalendarMenu");
            await game.Until(() => calendar.EnumerateAllChildren<UserInterface.Menus.SpecialEvents.CalendarItem>().Any(i => i.Data?.Id == "racing_event"), 5, "the event listed");
            var item = calendar.EnumerateAllChildren<UserInterface.Menus.SpecialEvents.CalendarItem>().Single(i => i.Data?.Id == "racing_event");
            Assert.False(item.IsComingSoon);
            Assert.True(item.current_event_container().Visible);
            // After the event, a blank item for more events to come.
            Assert.Contains(calendar.EnumerateAllChildren<UserInterface.Menus.SpecialEvents.CalendarItem>(), i => i.IsComingSoon);
        });

        [Fact]
        public void TheEventMenuOpensFromTheHudWithItsProgressiveRewards() => Play(async game =>
        {
            await Schedule(game, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddDays(2));
            await game.Until(() => Manager.ActiveEvent?.State == EventComponent.EEventState.InProgress, 10, "the event in progress");
            // While the event runs, its hub building opens nothing (HUD.Interactions.cs: only a pending or ended event's).
            Interact(game, "menu_event_faceoff_main");
            await game.Frames(0.3);
            Assert.Equal("HUD", game.Menus.Top.GetType().Name);

            // The HUD's toggle of the event menu (the sequences' verb) opens it, a second toggle closes it.
            game.Root.GetBridge<UserInterface.Bridges.MenuInteractions>().ToggleEventMenu();
            var menu = await Top(game, "EventMenu");
            game.Root.GetBridge<UserInterface.Bridges.MenuInteractions>().ToggleEventMenu();
            await Top(game, "HUD");
            game.Root.GetBridge<UserInterface.Bridges.MenuInteractions>().ToggleEventMenu();
            menu = await Top(game, "EventMenu");
            var ui = menu.EnumerateAllChildren<UserInterface.Menus.EventMenu.EventMenuUI>().Single();
            Assert.Same(Manager.ActiveEvent, ui.CurrentEvent);

            // HOW TO PLAY: its popup over the menu, closed by its event hub button (the menu under it), by its close
            // button and by the back key. It shows the event car's blueprint card, common; its competition button is
            // greyed, the player in no ranking yet: a tap on it opens nothing.
            for (int close = 0; close < 3; close++)
            {
                ui.HowToPlayButton.Button.InvokeClick();
                await game.Until(() => game.Root.PopupManager.CurrentPopup?.GetType().Name == "HowToPlayPopup", 5, "how to play");
                var how = game.Root.PopupManager.CurrentPopup.EnumerateAllChildren<UserInterface.Menus.EventMenu.HowToPlayPopupUI>().Single();
                if (close == 0)
                {
                    Assert.Equal("menu.RARITY_COMMON".LocString(), Child<UserInterface.Controls.TextBase>(how.Blueprint, "_headerLabel").Text);
                    Tap(how.ShowButton.Button);
                    await game.Frames(0.3);
                    Assert.Same(how, game.Root.PopupManager.CurrentPopup.EnumerateAllChildren<UserInterface.Menus.EventMenu.HowToPlayPopupUI>().Single());
                    Tap(how.EventHubButtonButton.Button);
                }
                else if (close == 1)
                    Tap(how.Window.closeButton);
                else
                    await game.BackKey();
                await game.Until(() => game.Root.PopupManager.CurrentPopup == null, 5, "how to play closed");
                Assert.Same(menu, game.Menus.Top);
            }

            // UPGRADE: the event car's upgrade screen, the two parts of its tier up, closed by its DONE.
            ui.UpgradeButton.Button.InvokeClick();
            var upgrade = (await Top(game, "EventCarUpgradeMenu")).EnumerateAllChildren<UserInterface.Menus.EventMenu.EventCarUpgradeMenuUI>().Single();
            Assert.Equal(new[] { true, true, false, false }, new[] { upgrade.RecipeItem1, upgrade.RecipeItem2, upgrade.RecipeItem3, upgrade.RecipeItem4 }.Select(r => r.Visible));
            upgrade.DoneButton.Button.InvokeClick();
            await Top(game, "EventMenu");

            // Its rewards: the milestones of the event's template, none reached yet.
            ui.RewardsButton.Button.InvokeClick();
            var rewards = await Top(game, "TLEProgressiveRewardsMenu");
            await game.Frames(0.3);
            var slots = rewards.EnumerateAllChildren<UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView>().Where(v => v.Stage != null).ToList();
            Assert.Equal(new[] { 100, 300 }, slots.Select(v => v.MileStoneScore));
            Assert.All(slots, v => Assert.Equal(0, v.Score));

            // The same rewards from the event's competition, which has no leaderboard to enter.
            game.Menus.Pop();
            await Top(game, "EventMenu");
            ui.CompetitionButton.Button.InvokeClick();
            var competition = await Top(game, "CompetitionMenu");
            var noEntry = (DisplayObjectContainer)competition.GetType().GetField("_noEntryContainer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(competition);
            Assert.True(noEntry.Visible);
            noEntry.EnumerateAllChildren<FancyButton>().Single().InvokeClick();
            rewards = await Top(game, "TLEProgressiveRewardsMenu");
            Assert.Equal(2, rewards.EnumerateAllChildren<UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView>().Count(v => v.Stage != null));
        });

        [Fact]
        public void TheEventMenuOffersTheEventsThreeTracks() => Play(async game =>
        {
            await Schedule(game, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddDays(2));
            await game.Until(() => Manager.ActiveEvent?.State == EventComponent.EEventState.InProgress, 10, "the event in progress");
            game.Root.GetBridge<UserInterface.Bridges.MenuInteractions>().ToggleEventMenu();
            var menu = await Top(game, "EventMenu");
            menu.EnumerateAllChildren<UserInterface.Menus.EventMenu.EventMenuUI>().Single().SelectTrackButton.Button.InvokeClick();
            var tracks = await Top(game, "TrackSelectionMenu");
            // The event's chapter, one race from each of its batches: easy, medium and hard, each at its entry cost.
            var ui = tracks.EnumerateAllChildren<UserInterface.Menus.EventMenu.TrackSelectionMenuUI>().Single();
            Assert.Equal(new[] { "event_easy", "event_medium", "event_hard" }, new[] { ui.TrackItemEasy, ui.TrackItemMedium, ui.TrackItemHard }.Select(t => t.Data.Id));
            Assert.Equal(new[] { 1, 2, 3 }, new[] { ui.TrackItemEasy, ui.TrackItemMedium, ui.TrackItemHard }.Select(t => t.Data.EntryCost));
            // Its races need no score yet: the first can be started, but not without its fuel: a prompt
            // tells what is missing and the track selection stays.
            Assert.True(ui.TrackItemEasy.StartRaceButton.Visible);
            var fuel = Game.Data.Tokens.Table.Single(t => t.ID == "currencies_event_faceoff_fuel");
            Assert.Equal(0, game.World.GetInventoryProfile().GetToken(fuel));
            ui.TrackItemEasy.StartRaceButton.Button.InvokeClick();
            await game.Until(() => game.Root.PromptManager.CurrentPrompt != null, 10, "the missing fuel's prompt");
            Assert.Equal("menu.NOT_ENOUGH_TOKEN".LocString(fuel.Name), game.Root.PromptManager.CurrentPrompt.data.title);
            game.Root.PromptManager.ClosePrompt();
            Assert.Same(tracks, game.Menus.Top);

            // Its UPGRADE: the event car's upgrade screen, closed by the back key.
            ui.UpgradeButton.Button.InvokeClick();
            await Top(game, "EventCarUpgradeMenu");
            await game.BackKey();
            await Top(game, "TrackSelectionMenu");

            // Its FUEL (+) opens the fuel shop for the fuel the race was refused, and so does the event menu's.
            ui.FuelButton.Button.InvokeClick();
            await Top(game, "FuelDepotMenu");
            game.Menus.Pop();
            game.Root.GetBridge<UserInterface.Bridges.MenuInteractions>().ToggleEventMenu();
            var eventUi = (await Top(game, "EventMenu")).EnumerateAllChildren<UserInterface.Menus.EventMenu.EventMenuUI>().Single();
            eventUi.FuelButton.Button.InvokeClick();
            await Top(game, "FuelDepotMenu");
        });

        [Fact]
        public void TheEventsEasyRaceRunsToItsEndAndScores() => Play(async game =>
        {
            await Schedule(game, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddMinutes(4));
            await game.Until(() => Manager.ActiveEvent?.State == EventComponent.EEventState.InProgress, 10, "the event in progress");
            var inventory = game.World.GetInventoryProfile();
            var fuel = Game.Data.Tokens.Table.Single(t => t.ID == "currencies_event_faceoff_fuel");
            var coins = inventory.GetToken(Game.Data.Token.SCToken);
            await GameSetUp.Give(inventory, fuel, 1);
            game.Root.GetBridge<UserInterface.Bridges.MenuInteractions>().ToggleEventMenu();
            var menu = await Top(game, "EventMenu");
            menu.EnumerateAllChildren<UserInterface.Menus.EventMenu.EventMenuUI>().Single().SelectTrackButton.Button.InvokeClick();
            var tracks = await Top(game, "TrackSelectionMenu");
            // Four minutes before the event's end, its race asks first: closed by its button, its backdrop or the
            // back key, the ending-soon popup starts no race and keeps the fuel; asked again, RACE ANYWAY races.
            var start = tracks.EnumerateAllChildren<UserInterface.Menus.EventMenu.TrackSelectionMenuUI>().Single().TrackItemEasy.StartRaceButton.Button;
            async Task<UserInterface.Menus.EventMenu.EventEndingSoonPopupUI> EndingSoon()
            {
                start.InvokeClick();
                await game.Until(() => game.Root.PopupManager.CurrentPopup?.GetType().Name == "EventEndingSoonPopup", 10, "the ending-soon popup");
                return game.Root.PopupManager.CurrentPopup.EnumerateAllChildren<UserInterface.Menus.EventMenu.EventEndingSoonPopupUI>().Single();
            }
            Tap((await EndingSoon()).Window.closeButton);
            await game.Until(() => game.Root.PopupManager.CurrentPopup == null, 5, "the ending-soon popup closed");
            await game.Frames(0.5);
            Assert.Equal(1, inventory.GetToken(fuel));
            Assert.Same(tracks, game.Menus.Top);
            await EndingSoon();
            var soon = game.Root.PopupManager.CurrentPopup;
            Tap((InteractiveObject)soon.GetType().GetField("_blackBg", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(soon));
            await game.Until(() => game.Root.PopupManager.CurrentPopup == null, 5, "the ending-soon popup closed by its backdrop");
            await EndingSoon();
            await game.BackKey();
            await game.Until(() => game.Root.PopupManager.CurrentPopup == null, 5, "the ending-soon popup closed by the back key");
            (await EndingSoon()).RaceAnywayButton.Button.InvokeClick();
            var city = await RunEventRace(game);

            // Back in the city the event menu opens again, from the event's building, with the race's score: the
            // fuel is spent, the score (its base score at least) counts for the event and flies to the menu's bar;
            // the first milestone reached shows its rewards, paid as they are seen (its coins, as the milestone's
            // reward scales them).
            await game.Until(() => city.MenuStack.Top?.GetType().Name == "EventMenu", 10, "the event menu, not " + city.MenuStack.Top?.GetType().Name);
            Assert.Equal(0, inventory.GetToken(fuel));
            var racing = (Game.Components.Gameplay.MiniGames.Events.FaceOff.RacingEventComponent)Manager.ActiveEvent;
            Assert.InRange(racing.Score, 100, 200);
            var ui = ((DisplayObjectContainer)city.MenuStack.Top).EnumerateAllChildren<UserInterface.Menus.EventMenu.EventMenuUI>().Single();
            Assert.Equal(racing.Score, (int)ui.LastScore);
            await game.Until(() => city.PopupManager.CurrentPopup is UserInterface.Menus.EventMenu.MilestoneRewardsPopup, 10, "the milestone reached");
            Assert.Equal((0, racing.Score, 0), ((int)ui.LastScore, (int)ui.TicketsProgressBar.Bar.CurrentValue, racing.RacingSaved.MilestoneClaimed));
            Tap(city.PopupManager.CurrentPopup.EnumerateAllChildren<UserInterface.Popups.LevelUp.LevelUpUnlockBox>().Single().ContinueButton);
            await game.Until(() => racing.RacingSaved.MilestoneClaimed == 1, 5, "the milestone claimed");
            Assert.Equal(coins + racing.Event.MilestoneRewards.GetMilestoneReward(0).Single().Quantity, inventory.GetToken(Game.Data.Token.SCToken));

            // The medium race's score passes the event's last milestone: back in the event menu its milestone shows,
            // then the toolbox lands, pays nothing until a tap opens it, then the milestones it holds; the back key
            // closes it, back to the event menu.
            await GameSetUp.Give(inventory, fuel, 2);
            ui.SelectTrackButton.Button.InvokeClick();
            await game.Until(() => city.MenuStack.Top?.GetType().Name == "TrackSelectionMenu", 10, "the track selection");
            ((DisplayObjectContainer)city.MenuStack.Top).EnumerateAllChildren<UserInterface.Menus.EventMenu.TrackSelectionMenuUI>().Single().TrackItemMedium.StartRaceButton.Button.InvokeClick();
            await game.Until(() => city.PopupManager.CurrentPopup?.GetType().Name == "EventEndingSoonPopup", 10, "the ending-soon popup");
            city.PopupManager.CurrentPopup.EnumerateAllChildren<UserInterface.Menus.EventMenu.EventEndingSoonPopupUI>().Single().RaceAnywayButton.Button.InvokeClick();
            city = await RunEventRace(game);
            await game.Until(() => city.PopupManager.CurrentPopup is UserInterface.Menus.EventMenu.MilestoneRewardsPopup, 20, "the last milestone reached");
            racing = (Game.Components.Gameplay.MiniGames.Events.FaceOff.RacingEventComponent)Manager.ActiveEvent;
            Tap(city.PopupManager.CurrentPopup.EnumerateAllChildren<UserInterface.Popups.LevelUp.LevelUpUnlockBox>().Single().ContinueButton);
            var toolbox = ((DisplayObjectContainer)city.MenuStack.Top).EnumerateAllChildren<UserInterface.Menus.EventMenu.ToolboxOpeningManager>().Single();
            var box = toolbox.EnumerateAllChildren<UserInterface.Menus.EventMenu.ToolboxOpening>().Single();
            await game.Until(() => toolbox.Visible && box.MouseEnabled, 10, "the toolbox landed");
            var gems = inventory.GetToken(Game.Data.Token.HCToken);
            Assert.Equal(1, racing.RacingSaved.MilestoneClaimed);
            Tap(box.ContinueButton);
            await game.Until(() => racing.RacingSaved.MilestoneClaimed > 1 && box.MouseEnabled, 10, "the toolbox opened");
            Assert.Equal(gems + (racing.RacingSaved.MilestoneClaimed - 1) * racing.Event.MilestoneRewards.GetMilestoneReward(1).Single().Quantity, inventory.GetToken(Game.Data.Token.HCToken));
            await game.BackKey();
            await game.Until(() => !toolbox.Visible, 10, "the toolbox closed");
            Assert.True(((DisplayObjectContainer)city.MenuStack.Top).EnumerateAllChildren<UserInterface.Menus.EventMenu.EventMenuUI>().Single().Visible);
            city.MenuStack.PopAllAbove(city.MenuStack[0].GetType());
        });

        /// <summary>
        /// Runs the event's race the game is loading as its player would (as RacingJobsTests' career race):
        /// through its tutorial slide, with the auto driver at triple speed, to its end popup's continue
        /// button, until the city is back; returns the city's root.
        /// </summary>
        private static async Task<UserInterface.RootAction> RunEventRace(BootedGame game)
        {
            bool raced = false, started = false;
            for (var deadline = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < deadline; await game.Frames(0.02))
            {
                var root = game.World.LevelComponents?.GetComponent<Ixtarex.Engine.SWFComponent>()?.Stage?.Children.OfType<UserInterface.Managers.RootManager>().FirstOrDefault();
                var race = game.World.EnumerateActiveComponents<Game.Components.Gameplay.MiniGames.racing.RaceManager>().FirstOrDefault();
                raced |= race != null;
                if (raced && race == null && root is UserInterface.RootAction city && city.MenuStack?.Top != null)
                    return city;
                var popup = root?.PopupManager?.CurrentPopup;
                if (popup?.GetType().Name == "RaceSlidesPopup")
                    popup.EnumerateAllChildren<FancyButton>().First(b => b.Label?.Text == "menu.CONTINUE".LocString()).InvokeClick();
                if (popup is UserInterface.Menus.EventMenu.EventEndRacePopup)
                    popup.EnumerateAllChildren<UserInterface.Menus.EventMenu.EventEndRacePopupUI>().FirstOrDefault()?.ContinueButton.Button.InvokeClick();
                if (race?.CurrentPhase == Game.Components.Gameplay.MiniGames.racing.RaceManager.RacingPhase.RacingTapToStart && !started)
                {
                    // The auto driver's toggle first, then triple speed, each if it is off (the player's last race keeps them).
                    var toggles = root.LayerPopUps.EnumerateAllChildren<UserInterface.Widgets.Toggle>().Where(t => t.Stage != null && t.Visible).ToList();
                    if (toggles.Count > 1)
                    {
                        if (!toggles[1].isOn)
                            Press(toggles[1]);
                        if (!toggles[0].isOn)
                            Press(toggles[0]);
                        started = true;
                    }
                }
            }
            var last = game.World.LevelComponents?.GetComponent<Ixtarex.Engine.SWFComponent>()?.Stage?.Children.OfType<UserInterface.Managers.RootManager>().FirstOrDefault();
            throw new TimeoutException($"the event's race did not come back to the city ({last?.GetType().Name}, {last?.PopupManager?.CurrentPopup?.GetType().Name}, {game.World.EnumerateActiveComponents<Game.Components.Gameplay.MiniGames.racing.RaceManager>().FirstOrDefault()?.CurrentPhase})");
        }

        private static void Press(InteractiveObject target)
        {
            var touch = new TouchEventArgs(TouchEventArgs.TouchType.END);
            target.DispatchBeginTouch(touch);
            target.DispatchTouchEnd(touch);
            target.DispatchTouchTap(touch);
        }

        [Fact]
        public void TheEventHubOpensTheEventMenuBeforeTheEventStarts() => BootedGame.Play(async game =>
        {
            // The game closes over the event menu.
            await Schedule(game, DateTime.UtcNow.AddHours(1), DateTime.UtcNow.AddDays(2));
            await game.Until(() => Manager.ActiveEvent?.State == EventComponent.EEventState.Pending, 10, "the event coming");
            Interact(game, "menu_event_faceoff_main");
            var menu = await Top(game, "EventMenu");
            Assert.False(menu.EnumerateAllChildren<UserInterface.Menus.EventMenu.EventMenuUI>().Single().CurrentEvent.IsInProgress);
        });

        private static async Task<ClansMenu> CreateClan(BootedGame game, string name)
        {
            Interact(game, "menu_clans");
            var menu = await game.Top<ClansMenu>();
            await game.Frames(0.5);
            Tap(menu.Tabs.TabsContainer.Children.OfType<FancyButton>().Last());
            var view = menu.EnumerateAllChildren<DisplayObjectContainer>().Single(c => c.GetType().Name == "CreateClanView");
            var field = (TextFieldContainer)view.GetType().GetProperty("NameTextInput", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(view)
                ?? (TextFieldContainer)view.GetType().GetField("NameTextInput", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(view);
            field.InputTextfield.Text = name;
            Tap(menu.EnumerateAllChildren<CreateClanDetails>().Single().ConfirmButton);
            await game.Until(() => menu.Social.PlayerClan != null, 20, "the clan created");
            return menu;
        }

        private static FancyButton Competition(BootedGame game) =>
            ((DisplayObjectContainer)game.Menus.Top).EnumerateAllChildren<FancyButton>().First(b => b.Name == "competitionButton");

        [Fact]
        public void TheClanCompetitionOpensForThePlayersClan() => BootedGame.Play(async game =>
        {
            // Without a clan, the competition's button is hidden and the competition under maintenance.
            Assert.False(Competition(game).Visible);
            Competition(game).InvokeClick();
            await game.Until(() => game.Root.PromptManager.CurrentPrompt != null, 5, "the maintenance prompt");
            Assert.Equal("menu.ERROR_UNDER_MAINTENANCE_TITLE".LocString(), game.Root.PromptManager.CurrentPrompt.data.title);
            game.Root.PromptManager.ClosePrompt();

            // The player's clan takes part: the clan's competition is made, its board filled from the league's tasks.
            await CreateClan(game, "Delta Drivers");
            game.Menus.PopAllAbove(game.Menus.Top.GetType().Assembly.GetType("UserInterface.Menus.HUD.HUD"));
            await game.Until(() => ClanCompetitionComponent.SafeLoader.Client != null, 20, "the clan's competition");
            var competition = ClanCompetitionComponent.SafeLoader.Client;
            await game.Until(() => competition.Tasks.Count(t => t.Task != null) == 3, 10, "the board's three tasks");
            Assert.True(Competition(game).Visible);

            // A new participant takes tasks from the competition's next run: once the run's end is past, a task picked
            // off the board ends within its difficulty's longest time, cushion applied.
            await competition.StartParticipatingAsync();
            try
            {
                Game.Components.Cheats.ProfileCheatComponent.addLocalDays = (int)Math.Ceiling((competition.EndTime - ServerTime.Now).TotalDays);
                Game.Components.Cheats.ProfileCheatComponent.UseLocalTime = true;
                await game.Until(() => competition.Us?.IsParticipating == true && competition.Tasks.Count(t => t.Task?.IsAvailable == true) == 3, 20, "the next run");
                var picked = ServerTime.Now;
                await competition.PickTaskAsync(Enumerable.Range(0, 3).OrderBy(i => competition.Tasks[i].Task.TaskLevel).First());
                await game.Until(() => competition.OurTask != null, 10, "the task picked");
                var diff = competition.OurTask.Data.GetDifficulty(competition.League);
                var longest = TimeSpan.FromMilliseconds(Math.Ceiling(Math.Max(((TimeSpan)diff.MinDuration).TotalMilliseconds, ((TimeSpan)diff.MaxDuration).TotalMilliseconds) * diff.DurationCushion));
                Assert.InRange(competition.OurTask.EndTime, picked, ServerTime.Now + longest);
            }
            finally
            {
                Game.Components.Cheats.ProfileCheatComponent.UseLocalTime = false;
                Game.Components.Cheats.ProfileCheatComponent.addLocalDays = 0;
            }
        }, async game =>
        {
            // The player comes back in the clan: its competition is made again and opens from the HUD.
            await game.Until(() => ClanCompetitionComponent.SafeLoader.Client?.Tasks.Count(t => t.Task != null) == 3, 20, "the clan's competition");
            Assert.True(Competition(game).Visible);
            Competition(game).InvokeClick();
            await Top(game, "ClanCompetitionMenu");
            Assert.Null(game.Root.PromptManager.CurrentPrompt);
            game.Menus.PopAllAbove(game.Menus.Top.GetType().Assembly.GetType("UserInterface.Menus.HUD.HUD"));
        });

        [Fact]
        public void TheEndedEventsRankedRewardsArePaidOnce() => Play(async game =>
        {
            // The event's tournament ranks its players on its board (the player's level bracket, 0) and rewards
            // rank 1 and ranks 2 to 5, for a score that reaches the event's first milestone.
            var tournament = JObject.Parse(@"{ ""type"": ""award_by_rank"", ""leaderboard"": { ""name"": ""racing_event_lb"", ""order"": ""desc"", ""requirement"": { ""min_score"": 0 } },
                ""awards"": [ { ""rank_interval"": [1, 1], ""gifts"": [ { ""name"": ""hc"", ""value"": 20 } ] },
                              { ""rank_interval"": [2, 5], ""gifts"": [ { ""name"": ""sc"", ""value"": 300 }, { ""name"": ""hc"", ""value"": 3 } ] } ] }");
            await Schedule(game, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddDays(2), tournament);
            await game.Until(() => Manager.ActiveEvent?.State == EventComponent.EEventState.InProgress, 10, "the event in progress");

            // The player races the easy track; back in the event menu, the first milestone's popup closes by its continue.
            var inventory = game.World.GetInventoryProfile();
            await GameSetUp.Give(inventory, Game.Data.Tokens.Table.Single(t => t.ID == "currencies_event_faceoff_fuel"), 1);
            game.Root.GetBridge<UserInterface.Bridges.MenuInteractions>().ToggleEventMenu();
            (await Top(game, "EventMenu")).EnumerateAllChildren<UserInterface.Menus.EventMenu.EventMenuUI>().Single().SelectTrackButton.Button.InvokeClick();
            (await Top(game, "TrackSelectionMenu")).EnumerateAllChildren<UserInterface.Menus.EventMenu.TrackSelectionMenuUI>().Single().TrackItemEasy.StartRaceButton.Button.InvokeClick();
            var city = await RunEventRace(game);
            await game.Until(() => city.PopupManager.CurrentPopup is UserInterface.Menus.EventMenu.MilestoneRewardsPopup, 10, "the milestone reached");
            Tap(city.PopupManager.CurrentPopup.EnumerateAllChildren<UserInterface.Popups.LevelUp.LevelUpUnlockBox>().Single().ContinueButton);
            var racing = (Game.Components.Gameplay.MiniGames.Events.FaceOff.RacingEventComponent)Manager.ActiveEvent;
            await game.Until(() => racing.RacingSaved.MilestoneClaimed == 1, 5, "the milestone claimed");

            // The tournament's server posts a rival's score above the player's, and the player's; the event menu,
            // opened again, shows the player's rank: 2nd.
            await new EngineOnline.OnlinePlatform.Federation(game.Server.ClientId, game.Server.EnvironmentSwitcherUrl)
                .OpenSession(new EngineOnline.OnlinePlatform.Credential(EngineOnline.OnlinePlatform.CredentialType.anonymous, "rival"), "secret", "device-rival");
            game.Server.PostScore("desc", "racing_event_lb_0", "anonymous:rival", racing.Score + 500, "Rival");
            game.Server.PostScore("desc", "racing_event_lb_0", (string)EngineOnline.Engine.AuthenticationExtensions.GetAuthentication(game.World).FedId, racing.Score, "Me");
            city.MenuStack.PopAllAbove(city.MenuStack[0].GetType());
            city.GetBridge<UserInterface.Bridges.MenuInteractions>().ToggleEventMenu();
            await game.Until(() => city.MenuStack.Top?.GetType().Name == "EventMenu", 10, "the event menu");
            var ui = ((DisplayObjectContainer)city.MenuStack.Top).EnumerateAllChildren<UserInterface.Menus.EventMenu.EventMenuUI>().Single();
            await game.Until(() => ui.RankLabel.Text == "2", 10, "the player's rank in the event menu, not '" + ui.RankLabel.Text + "'");
            city.MenuStack.PopAllAbove(city.MenuStack[0].GetType());

            // The event ends while the game runs (its server moves its end to now).
            await Schedule(game, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddSeconds(1), tournament);
            await game.Until(() => Manager.ActiveEvent?.State == EventComponent.EEventState.CoolOff, 10, "the event ended");

            // Tapped while the ranks are computed (12 s after the end), the event manager opens nothing; then the
            // HUD opens the ranked rewards itself, which read the player's rank: 2nd, after the rival.
            (int, int) Wallet() => (inventory.GetToken(Game.Data.Token.SCToken), inventory.GetToken(Game.Data.Token.HCToken));
            var (coins, gems) = Wallet();
            Interact(game, "event_manager");
            await game.Frames(0.3);
            Assert.Equal("HUD", city.MenuStack.Top.GetType().Name);
            await game.Until(() => city.MenuStack.Top?.GetType().Name == "CollectLeagueRewardsMenu", 20, "the ranked rewards, not " + city.MenuStack.Top?.GetType().Name);
            var menu = (DisplayObjectContainer)city.MenuStack.Top;
            T Field<T>(string name) => (T)menu.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);
            await game.Until(() => Field<Ixtarex.Engine.UI.Flash.Text.Textfield>("_rank").Text == "2", 10, "the player's rank");
            Field<FancyButton>("_continueButton").InvokeClick();
            Assert.Equal(new[] { (1, false), (2, true) }, menu.EnumerateAllChildren<UserInterface.Menus.EventMenu.LeaderboardItem>()
                .Where(i => i.Stage != null && i.Data != null).Select(i => (i.Data.leaderboardRank, i.Data.isMe)).Distinct().OrderBy(r => r));

            // Its rewards, those of ranks 2 to 5, are paid once: the menu closes, and a second tap opens nothing.
            // The score is gone with the event.
            Field<FancyButton>("_continueButton").InvokeClick();
            Tap(Field<UserInterface.Popups.LevelUp.LevelUpUnlockBox>("_levelUpUnlockBox").ContinueButton);
            await game.Until(() => city.MenuStack.Top?.GetType().Name == "HUD", 20, "the HUD");
            var paid = (Manager.ActiveEvent.Data.RankedRewards[1].Rewards.Single(r => r.token == Game.Data.Token.SCToken).Quantity, 3);
            Assert.Equal((coins + paid.Item1, gems + paid.Item2), Wallet());
            Interact(game, "event_manager");
            await game.Frames(0.3);
            Assert.Equal(("HUD", (coins + paid.Item1, gems + paid.Item2)), (city.MenuStack.Top.GetType().Name, Wallet()));
            Assert.Equal(0, inventory.GetToken(Game.Data.Tokens.Table.Single(t => t.ID == "event_racing_score")));
        });
    }

    internal static class CalendarItemExtensions
    {
        public static DisplayObjectContainer current_event_container(this UserInterface.Menus.SpecialEvents.CalendarItem item) =>
            (DisplayObjectContainer)typeof(UserInterface.Menus.SpecialEvents.CalendarItem).GetField("current_event_container", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(item);
    }
}
