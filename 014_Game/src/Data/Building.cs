/*
 * Describes one placeable building row: its type, shop and level-up display, unlock rules, grid
 * and template settings, cost tables and token filters. IsUnlocked runs its checks in order: the
 * world's CRM list of disabled buildings, then a cached success, then the unlock token level, then
 * the count of a prerequisite building. When a check fails it raises a game error on the
 * requester. GetCostTable resolves CostTable against this row and the number already built, and
 * GetPlaceOnMapCost charges one owned Token instead when the player holds it. PickFilter draws one
 * of three weighted token filters from a seed.
 */
using Game.Components;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Data.Cars.Cells;
using Game.Data.Cells;
using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Data.Misc;
using Game.Data.Misc.Cells;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Game.Data
{
    [DebuggerDisplay("Building:{Id}")]
    public class Building : NamedData, IUnlockable, GenericElement<string>
    {
        /// <summary>
        /// IsProduction and ShowForLevelUp both branch on this kind, and UNKNOWN is what Type holds
        /// until data sets it.
        /// </summary>
        public enum EType
        {
            UNKNOWN,
            Canvas,
            Common,
            Transformer,
            Consumable,
            Container,
            Content,
            Atomic,
            Modular,
            TimedModular,
            Decoration,
            Event,
            Menu,
            Obstruction,
            Path,
            Progression,
            Shop,
            Storage,
            Upgrade,
            Goals,
            Garage,
            Harbour,
            CAR_CENTER,
            MINE,
            CASINO,
            Market,
        }

        /// <summary>
        /// Shared sentinel instance; BuildingStage uses it as the cache key for delays that do not
        /// depend on any building.
        /// </summary>
        public static readonly Building Empty = new Building();

        // General flags
        public string ID { get; set; } = string.Empty;
        /// <summary>
        /// Read-only alias of ID that satisfies GenericElement&lt;string&gt;.
        /// </summary>
        public string Id => ID;
        /// <summary>
        /// Defaults to Debug; IsDataScopeActive feeds this value to IsActiveDataScope.
        /// </summary>
        public BaseData.EDataScopeFlag DataScope { get; set; } = BaseData.EDataScopeFlag.Debug;
        public EType Type { get; set; } = EType.UNKNOWN;
        public TokenCell TokenID { get; set; }
        /// <summary>
        /// Null when TokenID is unset or resolves to nothing; GetPlaceOnMapCost spends this token
        /// when the player already owns one.
        /// </summary>
        public Token Token => TokenID?.Data;
        public CarMakeCell MakeID { get; set; }
        public CarMake CarMake => MakeID?.Data;
        public string MenuTypeID { get; set; } = string.Empty;
        public string SubMenuTypeID { get; set; } = string.Empty;
        public bool ShowInShop { get; set; } = true;
        public bool ShowInLevelUp { get; set; } = true;
        public bool DontShowInShopIfLocked { get; set; }
        public string ShopImagePath { get; set; } = string.Empty;
        public string DraggableShopImagePath { get; set; }
        public string SmallIcon { get; set; } = string.Empty;
        public TokenCell UnlockTokenID { get; set; }
        public Token UnlockToken => UnlockTokenID?.Data;
        /// <summary>
        /// Only checked when UnlockToken is set: the inventory must hold at least this many of that
        /// token, so the default of 1 means owning one is enough.
        /// </summary>
        public int UnlockLevel { get; set; } = 1;
        public BuildingCell UnlockBuildingID { get; set; }
        /// <summary>
        /// Prerequisite building; GetBuildingHierarchy also walks the chain of these links.
        /// </summary>
        public Building UnlockBuilding => UnlockBuildingID?.Data;
        public string UnlockProjectID { get; set; }
        public ErrorCell LockedErrorID { get; set; } = new ErrorCell("BUILDING_LOCKED");
        /// <summary>
        /// Falls back to Error.Empty when LockedErrorID is null or resolves to nothing, so callers
        /// building locked errors never get null.
        /// </summary>
        public Error LockedError => LockedErrorID?.Data ?? Error.Empty;

        /// <summary>
        /// Remembers a passed unlock check. The disabled-building path is the only place that sets
        /// it back to false.
        /// </summary>
        private bool _isUnlocked;

        // General Build Flags
        public int GridWidth { get; set; } = 2;
        public int GridDepth { get; set; } = 2;
        public bool DisablePreview { get; set; } = false;
        public bool CanBeRotated { get; set; } = false;
        public StringArrayCell Variants { get; set; }
        /// <summary>
        /// Zero when Variants is null, and HasVariants needs more than one entry, so a single
        /// listed variant does not count as having variants.
        /// </summary>
        public int NumVariants => Variants?.Count ?? 0;
        public bool HasVariants => NumVariants > 1;
        public bool BuildOnWater { get; set; }
        public bool NeedPower { get; set; } = false;
        public EmoteCell EmoteID { get; set; }
        public Emote Emote => EmoteID?.Data;
        public string TemplatePath { get; set; } = string.Empty;
        public string DerelictTemplatePath { get; set; } = string.Empty;
        public string ConstructionTemplatePath { get; set; } = string.Empty;
        public string VeilTemplatePath { get; set; } = string.Empty;
        public string SpawnVFXPath { get; set; } = string.Empty;
        public string DespawnVFXPath { get; set; } = string.Empty;
        public ToolCell ToolID { get; set; }
        public Tool Tool => ToolID?.Data;




        // Content
        public BuildingCell ContentBuildingID { get; set; }
        public Building ContentBuilding => ContentBuildingID?.Data;

        // Related Building Flags
        public int OrderInShop { get; set; }
        /// <summary>
        /// Holds unresolved cost expressions; GetCostTable is what turns them into amounts for a
        /// given world.
        /// </summary>
        public TokenTable CostTable { get; private set; } = new TokenTable();
        public int TokenFilterWeight1 { get; set; }
        public int TokenFilterWeight2 { get; set; }
        public int TokenFilterWeight3 { get; set; }
        public BuildingStageTable StageTable { get; set; } = new BuildingStageTable();
        public BuildingProgressionTable ProgressionTable { get; set; } = new BuildingProgressionTable();
        public TokenTable RelatedTokenTable { get; set; } = new TokenTable();
        public string MenuID { get; set; }
        public bool MenuIfVisiting { get; set; }
        public bool RoadDecoration { get; set; }
        public StorageTable StorageTable { get; set; }
        public string RandomRewardID { get; set; } = string.Empty;
        public BuildingCell UpgradingTargetID { get; set; }
        public Building UpgradingTarget => UpgradingTargetID?.Data;
        public UpgradeTable UpgradeTable { get; set; } = new UpgradeTable();
        public string AudioID { get; set; } = string.Empty;
        public EmoteCell HintEmoteID { get; set; } = new EmoteCell("default_hint");
        public Emote HintEmote => HintEmoteID?.Data;
        public int NumCycles { get; set; } = 1;
        public string OrderProgressionID { get; set; } = string.Empty;
        public bool Storable { get; set; }
        public string TokenFilter1 { get; set; } = string.Empty;
        public string TokenFilter2 { get; set; } = string.Empty;
        public string TokenFilter3 { get; set; } = string.Empty;
        public string ServiceFilter { get; set; } = string.Empty;
        public Upgrade.EType UpgradingType { get; set; } = Upgrade.EType.UNKNOWN;
        public int CashCost { get; set; }
        public int CashCostIncrement { get; set; }
        public int CashCostStepSize { get; set; } = 1;
        private CriticalValue<int> _timeToBuild = new CriticalValue<int>();
        /// <summary>
        /// Reads and writes go through the CriticalValue wrapper rather than a plain int field.
        /// </summary>
        public int TimeToBuild { get => _timeToBuild.GetValue(); set => _timeToBuild.SetValue(value); }
        public float UpgradeValue1 { get; set; }
        public float UpgradeValue2 { get; set; }
        public float UpgradeValue3 { get; set; }
        public int RewardAmount { get; set; }

        // Debug
        public string DebugTex3D { get; set; } = string.Empty;

        // Extra
        public bool IsDataScopeActive => IsActiveDataScope(DataScope);
        /// <summary>
        /// Fixed at false for every building.
        /// </summary>
        public bool IsConnecting => false;


        /// <summary>
        /// True only for Canvas, Common, Transformer, Consumable, Container and Content; every
        /// other type, UNKNOWN included, is not production.
        /// </summary>
        public bool IsProduction()
        {
            switch (Type)
            {
                case EType.Canvas:
                case EType.Common:
                case EType.Transformer:
                case EType.Consumable:
                case EType.Container:
                case EType.Content:
                    return true;
                default: break;
            }

            return false;
        }

        /// <summary>
        /// UNLOCK LOGIC:
        /// This function, along with the parameters in Building, is the front end for all checks related to building locks.
        /// If you want to add some more complex logic, add another check block
        /// </summary>
        public bool IsUnlocked(IInventory inventory, GameComponent requester = null)
        {
            // This check runs before the cache so that a building the CRM disables is reported
            // locked even after an earlier success, and it clears the cache. It applies only when
            // the inventory's World is a World and the CRM list contains this ID.
            if ((inventory?.World is World world ? GameExt.GetGameCRM(world) : null)?.DisabledBuildings?.Contains(ID) == true)
            {
                if (requester != null)
                    requester.RaiseGameError(SimpleCompleteGameError.MaintenanceFeature);

                _isUnlocked = false;
                return false;
            }

            // Allow us to cache for buildings with constant unlock criteria
            // Exclude edit mode in-case the inventory isnt properly setup
            if (_isUnlocked && MainLoop.IsStandalone)
                return true;

            // A null inventory without a cached standalone success is locked, and no error is
            // raised.
            if (inventory == null)
                return false;

            // Check if block unlock token is at the correct level
            if (UnlockToken != null && inventory.GetToken(UnlockToken) < UnlockLevel)
            {
                // Example: UnlockLevel 3 while the inventory holds 2 of UnlockToken returns false.
                // A failure here or below leaves _isUnlocked unchanged.
                requester?.RaiseGameError(new LockedFeatureGameError(UnlockLevel, UnlockToken, Name, LockedError));
                return false;
            }

            // Check if we have enough of some other building
            if (UnlockBuilding != null && BuildingComponent.GetNumberOfBuildings(UnlockBuilding, inventory.World) <= 0)
            {
                // Passes only if at least one UnlockBuilding already exists in the inventory's
                // world.
                requester?.RaiseGameError(new LockedByBuildingFeatureGameError(UnlockBuilding, Name, LockedError));
                return false;
            }

            // The assignment both caches the success and yields true.
            return _isUnlocked = true; // Everything passed!
        }

        /// <summary>
        /// Lazily yields this building and then each UnlockBuilding in turn. The loop stops only on
        /// a null link, so the chain must end in a building with no prerequisite.
        /// </summary>
        public IEnumerable<Building> GetBuildingHierarchy()
        {
            var tempBuilding = this;
            while (tempBuilding != null)
            {
                yield return tempBuilding;
                tempBuilding = tempBuilding.UnlockBuilding;
            }
        }

        /// <summary>
        /// Variant 0 falls back to TemplatePath when there are no variants.
        /// </summary>
        public string GetDefaultTemplatePath() => GetVariantTemplatePath(0);

        public string GetVariantTemplatePath(int index)
        {
            // Any out-of-range index, including any index when Variants is null, returns the plain
            // TemplatePath.
            if (index < 0 || index >= NumVariants)
                return TemplatePath;

            // A bit hacky, but still better than creating another variable or set of Cells just for the variants
            var templateDir = Path.GetDirectoryName(TemplatePath).Replace("\\", "/");
            // Drops the last directory, so variant names are relative to the grandparent folder.
            // Example: TemplatePath "a/b/c/x" gives directory "a/b/c", trimmed to "a/b", and the
            // result is "a/b/" plus the variant name.
            templateDir = templateDir.Substr(0, templateDir.LastIndexOf("/"));
            return $"{templateDir}/{Variants[index]}";
        }

        public ITokenTable GetCostTable(World w, bool buildingPreviewExists = false)
        {
            int numExisting = BuildingComponent.GetNumberOfBuildings(this, w);
            var c = new ContextualValue();
            c.PushContext("Data", this);
            // A preview already placed in the world is counted by GetNumberOfBuildings, so it is
            // subtracted. Example: 3 counted with a preview gives Count 2.
            c.PushContext("Count", buildingPreviewExists ? numExisting - 1 : numExisting);
            // The cost expressions are evaluated with "Data" bound to this building and "Count"
            // bound to the number built.
            return new ResolvedTokenTable(CostTable, c);
        }

        public ITokenTable GetPlaceOnMapCost(World w, InventoryComponent inventory, bool buildingPreviewExists = false)
        {
            // Owning at least one of this building's token means placing it costs exactly one of
            // that token instead of the cost table.
            if (inventory.GetToken(Token) > 0)
                return new BaseTokenTable(Token, 1);

            return GetCostTable(w, buildingPreviewExists);
        }

        public bool ShowForLevelUp()
        {
            // Only Content and Obstruction are hidden; the ShowInLevelUp property is not read
            // here.
            switch (Type)
            {
                case EType.Content:
                case EType.Obstruction:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Always yields the three slots in order, including empty filter names; GetFilters does
        /// the screening.
        /// </summary>
        private IEnumerable<(string, int)> _IterTokenFilters()
        {
            yield return (TokenFilter1, TokenFilterWeight1);
            yield return (TokenFilter2, TokenFilterWeight2);
            yield return (TokenFilter3, TokenFilterWeight3);
        }

        /// <summary>
        /// Drops filters with negative weight. `!= false` lets every filter through when the
        /// predicate is null.
        /// </summary>
        public IEnumerable<(string token, int weight)> GetFilters(Predicate<string> predicate = null) =>
            _IterTokenFilters().Where(f => f.Item2 >= 0 && predicate?.Invoke(f.Item1) != false);

        /// <summary>
        /// The same seed and the same filters always give the same pick, because a new Random is
        /// seeded on every call.
        /// </summary>
        public string PickFilter(int seed, Predicate<string> predicate = null)
        {
            var filters = GetFilters(predicate).ToList();
            int totalWeights = filters.Sum(f => f.weight);

            if (totalWeights > 0)
            {
                var random = new Random(seed);
                // Example: weights 5, 0 and 3 give a total of 8. A roll of 6 skips the first (6
                // minus 5 leaves 1), skips the zero weight, and lands on the third because 1 is
                // less than 3. A zero-weight filter is never chosen here.
                int roll = random.Next(totalWeights);

                for (int i = 0, count = filters.Count; i < count; ++i)
                {
                    var (token, weight) = filters[i];
                    weight = weight < 0 ? 0 : weight;
                    if (roll < weight)
                        return token;

                    roll -= weight;
                }
            }
            else if (filters.Count > 0)
            {
                // When the filters that remain all have weight 0, the pick is uniform among them.
                var random = new Random(seed);
                int choice = random.Next(filters.Count);
                return filters[choice].token;
            }

            // No filter passed GetFilters, or the list was empty.
            return string.Empty;
        }
    }
}
