using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface;
using UserInterface.Widgets;
using Xunit;
using static Tests.GameSetUp;

namespace Tests
{
    /// <summary>
    /// Racing and the cars from the HUD, each job in the booted game from the HUD's own handler:
    /// a tap on the base level's building whose design row names the menu the HUD opens. A job that ends
    /// on its menu leaves it open: the game closes over it.
    /// </summary>
    [Collection("GameApplication")]
    public class RacingJobsTests
    {
        [Fact]
        public void TheCareerRunsARaceFromItsBuildingAndComesBackToItsMap() => BootedGame.Play(async game =>
        {
            var failed = new List<string>();
            Action<Ixtarex.Logs.LogEntry> logged = e => { lock (failed) failed.Add(e.Message); };
            Ixtarex.Log.EnableLogCategory(Ixtarex.Logs.LogLevel.Error);
            Ixtarex.Log.Settings.Events.Error += logged;
            var inventory = game.World.GetInventoryProfile();
            var (coins, xp) = (inventory.GetToken(Token.SCToken), inventory.GetToken(Token.PrimaryXPToken));
            Assert.Equal(0, inventory.GetToken(Token.KeyToken));
            Building(game, "menu_racing_career").Interact();
            await game.Until(() => game.Menus.Top?.GetType().Name == "RaceCareerChapterMenu", 20, "the career map");
            await game.Frames(0.3);
            var races = Races(game.Root);
            Assert.Equal(2, races.Count);

            // The map's trophy button lists the trophies' milestones, a race's three and the races' 18, none
            // reached: a locked one tapped pays nothing; the back key closes the list.
            Tap(Items(game.Menus.Top, "RaceCareerTrophiesButton").Single());
            var milestones = await Milestones(game, game.Root);
            Assert.Equal(new[] { "3", "18" }, milestones.Select(m => BootedGame.Child<UserInterface.Controls.TextBase>(m, "_amountTrophyLabel").Text));
            Tap(milestones[0]);
            await game.BackKey();
            await game.Until(() => game.Root.PopupManager.CurrentPopup == null, 5, "the milestones closed");
            Assert.Equal(coins, inventory.GetToken(Token.SCToken));

            // Chapter 1 is the last: its next-chapter zone opens the coming-soon screen, which closes by its button,
            // then by the back key; a second tap on the zone under it opens no other.
            var next = (InteractiveObject)game.Menus.Top.GetType().GetField("_nextChapterBtn", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game.Menus.Top);
            for (int close = 0; close < 2; close++)
            {
                Tap(next);
                await game.Until(() => game.Menus.Top?.GetType().Name == "CareerComingSoonMenu", 5, "the coming-soon screen");
                if (close == 0)
                {
                    Tap(next);
                    await game.Frames(0.3);
                    Assert.Single(game.Menus, m => m.GetType().Name == "CareerComingSoonMenu");
                    Tap(BootedGame.Child<FancyButton>(game.Menus.Top, "CloseButton"));
                }
                else
                    await game.BackKey();
                await game.Until(() => game.Menus.Top?.GetType().Name == "RaceCareerChapterMenu", 5, "the map again");
            }

            // Without a key the race is refused: its details offer no car to race with.
            Tap(races[0]);
            var details = await Details(game, game.Root);
            Assert.DoesNotContain(details.EnumerateAllChildren<ContainerControl>(), c => c.Name == "SelectCarButton" && Shown(c));
            details.EnumerateAllChildren<UserInterface.Widgets.FlatGrey.TopBarWindow>().First().closeButton.InvokeClick();
            await game.Until(() => game.Menus.Top?.GetType().Name == "RaceCareerChapterMenu", 5, "the map again");

            // The second race needs a trophy, which the first race or the trials win: its details send the
            // player to the trials.
            Tap(races[1]);
            details = await Details(game, game.Root);
            Assert.True(Shown(details.EnumerateAllChildren<ContainerControl>().Single(c => c.Name == "TrophyLockedContainer")));
            details.EnumerateAllChildren<UserInterface.Popups.IAPBundlePopup.Component.IAPButton>().Single(b => b.Name == "GoToTrialButton").Button.InvokeClick();
            await game.Until(() => game.Menus.Top?.GetType().Name == "TrialsClassSelection", 10, "the trials' classes");
            game.Menus.Pop();
            Building(game, "menu_racing_career").Interact();
            await game.Until(() => game.Menus.Top?.GetType().Name == "RaceCareerChapterMenu", 20, "the career map again");
            await game.Frames(0.3);
            races = Races(game.Root);

            // With one, earned from a garage's client, the first race's details open its car panel, whose back
            // button brings the details back over the map; from them the car is chosen and the race starts.
            await EarnKeys(game, 1);
            (coins, xp) = (inventory.GetToken(Token.SCToken), inventory.GetToken(Token.PrimaryXPToken));
            Tap(races[0]);
            details = await Details(game, game.Root);
            CarPanel(details).Button.InvokeClick();
            await game.Frames(0.5);
            Tap(game.Root.LayerPopUps.EnumerateAllChildren<FancyButton>().First(b => b.Name == "_backButton" && Shown(b)));
            var map = game.World.Root.GetChildByName("MenuCareer").GetComponent<Game.Components.Graphics.MenuRoom.MenuCareerLoader>();
            await game.Until(() => Shown(details) && game.Root.LayerBackground.Visible && map.IsPlayerCarOnPosition, 10, "the details again over the map");
            Assert.DoesNotContain(game.Root.LayerPopUps.EnumerateAllChildren<UserInterface.Menus.CarCenter.CarProjectDetailsView>(), Shown);
            var back = await Start(game, game.Root, details);

            // Back in the city the HUD shows the race's result on the career map: the key is spent, the
            // first race won its trophies and paid its coins, experience and research points.
            Assert.Equal("RaceCareerChapterMenu", back.MenuStack.Top.GetType().Name);
            Assert.Equal(0, inventory.GetToken(Token.KeyToken));
            Assert.True(inventory.GetToken(Token.SCToken) > coins && inventory.GetToken(Token.PrimaryXPToken) > xp && inventory.GetToken(Token.BPCToken) > 0);
            var chapter = RaceChapters.Table.Single(c => c.Id == "Chapter_Series1");
            var progress = RacingProgression.SafeLoader.Client.GetRaceProgression(chapter);
            Assert.True(progress.GetRaceProgress(0).HasBronze);

            // The second race (class D, as the player's car) pays its own result, not the first's again, and
            // takes the player to level 2: the level-up waits in the race's root behind the end popup, which,
            // read, closes by CONTINUE onto it, and it closes with the race's screen. The race's car starts it
            // again; its end popup, read while its blueprints show, replays it: the keys spent, its trophies
            // won, and the chapter is finished, its reward to claim.
            var player = game.World.GetPlayerProfile();
            UserInterface.Managers.RootManager levelled = null;
            PlayerProfileComponent.PlayerLevelUpHandler caught = (from, to) => levelled = UserInterface.Utilities.PlayerUtils.Root;
            player.OnPlayerLeveledUp += caught;
            await EarnKeys(game, 3);
            await game.Frames(1);
            back = await Race(game, back, Races(back)[1], read: 3.5);
            player.OnPlayerLeveledUp -= caught;
            Assert.Equal(2, player.Level);
            Assert.IsType<RootRace>(levelled);
            Assert.True(levelled.PopupManager.CurrentPopup is UserInterface.Popups.PopupLevelUp { Stage: null });
            back = await Race(game, back, Races(back)[1], read: 5, replay: true);
            Assert.Equal(0, inventory.GetToken(Token.KeyToken));
            Assert.True(progress.GetRaceProgress(1).HasBronze);
            Assert.Equal(RacingProgression.MilestoneData.MilestoneState.Available, RacingProgression.SafeLoader.Client.IsCompletitionRewardReadyToCLaim(chapter));

            // The map's car reaches its place and the chapter's reward box shows: claimed, it pays
            // 500 coins and 5 gems once, and the map opened again offers it no more.
            (coins, var gems) = (inventory.GetToken(Token.SCToken), inventory.GetToken(Token.HCToken));
            var box = back.MenuStack.Top.EnumerateAllChildren<UserInterface.Popups.LevelUp.LevelUpUnlockBox>().Single();
            await game.Until(() => Shown(box), 10, "the chapter's reward box");
            box.ContinueButton.InvokeClick();
            back.MenuStack.Top.EnumerateAllChildren<FancyButton>().Single(b => b.Name == "btn_close").InvokeClick();
            await game.Until(() => back.MenuStack.Top?.GetType().Name == "HUD", 5, "the HUD");
            Building(game, "menu_racing_career").Interact();
            await game.Until(() => back.MenuStack.Top?.GetType().Name == "RaceCareerChapterMenu" && map.IsPlayerCarOnPosition, 20, "the map's car again");
            Assert.False(Shown(back.MenuStack.Top.EnumerateAllChildren<UserInterface.Popups.LevelUp.LevelUpUnlockBox>().Single()));
            Assert.Equal((coins + 500, gems + 5), (inventory.GetToken(Token.SCToken), inventory.GetToken(Token.HCToken)));

            // Its six trophies reach the first milestone: claimed from the trophy button, it pays its reward once,
            // a second tap pays nothing.
            Tap(Items(back.MenuStack.Top, "RaceCareerTrophiesButton").Single());
            milestones = await Milestones(game, back);
            Assert.Equal("menu.CLAIM".LocString(), BootedGame.Child<UserInterface.Controls.TextBase>(milestones[0], "_rewardGoalStatus").Text);
            (coins, var reward) = (inventory.GetToken(Token.SCToken), RacingProgression.SafeLoader.Client.GetMilestones()[0].Rewards.Single());
            Assert.Equal(Token.SCToken, reward.Token);
            Tap(milestones[0]);
            await game.Until(() => inventory.GetToken(Token.SCToken) == coins + reward.Amount, 5, "the milestone's reward");
            Tap(milestones[0]);
            await game.Frames(0.5);
            Assert.Equal(coins + reward.Amount, inventory.GetToken(Token.SCToken));
            Tap(BootedGame.Child<FancyButton>(back.PopupManager.CurrentPopup, "CloseButton"));
            await game.Until(() => back.PopupManager.CurrentPopup == null, 5, "the milestones closed");

            // No reward was handed to a displayer the city had left; the game closes over a race's details.
            Ixtarex.Log.Settings.Events.Error -= logged;
            Assert.DoesNotContain(failed, m => m.Contains("OnDeposit failed"));
            Tap(Races(back)[0]);
            await Details(game, back);
        });

