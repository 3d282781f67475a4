using Engine;
using Ixtarex.Aspects;
using Game.Data.Cars;

using Cars = Game.Data.Cars.Cars;
using Missions = Game.Data.Missions.Missions;
using Trophies = Game.Data.Trophies.Trophies;
using Tournaments = Game.Data.Tournaments.Tournaments;
using Races = Game.Data.Races.Races;
using CarUpgrades = Game.Data.CarUpgrades.CarUpgrades;
using Timers = Game.Data.Timers.Timers;
using Shop = Game.Data.Shop.Shop;
using Regions = Game.Data.Regions.Regions;
using Configs = Game.Data.Configs.Configs;
using DailyRewards = Game.Data.DailyRewards.DailyRewards;
using DailyRewardDays = Game.Data.DailyRewardDays.DailyRewardDays;
using UserIds = Game.Data.UserIds.UserIds;
using Characters = Game.Data.Characters.Characters;
using ProfileLevels = Game.Data.ProfileLevels.ProfileLevels;
using Decks = Game.Data.Decks.Decks;
using Season = Game.Data.Season.Season;
using Ads = Game.Data.Ads.Ads;
using Events = Game.Data.Events.Events;
using CarTweaks = Game.Data.CarTweaks.CarTweaks;
using CarLevels = Game.Data.CarLevels.CarLevels;
using StarLevels = Game.Data.StarLevels.StarLevels;
using RacingRewards = Game.Data.RacingRewards.RacingRewards;
using Orders = Game.Data.Orders.Orders;
using PlayerLevels = Game.Data.PlayerLevels.PlayerLevels;
using PetSkins = Game.Data.PetSkins.PetSkins;
using BusinessMinigame = Game.Data.BusinessMinigame.BusinessMinigame;
using BoardGame = Game.Data.BoardGame.BoardGame;
using TokenRecipes = Game.Data.TokenRecipes.TokenRecipes;
using Chests = Game.Data.Chests.Chests;
using Keys = Game.Data.Keys.Keys;
using Raffles = Game.Data.Raffles.Raffles;
using TutorialSteps = Game.Data.TutorialSteps.TutorialSteps;
using RaceDrops = Game.Data.RaceDrops.RaceDrops;
using WheelWinnings = Game.Data.WheelWinnings.WheelWinnings;
using GoldenSlots = Game.Data.GoldenSlots.GoldenSlots;
using SoldBuildings = Game.Data.SoldBuildings.SoldBuildings;
using StarterPack = Game.Data.StarterPacks.StarterPacks;
using FuelStation = Game.Data.FuelStation.FuelStation;
using Quests = Game.Data.Quests.Quests;
using QuestItems = Game.Data.QuestItems.QuestItems;
using QuestTiers = Game.Data.QuestTiers.QuestTiers;
using ItemAuction = Game.Data.ItemAuction.ItemAuction;
using StarterFollower = Game.Data.StarterFollower.StarterFollower;
using Activities = Game.Data.Activities.Activities;
using VanJob = Game.Data.VanJob.VanJob;
using ActivityPassItems = Game.Data.ActivityPassItems.ActivityPassItems;
using ActivityPass = Game.Data.ActivityPass.ActivityPass;
using Rating = Game.Data.Rating.Rating;
using BossEncounters = Game.Data.BossEncounters.BossEncounters;
using StockCarLeague = Game.Data.StockCarLeague.StockCarLeague;

namespace Game.Components.Scene
{
    using Data;
    using StarterPacks;

    //================================================================================================================

    public partial class GameDataComponent : GameComponent, IFastAccess
    {
    }
}
