/*
 * Debug cheats that change the player's profile: inventory amounts, XP and level, a time offset,
 * car blueprints and unlocks, map obstructions, race trophies, market and newspaper refreshes, and
 * inbox gifts. Each static entry point marked DebugAttribute looks up the ProfileCheatComponent
 * under WorldS.Root and calls its instance method, and does nothing when none is found. The
 * instance methods work through members such as Player, Inventory, PlayerProgression and
 * MarketCmp. Most inventory changes are wrapped in an OperationContext with reason CHEAT. The
 * static dictionary properties supply the choice lists named by Choice and DebugMethodParam.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Engine.UI.Diagnostics;
using Game.Data;
using Game.Utils;
using System.Linq;
using Game.Components.PlayerProfile;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data.Extensions;
using static Ixtarex.Util.MoreLinq;
using System.Collections.Generic;
using System;
using Game.Components.Market;
using Game.Components.Gameplay.Buildings;

#line default
namespace Game.Components.Cheats
{
    [ComponentAttribute("Cheats/", false)]
    #pragma warning disable 660, 661

    public partial class ProfileCheatComponent : Game.Components.Cheats.BaseCheatComponent, Ixtarex.Aspects.IFastAccess
    {
        #line default
        #pragma warning restore 660, 661

        #line default
        /// <summary>
        /// Static entry points have no instance, so they reach the world, and through its Root the
        /// cheat component, from here.
        /// </summary>
        private static World WorldS
        {
            get
            {
                return GameDll.World;
            }
        }

        #line 21
        /// <summary>
        /// Setting this through SetCurrency only stores the field; GiveAllResources reads it
        /// through the getter.
        /// </summary>
        public int CurrencyToGive
        {
            get
            {
                return currencyToGive;
            }

            set
            {
                this.SetCurrency(value);
            }
        }

        #line default
        private void SetCurrency(int cur)
        {
            currencyToGive = cur;
        }
        
        #line 23
        public int RawToGive
        {
            get
            {
                return rawToGive;
            }

            set
            {
                this.SetRawToGive(value);
            }
        }

        #line default
        private void SetRawToGive(int val)
        {
            rawToGive = val;
        }
        
        #line 25
        public int FinishedToGive
        {
            get
            {
                return finishedToGive;
            }

            set
            {
                this.SetFinishedToGive(value);
            }
        }

        #line default
        private void SetFinishedToGive(int val)
        {
            finishedToGive = val;
        }

        #line 27
        [VerbAttribute(ShowInContext = true)]

        public void GiveAllResources()
        {
            #line 29
            // GetInventory may give null, in which case the ?. call below does nothing. With the
            // field defaults, each call passes 1000, 10 and 0.
            InventoryComponent inventory = 
            #line 29
            World.GetInventory();
            
            #line 32
            inventory?.DEBUG_AddResources(CurrencyToGive, RawToGive, FinishedToGive);
        }
        #line 34
        [DebugAttribute("Profile")]

        public static void GiveAllResourcesD()
        {
            #line 36
            // FindComponent returns null when the world has no ProfileCheatComponent, which turns
            // the call below into a no-op.
            ProfileCheatComponent pcCmp = 
            #line 36
            ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();

            #line 38
            pcCmp?.GiveAllResources();
        }

        #line 40
        [VerbAttribute(ShowInContext = true)]

        public void ClearInventory()
        {
            #line 42
            InventoryComponent inventory = World.GetInventory();

            // The negated conjunction keeps tokens whose Type is Assignable, Consumable,
            // Transformed, Buildings, Cars or Tool. A token of any other type keeps its count.
            // Each kept token is set to 0 directly rather than withdrawn.
            foreach (Token t in Game.Data.Tokens.Table.Where(t => !(t.Type != Game.Data.Token.EType.Assignable && t.Type != Game.Data.Token.EType.Consumable && t.Type != Game.Data.Token.EType.Transformed &&
                              t.Type != Game.Data.Token.EType.Buildings && t.Type != Game.Data.Token.EType.Cars) || t.Type == Game.Data.Token.EType.Tool))
            {
                inventory.DEBUG_SetToken(t.Id, 0);
            }
        }

        [DebugAttribute("Profile")]
        public static void ClearInventoryD()
        {
            #line 48
            ProfileCheatComponent pcCmp = 
            #line 48
            ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();
            
            #line 50
            pcCmp?.ClearInventory();
        }

        #line default
        #line 52
        [DebugAttribute("Profile")]
        
        public static void Give_100000_SC()
        {
            #line 54
            // A positive quantity makes AddToInventory deposit; the Give_* cheats below follow the
            // same pattern with their own token and amount.
            ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>()?.AddToInventory(Game.Data.Token.SCToken.Id, 100000);
        }
        #line default
        #line 56
        [DebugAttribute("Profile")]

        public static void Remove_SC()
        {
            // Remove reads the held count and withdraws all of it; a count of 0 ends early in
            // AddToInventory.
            ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>()?.Remove(Game.Data.Token.SCToken);
        }
        #line default
        #line 58
        [DebugAttribute("Profile")]

        public static void Give_1000_HC()
        {
            #line 60
            ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>()?.AddToInventory(Game.Data.Token.HCToken.Id, 1000);
        }
        #line default
        #line 62
        [DebugAttribute("Profile")]

        public static void Remove_HC()
        {
            ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>()?.Remove(Game.Data.Token.HCToken);
        }

        #line default
        #line 64
        [DebugAttribute("Profile")]

        public static void Give_10000_BPC()
        {
            #line 66
            ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>()?.AddToInventory(Game.Data.Token.BPCToken.Id, 10000);
        }

        #line default
        #line 68
        [DebugAttribute("Profile")]

        public static void Remove_BPC()
        {
            ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>()?.Remove(Game.Data.Token.BPCToken);
        }

        #line default
        #line 70
        [DebugAttribute("Profile")]

        public static void Give_100_Keys()
        {
            #line 72
            ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>()?.AddToInventory(Game.Data.Token.KeyToken.Id, 100);
        }

        #line default
        #line 74
        [DebugAttribute("Profile")]

        public static void Remove_Keys()
        {
            ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>()?.Remove(Game.Data.Token.KeyToken);
        }

        #line default
        #  line 76
        [DebugAttribute("Profile")]

        public static void Give_XP_MinusOne()
        {
            #line 78
            // The component and the player profile are looked up separately, and both must exist
            // before any XP is given.
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();

            #line 80
            PlayerProfileComponent profCmp = ProfileCheatComponent.WorldS.GetPlayerProfile();

            #line 81
            if(pcCmp != null && profCmp != null)
            {
                #line 83
                // With MaxXP 500 and XP 120, toGive is 379, one less than the gap. With XP already
                // at MaxXP it is -1, and AddToInventory then withdraws 1.
                int toGive = profCmp.MaxXP - profCmp.XP - 1;

                #line 84
                pcCmp.AddToInventory(Game.Data.Token.PrimaryXPToken.Id, toGive);
            }
        }

        #line 86
        public int Level
        {
            get
            {
                #line 88
                // In the editor outside play mode the getter returns 0 without touching Player.
                // Otherwise it returns Player's level, or 0 when there is no Player.
                if (MainLoop.IsEditor && (this.World.PlayMode != PlayMode.Playing))
                {
                    #line 89
                    return 0;
                    #line 90
                }

                #line 92
                return Player?.Level ?? 0;
            }

            set
            {
                #line 94
                this.SetLevel(value);
            }
        }

        #line 96
        /// <summary>
        /// This writes CheatLevel, not Level, so a later read of Level shows whatever Player.Level
        /// reports. Without a Player it does nothing.
        /// </summary>
        public void SetLevel(int level)
        {
            #line 98
            if (Player != null)
            {
                #line 99
                Player.CheatLevel = level;
            }
        }


        [DebugAttribute("TimeOffset")]

        #line 103
        public static void dbg_Add_Time_0h01m()
        {
            // The time presets add 60, 600, 3600 and 3600 * 4 = 14400 seconds. Each one adds to
            // the existing offset rather than replacing it.
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();
            pcCmp?.AddTimeOffset(60);
        }

        #line default
        #line 105
        [DebugAttribute("TimeOffset")]

        public static void dbg_Add_Time_0h10m()
        {
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();
            pcCmp?.AddTimeOffset(600);
        }

        #line default
        #line 107
        [DebugAttribute("TimeOffset")]

        public static void dbg_Add_Time_1h00m()
        {
            #line 109
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();

            #line 111
            pcCmp?.AddTimeOffset(3600);
        }

        #line default
        #line 113
        [DebugAttribute("TimeOffset")]

        public static void dbg_Add_Time_4h00m()
        {
            #line 115
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();

            #line 117
            pcCmp?.AddTimeOffset(3600 * 4);
        }

        #line default
        #line 119
        [DebugAttribute("TimeOffset")]

        public static void dbg_Reset_Time_Offset()
        {
            #line 121
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();

            #line 122
            if (pcCmp != null)
            {
                #line 124
                // Adding the negative of the current offset brings it back to 0. For example, an
                // offset of 3660 gets AddTimeOffset(-3660). The scheduler is also woken through
                // AddTimeOffset.
                pcCmp.AddTimeOffset(-pcCmp.Player.CheatTimeOffset);
            }
        }

        #line 126
        [DebugAttribute("TimeOffset")]

        public static bool UseLocalTime
        {
            get;
            set;
        }

        #line 128
        static Dictionary<string, object> Days
        {
            get
            {
                #line 130
                // The dictionary is built fresh on every read. Keys are the numbers as text and
                // values are boxed ints, so "7" maps to 7. It backs the Choice on addLocalDays.
                return (from e in new List<int> { 0, 1, 7, 14, 21, 28 }
                        select new
                        {
                            k = e.ToString(),
                            v = (object)e
                        }).ToDictionary(e => e.k, e => e.v);
            }
        }

        #line 132
        [Choice("Days")]
        [DebugAttribute("TimeOffset")]

        public static int addLocalDays
        {
            get;
            set;
        } = 0;

        #line default
        #line 136
        public void _AddTimeOffset(int seconds)
        {
            return;
        }

        /// <summary>
        /// The offset accumulates across calls. It is written before Scheduler.CHEAT_WakeUp so the
        /// wake-up runs with the new value. Without a Player, neither step happens.
        /// </summary>
        public void AddTimeOffset(int seconds)
        {
            if (Player != null)
            {
                Player.CheatTimeOffset += seconds;
                Scheduler.CHEAT_WakeUp();
            }
        }

        public int XP
        {
            get
            {
                // Same editor rule as Level: outside play mode in the editor this reads 0.
                if (MainLoop.IsEditor && (this.World.PlayMode != PlayMode.Playing))
                {
                    return 0;
                }

                return Player?.XP ?? 0;
            }

            set
            {
                this.SetXP(value);
            }
        }

        /// <summary>
        /// Sets XP directly, with no inventory operation, unlike the cheats that deposit
        /// PrimaryXPToken.
        /// </summary>
        public void SetXP(int xp)
        {
            if (Player != null)
            {
                Player.XP = xp;
            }
        }

        /// <summary>
        /// The sign of quantity picks the operation, and the table holds its absolute value. For
        /// example, -250 builds a table of 250 and withdraws it. A quantity of 0 returns before any
        /// lookup. A null id, or one ToToken cannot resolve, leaves the inventory unchanged.
        /// </summary>
        public void AddToInventory(string tokenId, int quantity)
        {
            if (quantity == 0)
                return;

            Token token = tokenId != null ? tokenId.ToToken() : null;

            if (token != null)
            {
                BaseTokenTable table = new BaseTokenTable(token, Math.Abs(quantity));
                InventoryComponent.OperationContext oCtx = new InventoryComponent.OperationContext(table, InventoryComponent.OperationContext.EReason.CHEAT);

                if (quantity > 0)
                    Inventory.Deposit(oCtx);
                else
                    Inventory.Withdraw(oCtx);
            }
        }

        public void Remove(Token t)
        {
            // The held amount is negated so AddToInventory withdraws exactly what is held.
            int amount = Inventory.GetToken(t);
            AddToInventory(t?.Id, -amount);
        }

        /// <summary>
        /// Starting amounts handed to DEBUG_AddResources by GiveAllResources until changed through
        /// the properties or fast access.
        /// </summary>
        private int currencyToGive = 1000;
        private int rawToGive = 10;
        private int finishedToGive = 0;

        #line 138
        [DebugAttribute("Profile")]

        public static void AddAlmostALevel()
        {
            #line 140
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();

            #line 141
            if (pcCmp != null)
            {
                #line 143
                // This goes through SetXP on Player, while Add_Level_01 deposits XP through the
                // inventory using the profile component's values.
                int targetXP = pcCmp.Player.MaxXP - 1;

                #line 145
                pcCmp.SetXP(targetXP);
            }
        }

        #line 147
        [DebugAttribute("Profile")]

        public static void Add_Level_01()
        {
            #line 149
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();

            #line 151
            PlayerProfileComponent profCmp = ProfileCheatComponent.WorldS.GetPlayerProfile();

            #line 152
            if (pcCmp != null && profCmp != null)
            {
                #line 154
                // Exactly the gap to MaxXP: with MaxXP 500 and XP 120, 380 is deposited.
                int toGive = profCmp.MaxXP - profCmp.XP;

                #line 155
                pcCmp.AddToInventory(Game.Data.Token.PrimaryXPToken.Id, toGive);
            }
        }

        #line default
        #line 157
        [DebugAttribute("Profile")]

        public static void Add_Level_10()
        {
            #line 159
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();

            #line 161
            // The current value comes from the Level getter, so a player at level 7 gets
            // CheatLevel 17. In the editor outside play mode the getter reads 0, giving 10.
            pcCmp?.SetLevel(pcCmp.Level + 10);
        }

        #line default
        #line 163
        [DebugAttribute("Profile")]

        public static void Add_Level_25()
        {
            #line 165
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();
            
            #line 167
            pcCmp?.SetLevel(pcCmp.Level + 25);
        }

        #line default
        #line 169
        [DebugAttribute("Profile")]

        public static void All10Blueprints()
        {
            #line 171
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();
            
            #line 173
            pcCmp?.All10BlueprintsPerCar();
        }

        #line default
        #line 175
        [DebugAttribute("Profile")]

        public static void AllMissingBlueprints()
        {
            #line 177
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();
            
            #line 179
            pcCmp?.AllMissingBlueprintsPerCar();
        }

        #line default
        #line 181
        [DebugAttribute("Profile")]

        public static void ClearBlueprints()
        {
            #line 183
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();
            
            #line 185
            pcCmp?.ClearBlueprintsPerCar();
        }

        #line 187
        public void All10BlueprintsPerCar()
        {
            #line 189
            if (Player != null)
            {
                #line 191
                // All cars' entries go into one table so a single Deposit covers them. The table
                // holds 10 of each car's BlueprintToken.
                BaseTokenTable bpTable = new BaseTokenTable();

                #line 193
                foreach (PlayerProgressionComponent.ICarInfo ci in PlayerProgression.CarInfos)
                {
                    #line 194
                    bpTable.Add(ci.Data.BlueprintToken, 10, false);
                }

                #line 195
                InventoryComponent.OperationContext oCtx = new InventoryComponent.OperationContext(bpTable, InventoryComponent.OperationContext.EReason.CHEAT);

                #line 197
                Inventory.Deposit(oCtx);
            }
        }

        #line 200
        /// <summary>
        /// Builds one table of what each car still needs, minus the blueprints already held, and
        /// deposits only the positive remainder.
        /// </summary>
        public void AllMissingBlueprintsPerCar()
        {
            InventoryComponent inventory = Inventory;
            PlayerProgressionComponent progress = PlayerProgression;

            if (inventory == null || progress == null)
                return;

            BaseTokenTable bpTable = new BaseTokenTable();

            foreach (PlayerProgressionComponent.ICarInfo ci in progress.CarInfos)
            {

                // CarInfo entries contribute the cost of all their missing ranks; any other
                // ICarInfo contributes only its next rank's cost.
                if (ci is PlayerProgressionComponent.CarInfo)
                    bpTable.Add(((PlayerProgressionComponent.CarInfo)ci).GetMissingRanksCostTable(), false);
                else
                    bpTable.Add(ci.NextRankCostTable, false);
                // The held blueprint count goes in as a negative amount, to offset that token's
                // cost entry.
                bpTable.Add(ci.Data.BlueprintToken, -inventory.GetToken(ci.Data.BlueprintToken), false);
            }

            // Entries at or below zero are dropped so Deposit never sees a negative or empty
            // amount. For example, a car that needs 30 blueprints and holds 12 keeps 18, while one
            // holding 40 would be at -10 and is removed.
            bpTable.RemoveIf(e => e.Amount <= 0);

            inventory.Deposit(new InventoryComponent.OperationContext(bpTable, InventoryComponent.OperationContext.EReason.CHEAT));
        }

        #line 202
        public void ClearBlueprintsPerCar()
        {
            #line 204
            InventoryComponent inventory = Inventory;
            PlayerProgressionComponent progress = PlayerProgression;

            if (inventory == null || progress == null)
                return;

            #line 206
            BaseTokenTable bpTable = new BaseTokenTable();

            foreach (PlayerProgressionComponent.ICarInfo ci in progress.CarInfos)
            {
                #line 209
                // Only CarInfo entries are cleared, and each withdraws exactly its held blueprint
                // count. Zeros are dropped below so the withdrawal lists only tokens actually
                // held.
                if (ci is PlayerProgressionComponent.CarInfo)
                    bpTable.Add(ci.Data.BlueprintToken, inventory.GetToken(ci.Data.BlueprintToken), false);
            }

            bpTable.RemoveIf(e => e.Amount <= 0);

            inventory.Withdraw(new InventoryComponent.OperationContext(bpTable, InventoryComponent.OperationContext.EReason.CHEAT));
        }

        #line 213

        #line 215
        [DebugAttribute("Profile")]

        public static void AddHCGift()
        {
            ProfileCheatComponent profCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();

            #line 217
            // The inbox is reached through the component, so a missing component or inbox skips
            // the gift. The gift holds one item: 100 of HCToken with the Add operation, titled
            // "cheat HC".
            InboxComponent inCmp = profCmp?.PlayerInbox;
            
            #line 219
            if (inCmp != null)
            {
                #line 221
                List<GiftItemInstance> giftsItems = new List<GiftItemInstance>();

                #line 222
                giftsItems.Add(new GiftItemInstance(Game.Data.Token.HCToken.Id, 100, GiftItemInstance.EGiftOperation.Add));

                #line 226
                inCmp.Cheat_AddGift("cheat HC", giftsItems);
            }
        }

        #line default
        #line 228
        [DebugAttribute("Profile")]

        public static void ClearInboxMessage()
        {
            #line 230
            ProfileCheatComponent profCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();

            #line 232
            InboxComponent inCmp = profCmp?.PlayerInbox;
            
            #line 234
            if (inCmp != null)
            {
                #line 235
                inCmp.Cheat_ClearMessages();
            }
        }

        #line default
        #line 237
        [DebugAttribute("Profile")]

        public static void MaxOutAllCar()
        {
            #line 239
            ProfileCheatComponent profCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();

            #line 241
            profCmp?._MaxOutAllCar();
        }

        #line 243
        public void _MaxOutAllCar()
        {
            #line 245
            if (Player != null)
            {
                #line 247
                // OfType skips ICarInfo entries that are not CarInfo, so only those get
                // DEBUG_MaxOut.
                PlayerProgression.CarInfos.OfType<PlayerProgressionComponent.CarInfo>().ForEach(i => i.DEBUG_MaxOut());
            }
        }

        #line 249
        [DebugAttribute("Profile")]

        public static void UnlockCar([DebugMethodParam("Projects")]PlayerProgressionComponent.ICarInfo carInfo)
        {
            #line 251
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();

            
            #line 252
            if (pcCmp != null)
            {
                #line 254
                // A null carInfo, which is the value of the "ALL" entry in Projects, makes
                // UnlockCarProject unlock every car that is still locked.
                pcCmp.UnlockCarProject(carInfo);
            }
        }

        #line 255
        /// <summary>
        /// The list starts with "ALL" mapped to null, followed by locked CarInfo entries keyed by
        /// localized short name. For a non-CarInfo, the as-cast gives null, and null == false is
        /// false, so it is skipped. The Contains check keeps a repeated name from making Add throw.
        /// </summary>
        static Dictionary<string, object> Projects
        {
            get
            {
                #line 258
                Dictionary<string, object> projectsList = new Dictionary<string, object>();

                #line 259
                projectsList.Add("ALL", null);

                #line 261
                ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();
            
                #line 262
                PlayerProgressionComponent playerProg = pcCmp?.PlayerProgression;

                #line 263
                if (playerProg != null)
                {

                    foreach (PlayerProgressionComponent.ICarInfo carInfo in playerProg.CarInfos)
                    {
                        #line 268
                        if ((carInfo as PlayerProgressionComponent.CarInfo)?.IsUnlocked == false && !projectsList.Keys.Contains(carInfo.Data.ShortName.LocString()))
                        {
                            #line 270
                            projectsList.Add(carInfo.Data.ShortName.LocString(), carInfo as PlayerProgressionComponent.CarInfo);
                        }
                    }
                }
                #line 272
                return projectsList;
            }
        }

        #line default
        #line 274
        [VerbAttribute(ShowInContext = true)]

        public void UnlockCarProject(PlayerProgressionComponent.ICarInfo carInfo)
        {
            #line 276
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();
            
            #line 278
            // Unlocking goes through the progression of the component found in the world, not
            // necessarily this instance's.
            PlayerProgressionComponent playerProgress = pcCmp.PlayerProgression;

            if(carInfo != null)
            {
                #line 280
                playerProgress.DEBUG_UnlockCar(carInfo);
            }
            #line 283
            else
            {
                #line 285
                // Only cars not yet unlocked are passed to DEBUG_UnlockCar.
                playerProgress.CarInfos.Where(c => !c.IsUnlocked).ForEach(c => playerProgress.DEBUG_UnlockCar(c));
            }
        }

        #line 287
        [DebugAttribute("Profile")]

        public static void Remove_All_Obstructions()
        {
            #line 289
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();

            #line 290
            pcCmp?._RemoveAllObstruction();
            
        }

        #line default
        #line 292
        private void _RemoveAllObstruction()
        {
            #line 294
            // Non-obstruction buildings are filtered out by OfType.
            IEnumerable<ObstructionComponent> obstructions = 
            #line 294
            this.Map.GetBuildings(true).OfType<ObstructionComponent>();

            #line 296
            foreach (ObstructionComponent obst in obstructions)
            {

                #line 299
                // Each obstruction pays out its random reward first, is then flagged
                // IsBeingRemoved, and its GameObject is destroyed after that.
                Inventory.RandomDeposit(obst.Data.RandomRewardID, GameObject);
                
                #line 302
                obst.IsBeingRemoved = true;

                #line 304
                obst.GameObject.Destroy();
            }

            #line 307
            // The obstruction list is refreshed once, after all removals, and only when a
            // progression component exists.
            PlayerProgression?.UpdateObstructionList();
        }

        #line default
        #line 309
        [DebugAttribute("Profile")]

        #line 311
        public static void CompleteChapterRace([DebugMethodParam("Chapters")] string chapterId)
        {
            #line 312
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();
            
            #line 313
            pcCmp?.CompleteChapterTrophies(chapterId);
        }

        #line 316
        /// <summary>
        /// The list starts with "ALL" mapped to an empty string, followed by every chapter whose
        /// earned trophy count is below its potential. For example, 2 of 3 trophies lists the
        /// chapter, and 3 of 3 leaves it out. Chapters without progression are skipped.
        /// </summary>
        static Dictionary<string, object> Chapters
        {
            get
            {
                #line 319
                Dictionary<string, object> chapterList = new Dictionary<string, object>();

                #line 320
                chapterList.Add("ALL", "");

                #line 322
                ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();

                #line 323
                RacingProgression racingProgress = pcCmp?.RacingrProgression;

                #line 324
                if (racingProgress != null)
                {

                    foreach (RaceChapter rChapter in Game.Data.RaceChapters.Table)
                    {
                        #line 326
                        RaceChapter chapter = racingProgress.GetRaceChapter(rChapter.Id);

                        #line 329
                        RacingProgression.RaceChapterProg chapterProg = chapter != null ? racingProgress.GetRaceProgression(chapter) : null;

                        #line 333
                        if (chapterProg != null && chapterProg.GetTrophiesCnt() < chapter.PotentialTrophyCnt)
                        {
                            #line 335
                            chapterList.Add(chapter.Id, chapter.Id);
                        }
                    }
                }
                #line 337
                return chapterList;
            }
        }


        #line default
        #line 339
        [VerbAttribute(ShowInContext = true)]

        public void CompleteChapterTrophies(string chapterId)
        {
            #line 340
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();

            #line 342
            RacingProgression racingProgress = pcCmp?.RacingrProgression;

            // chapterId is passed through as chosen, including the empty string for "ALL", with
            // RaceTrophy.All as the trophy level.
            racingProgress.DEBUG_CompleteAllRace(chapterId, RacingProgression.RaceProg.RaceTrophy.All);
        }

        #line 346
        [DebugAttribute("Market")]

        public static void NPCBuyOffer()
        {
            #line 348
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();

            #line 349
            pcCmp?._NPCBuyOffer();
        }

        #line default
        #line 351
        [VerbAttribute(ShowInContext = false)]

        public void _NPCBuyOffer()
        {
            #line 353
            // Without a market component, nothing happens.
            MarketCmp?.CHEAT_NPCBuyOffer();
        }

        #line default
        #line 355
        [DebugAttribute("Market")]

        public static void RefreshNPCMarket()
        {
            #line 357
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();
            #line 359
            pcCmp?._RefreshNPCMarket();
        }

        #line default
        #line 361
        public void _RefreshNPCMarket()
        {
            #line 363
            MarketCmp?.DebugRefreshNPCMarket();
        }

        #line default
        #line 365
        [DebugAttribute("Market")]

        public static void RefreshNewspaper()
        {
            #line 367
            ProfileCheatComponent pcCmp = ProfileCheatComponent.WorldS.Root.FindComponent<ProfileCheatComponent>();
            #line 369
            pcCmp?._RefreshNewspaper();
        }

        #line default
        #line 371
        public void _RefreshNewspaper()
        {
            // The newspaper lives in a global component rather than on this component's
            // GameObject; when it is absent the refresh is skipped.
            World.GetGlobalComponent<NewspaperManager>()?.DEBUG_RefreshNewspaper();
        }

        #line 375
        static Dictionary<string, object> NewContentVersion
        {
            get
            {
                // Maps the display label to the version string, with "None" mapped to an empty
                // string. The empty string matches the default of ForceNewContentVersion.
                return new Dictionary<string, object>()
                {
                    { "None", ""},
                    { "1.1", "1.1.0"},
                    { "1.2", "1.2.0"},
                    { "1.3", "1.3.0"},
                    { "1.4", "1.4.0"}
                };
            }
        }

        [Choice("NewContentVersion")]
        [DebugAttribute("Profile")]

        #line 393
        public static string ForceNewContentVersion
        {
            get;
            set;
        } = String.Empty;
    }


}
#line default