        [Fact]
        public void TheCareerMapKeepsItsChapterZonesAfterTheCarPanel() => BootedGame.Play(async game =>
        {
            // The car panel, opened from a race's details, hides the map; its back button brings the map
            // back with its chapter-switch zones on the stage, where they take the player's taps.
            await EarnKeys(game, 1);
            Building(game, "menu_racing_career").Interact();
            await game.Until(() => game.Menus.Top?.GetType().Name == "RaceCareerChapterMenu", 20, "the career map");
            await game.Frames(0.3);
            var menu = game.Menus.Top;
            InteractiveObject Zone(string name) => (InteractiveObject)menu.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);
            Tap(Races(game.Root)[0]);
            var details = await Details(game, game.Root);
            CarPanel(details).Button.InvokeClick();
            await game.Frames(0.5);
            Tap(game.Root.LayerPopUps.EnumerateAllChildren<FancyButton>().First(b => b.Name == "_backButton" && Shown(b)));
            var map = game.World.Root.GetChildByName("MenuCareer").GetComponent<Game.Components.Graphics.MenuRoom.MenuCareerLoader>();
            await game.Until(() => Shown(details) && game.Root.LayerBackground.Visible && map.IsPlayerCarOnPosition, 10, "the details again over the map");
            Assert.All(new[] { Zone("_previousChapterBtn"), Zone("_nextChapterBtn") }, zone => Assert.Same(menu.Stage, zone.Stage));
        });

        [Fact]
        public void ATrialRunsFromItsBuildingAndComesBackToItsRaces() => BootedGame.Play(async game =>
        {
            var inventory = game.World.GetInventoryProfile();
            await EarnKeys(game, 1);
            Building(game, "menu_racing_trial").Interact();
            await game.Until(() => game.Menus.Top?.GetType().Name == "TrialsClassSelection", 10, "the trials' classes");
            await game.Frames(0.3);
            Tap(Items(game.Menus.Top, "CarClassView").Single());

            // The class's two campaigns, one per car. The tuner's is locked (the player has no tuner): its
            // races tell the car is required and offer no start.
            await game.Until(() => game.Menus.Top?.GetType().Name == "TrialsCarCampaignSelection", 10, "the class's campaigns");
            await game.Frames(0.3);

            // Their trophy rewards: the milestones of the races' trophies, as on the career's map, closed by their button.
            Tap((InteractiveObject)game.Menus.Top.GetType().GetField("_rewardButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game.Menus.Top));
            Assert.Equal(2, (await Milestones(game, game.Root)).Count);
            Tap(BootedGame.Child<FancyButton>(game.Root.PopupManager.CurrentPopup, "CloseButton"));
            await game.Until(() => game.Root.PopupManager.CurrentPopup == null, 5, "the trophy rewards closed");

            var campaigns = Items(game.Menus.Top, "TrialsCampaignEntry");
            Assert.Equal(2, campaigns.Count);
            Tap(campaigns[1]);
            await game.Until(() => game.Menus.Top?.GetType().Name == "TrialsRaceSelection", 10, "the locked campaign's races");
            await game.Frames(0.3);
            Assert.Contains(game.Menus.Top.EnumerateAllChildren<UserInterface.Controls.TextBase>(), t => t.Text == "menu.CAR_REQUIRED".LocString() && Shown(t));
            Assert.False(Shown(game.Menus.Top.EnumerateAllChildren<FancyButton>().Single(b => b.Name == "_startRaceBtn")));
            Tap(game.Menus.Top.EnumerateAllChildren<FancyButton>().Single(b => b.Name == "backButton"));

            // The player's starter car has its two races.
            await game.Until(() => game.Menus.Top?.GetType().Name == "TrialsCarCampaignSelection", 10, "the class's campaigns again");
            Tap(campaigns[0]);
            await game.Until(() => game.Menus.Top?.GetType().Name == "TrialsRaceSelection", 10, "the campaign's races");
            await game.Frames(0.3);
            var entries = Items(game.Menus.Top, "TrialsRaceEntryView");
            Assert.Equal(2, entries.Count);

            // The second, chosen before the first is won, asks to complete the previous event.
            Tap(entries[1]);
            Assert.Contains(game.Menus.Top.EnumerateAllChildren<UserInterface.Controls.TextBase>(), t => t.Text == "menu.COMPLETE_PREVIOUS_EVENT".LocString() && Shown(t));
            Tap(entries[0]);
            Tap(game.Menus.Top.EnumerateAllChildren<FancyButton>().Single(b => b.Name == "_startRaceBtn"));
            var city = await RunRace(game);

            // Back in the city the HUD opens the trial's races again: the key is spent and the first race
            // won; tapped again, the finished race is refused with a floating word and the next stays chosen.
            Assert.Equal(new[] { "HUD", "TrialsClassSelection", "TrialsCarCampaignSelection", "TrialsRaceSelection" }, city.MenuStack.Select(m => m.GetType().Name));
            Assert.Equal(0, inventory.GetToken(Token.KeyToken));
            await game.Frames(0.5);
            var races = Items(city.MenuStack.Top, "TrialsRaceEntryView").Cast<dynamic>().ToList();
            Assert.True(races[0].IsCompleted && races[1].Selected);
            Tap(races[0]);
            Assert.True(races[1].Selected && !races[0].Selected);
            Assert.Contains(city.FloatingText.Children.OfType<UserInterface.Components.Info.AnimatedFloatingText>(), t => t.TF_Label.Text == "menu.RACE_IS_COMPLETE".LocString().ToLocalUpper());

            // Its car's customisation opens the body shop's paint.
            Tap(city.MenuStack.Top.EnumerateAllChildren<FancyButton>().Single(b => b.Name == "_customizationButton"));
            await game.Until(() => city.LayerPopUps.EnumerateAllChildren<InteractiveObject>().Any(c => c.Name == "OfficialColorButton" && Shown(c)), 10, "the car's paint");

            // Closed, the city's buildings open their menus again.
            Tap(city.MenuStack.Top.EnumerateAllChildren<FancyButton>().Single(b => b.Name == "CloseButton"));
            await game.Until(() => city.MenuStack.Top?.GetType().Name == "HUD", 5, "the HUD");
            Building(game, "menu_car_center").Interact();
            await game.Until(() => city.MenuStack.Top?.GetType().Name == "CarCenterV2", 10, "the car center");

            // With the tuner's five blueprints its card's RANK UP unlocks it: the unlock popup shows the car
            // in its room; the back key is refused there (a prompt tells so), its continue button closes it
            // onto the car center showing the tuner.
            await Give(inventory, Tokens.Table.Single(t => t.ID == "bp_car_tuner"), 5);
            await game.Frames(0.3);
            Tap(Items(city.MenuStack.Top, "RacingCarCard")[1]);
            await game.Frames(1);
            Tap(city.EnumerateAllChildren<FancyButton>().Single(b => b.Name == "RankUpButton" && Shown(b)));
            await game.Until(() => city.PopupManager.CurrentPopup?.GetType().Name == "CarUnlockPopup", 5, "the unlock popup");
            var tuner = game.World.GetPlayerProgression().CarInfos.Single(c => c.Data.Id == "car_tuner");
            Assert.True(tuner.IsUnlocked);
            await game.BackKey();
            Assert.Equal("menu.WARNING_BACK_BUTTON_DISABLED_TITLE".LocString(), city.PromptManager.CurrentPrompt?.data.title);
            city.PromptManager.ClosePrompt();
            var unlocked = city.PopupManager.CurrentPopup;
            await game.Until(() => unlocked.EnumerateAllChildren<FancyButton>().Any(b => b.Name == "CarUnlockPopupContinueButton" && Shown(b)), 10, "the unlock popup's continue");
            Tap(unlocked.EnumerateAllChildren<FancyButton>().Single(b => b.Name == "CarUnlockPopupContinueButton"));
            await game.Until(() => city.MenuStack.Top?.GetType().Name == "CarCenterV2" && city.PopupManager.CurrentPopup == null, 5, "the car center again");
            await game.Frames(1);
            Assert.Equal("car_tuner", city.LayerPopUps.EnumerateAllChildren<UserInterface.Menus.CarCenter.CarProjectDetailsView>().Single(Shown).CarInfo.Data.Id);

            // The tuner's trials campaign opens on its races, no longer asking for the car.
            city.MenuStack.PopAllAbove(city.MenuStack[0].GetType());
            Building(game, "menu_racing_trial").Interact();
            await game.Until(() => city.MenuStack.Top?.GetType().Name == "TrialsClassSelection", 10, "the trials' classes");
            await game.Frames(0.3);
            Tap(Items(city.MenuStack.Top, "CarClassView").Single());
            await game.Until(() => city.MenuStack.Top?.GetType().Name == "TrialsCarCampaignSelection", 10, "the class's campaigns");
            await game.Frames(0.3);
            Tap(Items(city.MenuStack.Top, "TrialsCampaignEntry")[1]);
            await game.Until(() => city.MenuStack.Top?.GetType().Name == "TrialsRaceSelection", 10, "the tuner's races");
            await game.Frames(0.3);
            Assert.DoesNotContain(city.MenuStack.Top.EnumerateAllChildren<UserInterface.Controls.TextBase>(), t => t.Text == "menu.CAR_REQUIRED".LocString() && Shown(t));
        });

        [Fact]
        public void TheCarCenterUpgradesAndPaintsACarFromItsCard() => BootedGame.Play(async game =>
        {
            var progression = game.World.GetPlayerProgression();
            var inventory = game.World.GetInventoryProfile();
            var starter = progression.CarInfos.Single(c => c.Data.Id == "car_starter");
            Assert.Equal((1, 0), (starter.Rank, starter.Tier));
            // The planks a tier up takes are unlocked at level 2, which the player reaches first.
            await Give(inventory, Token.PrimaryLevelToken, 1);
            await game.Until(() => game.Root.PopupManager.CurrentPopup?.GetType().Name == "PopupLevelUp", 5, "the level-up");
            game.Root.PopupManager.ClosePopup(game.Root.PopupManager.CurrentPopup);
            Building(game, "menu_car_center").Interact();
            await game.Until(() => game.Menus.Top?.GetType().Name == "CarCenterV2", 10, "the car center");
            await game.Frames(0.3);

            // The locked tuner's card opens its view in the locked cars' room. Its blueprint card reads its car's
            // rarity; its finder opens on it, with its sources (the research center and the career race paying its
            // blueprints), and closes by its button, then by the back key. The back key leaves the tuner's upgrade
            // view for its car, then closes its view. The starter's card opens its view in the claimed cars' room.
            var carCenter = (UserInterface.Menus.CarCenter.CarCenterV2)game.Menus.Top;
            bool RoomShown(string room) => ((Game.Components.Graphics.MenuRoom.MenuRoomComponent)game.World.Root.FindComponent("/MenuRoom:" + room)).Isvisible;
            Tap(Items(carCenter, "RacingCarCard")[1]);
            await game.Frames(1);
            Assert.True(RoomShown("CarCollectionLockedRoom"));
            var blueprint = game.Root.LayerPopUps.EnumerateAllChildren<UserInterface.Components.Generic.BigBlueprint>().Single(Shown);
            Assert.Equal("menu.RARITY_RARE".LocString(), BootedGame.Child<UserInterface.Controls.TextBase>(blueprint, "_headerLabel").Text);
            for (int close = 0; close < 2; close++)
            {
                Tap(Buttons(game).Single(b => b.Name == "FindBlueprintButton"));
                await game.Until(() => game.Root.PopupManager.CurrentPopup?.GetType().Name == "BlueprintFinderPopup", 5, "the blueprint finder");
                await game.Frames(0.5);
                var finder = game.Root.PopupManager.CurrentPopup;
                Assert.Equal("menu.RARITY_RARE".LocString(), BootedGame.Child<UserInterface.Controls.TextBase>(finder.EnumerateAllChildren<UserInterface.Components.Generic.BigBlueprint>().Single(), "_headerLabel").Text);
                Assert.Equal(2, Items(finder, "BlueprintFinderView").Count(Shown));
                // The tuner's car is shown faded as locked; the finder shown again for the claimed starter is not.
                var carInfos = (DisplayObject)finder.GetType().GetField("_carInfosContainer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(finder);
                Assert.Equal(0.5f, carInfos.Alpha);
                if (close == 0)
                {
                    finder.Show(new UserInterface.Popups.PopupData(finder.GetType(), new UserInterface.Popups.BlueprintFinder.PopupBluprintFinderArgs { CarInfos = (PlayerProgressionComponent.CarInfo)starter }));
                    Assert.Equal(1f, carInfos.Alpha);
                    Tap(BootedGame.Child<FancyButton>(finder, "BlueprintFinderCloseButton"));
                }
                else
                    await game.BackKey();
                await game.Until(() => game.Root.PopupManager.CurrentPopup == null, 5, "the finder closed");
            }
            await game.BackKey();
            await game.BackKey();
            await game.Until(() => !carCenter.CarDetails.Visible, 5, "the tuner's view closed");
            Tap(Items(carCenter, "RacingCarCard")[0]);
            await game.Frames(1);
            Assert.True(RoomShown("CarCollectionClaimedRoom"));

            // The starter's upgrade view: no blueprints to rank it up; its tier up takes its two parts, each
            // installed from its popup, planks first: refused without planks, then paid, and the coins.
            Assert.DoesNotContain(Buttons(game), b => b.Name == "RankUpButton" || b.Name == "TierUpButton");
            var (plank, coins) = (Tokens.Table.Single(t => t.ID == "plank"), inventory.GetToken(Token.SCToken));
            async Task Install(int part)
            {
                Tap(Items(game.Root, "CarUpgradeRecipeItem").Where(Shown).ElementAt(part));
                await game.Frames(0.5);
                Buttons(game).Single(b => b.Name == "CarUpgradePopupUpgradeButton").InvokeClick();
                await game.Frames(0.5);
            }
            await Install(0);
            Assert.Equal((0, coins), (inventory.GetToken(plank), inventory.GetToken(Token.SCToken)));
            Assert.DoesNotContain(Buttons(game), b => b.Name == "TierUpButton");
            await Give(inventory, plank, 2);
            await Install(0);
            await Install(1);
            Assert.Equal((0, coins - 150), (inventory.GetToken(plank), inventory.GetToken(Token.SCToken)));
            Tap(Buttons(game).Single(b => b.Name == "TierUpButton"));
            await game.Until(() => starter.Tier == 1, 5, "the tier up");

            // Painted in the first official colour of its table (after the stock paint), kept once the colours are left.
            Tap(Buttons(game).Single(b => b.Name == "CustomizationButton"));
            await game.Frames(1);
            Tap(game.Root.LayerPopUps.EnumerateAllChildren<InteractiveObject>().Single(c => c.Name == "OfficialColorButton" && Shown(c)));
            await game.Frames(1);
            var colours = Items(game.Root.LayerPopUps, "CarCustomizationOfficialColorItem").Where(Shown).ToList();
            Assert.Equal(3, colours.Count);
            Tap(colours[1]);
            Tap(Buttons(game).Single(b => b.Name == "OfficialColorBackButton"));
            await game.Frames(0.5);
            Assert.Equal("static:ixa_red", CustomizationComponent.SafeLoader.Client.CarCustomizations["car_starter"].MaterialPreset);
        });

        [Fact]
        public void TheBodyShopOpensAPlayersCarOnItsPaint() => BootedGame.Play(async game =>
        {
            Building(game, "menu_bodyshop_building").Interact();
            await game.Until(() => game.Menus.Top?.GetType().Name == "BodyShopMenu", 10, "the body shop");
            await game.Frames(0.3);
            // Only the player's car is listed; tapped, its customisation opens.
            var cards = Items(game.Menus.Top, "RacingCarCard");
            Assert.Single(cards);
            Tap(cards[0]);
            await game.Frames(1);
            Assert.Contains(game.Root.LayerPopUps.EnumerateAllChildren<InteractiveObject>(), c => c.Name == "OfficialColorButton" && Shown(c));
        });

        [Fact]
        public void TheAutoMakerHubListsTheMakesAndTheirCars() => BootedGame.Play(async game =>
        {
            Building(game, "auto_maker_hub").Interact();
            await game.Until(() => game.Menus.Top?.GetType().Name == "AutoMakerHubMenu", 10, "the auto-maker hub");
            await game.Frames(0.3);
            Assert.Single(Items(game.Menus.Top, "AutoMakerEntryView"));
            Tap(game.Menus.Top.EnumerateAllChildren<UserInterface.Widgets.FlatGrey.TopBarWindow>().First().closeButton);
            await game.Until(() => game.Menus.Top?.GetType().Name == "HUD", 5, "the HUD again");
        });

        private static List<FancyButton> Buttons(BootedGame game)
            => game.Root.EnumerateAllChildren<FancyButton>().Where(Shown).ToList();

        private static BuildingComponent Building(BootedGame game, string id)
            => game.World.Root.FindComponents<BuildingComponent>(GameExt.FindDirection.Leaf).Single(b => b.BuildingID == id);

        /// <summary>
        /// Keys earned as a player earns them: the garage's clients serviced, their parts in stock as the
        /// productions put them, each paying a key (CityOrdersJobsTests taps the garage's own screen).
        /// </summary>
        private static async Task EarnKeys(BootedGame game, int keys)
        {
            var inventory = game.World.GetInventoryProfile();
            var garage = (Game.Components.Gameplay.Buildings.Orders.GarageComponent)Building(game, "atomic_part_orders");
            for (int key = inventory.GetToken(Token.KeyToken) + 1, last = key + keys; key < last; key++)
            {
                Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.IOrder client = null;
                await game.Until(() => (client = garage.Orders.FirstOrDefault(o => o.State == Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.EOrderState.Ready)) != null, 10, "a garage client");
                CityOrdersJobsTests.Stock(game, client.Recipe);
                garage.FulfillOrder(client);
                await game.Until(() => inventory.GetToken(Token.KeyToken) == key, 10, "the client's key");
            }
        }

        private static List<InteractiveObject> Items(DisplayObjectContainer menu, string type)
            => menu.EnumerateAllChildren<InteractiveObject>().Where(c => c.GetType().Name == type).ToList();

        /// <summary>The trophies' milestones, each a row of the popup that lists them, once it shows over the city.</summary>
        private static async Task<List<InteractiveObject>> Milestones(BootedGame game, RootAction city)
        {
            await game.Until(() => city.PopupManager.CurrentPopup?.GetType().Name == "PopupCareerRewards", 5, "the trophies' milestones");
            await game.Frames(0.3);
            return Items(city.PopupManager.CurrentPopup, "CareerRewardsView").Where(Shown).ToList();
        }

        private static List<InteractiveObject> Races(RootAction city)
            => Items(city.MenuStack.Top, "CareerRaceButtonV3");

        private static async Task<Menu> Details(BootedGame game, RootAction city)
        {
            await game.Until(() => city.MenuStack.Top?.GetType().Name == "CareerRaceDetailsMenu", 10, "the race's details");
            await game.Frames(0.5);
            return city.MenuStack.Top;
        }

        /// <summary>
        /// The career race from its button on the map: its details, the car chosen, started and run (its end
        /// popup read and replayed as RunRace does).
        /// </summary>
        private static async Task<RootAction> Race(BootedGame game, RootAction city, InteractiveObject race, double read = 0, bool replay = false)
        {
            Tap(race);
            return await Start(game, city, await Details(game, city), read, replay);
        }

        /// <summary>The car panel opened from the race's details: its car started, the race run.</summary>
        private static async Task<RootAction> Start(BootedGame game, RootAction city, Menu details, double read = 0, bool replay = false)
        {
            CarPanel(details).Button.InvokeClick();
            await game.Frames(0.5);
            city.LayerPopUps.EnumerateAllChildren<FancyButton>().First(b => b.Name == "_startRaceBtn" && Shown(b)).InvokeClick();
            return await RunRace(game, read, replay);
        }

        private static UserInterface.Popups.IAPBundlePopup.Component.IAPButton CarPanel(Menu details)
            => (UserInterface.Popups.IAPBundlePopup.Component.IAPButton)details.EnumerateAllChildren<ContainerControl>().First(c => c.Name == "SelectCarButton" && Shown(c));

        /// <summary>
        /// Runs the race the game is loading as its player would: through its tutorial slide, with the
        /// auto driver at triple speed, to its end popup's continue button, once its player has read it for
        /// the given seconds, or through its replay button to the race run again; returns the base level's
        /// root once the HUD has shown the race's result over it.
        /// </summary>
        private static async Task<RootAction> RunRace(BootedGame game, double read = 0, bool replay = false)
        {
            bool raced = false, started = false;
            for (var deadline = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < deadline; await game.Frames(0.02))
            {
                var root = game.World.LevelComponents?.GetComponent<SWFComponent>()?.Stage?.Children.OfType<UserInterface.Managers.RootManager>().FirstOrDefault();
                var race = game.World.EnumerateActiveComponents<RaceManager>().FirstOrDefault();
                raced |= race != null;
                if (raced && root is RootAction city && city.MenuStack?.Top != null && city.MenuStack.Top.GetType().Name != "HUD")
                    return city;
                var popup = root?.PopupManager?.CurrentPopup;
                if (popup?.GetType().Name == "RaceSlidesPopup")
                    popup.EnumerateAllChildren<FancyButton>().First(b => b.Label?.Text == "menu.CONTINUE".LocString()).InvokeClick();
                var next = popup?.GetType().Name == "EndRacePopup" ? popup.EnumerateAllChildren<FancyButton>().FirstOrDefault(b => b.Label?.Text == "menu.CONTINUE".LocString().ToLocalUpper() && Shown(b)) : null;
                if (next != null && read > 0)
                {
                    await game.Frames(read);
                    read = 0;
                }
                if (next != null && replay)
                {
                    ((FancyButton)popup.GetType().GetField("_replayButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(popup)).InvokeClick();
                    (replay, started, deadline) = (false, false, DateTime.UtcNow.AddSeconds(60));
                }
                else
                    next?.InvokeClick();
                if (race?.CurrentPhase == RaceManager.RacingPhase.RacingTapToStart && !started)
                {
                    // The auto driver's toggle first, then triple speed.
                    var toggles = root.LayerPopUps.EnumerateAllChildren<Toggle>().Where(Shown).ToList();
                    if (toggles.Count > 1)
                    {
                        Tap(toggles[1]);
                        Tap(toggles[0]);
                        started = true;
                    }
                }
            }
            throw new TimeoutException("the race did not come back to the city");
        }

        private static void Tap(InteractiveObject o)
        {
            var touch = new TouchEventArgs(TouchEventArgs.TouchType.END);
            o.DispatchBeginTouch(touch);
            o.DispatchTouchEnd(touch);
            o.DispatchTouchTap(touch);
        }

        private static bool Shown(DisplayObject o)
        {
            for (; o != null; o = o.Parent)
                if (!o.Visible)
                    return false;
            return true;
        }
    }
}
