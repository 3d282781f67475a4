/*
 * Ties a building component to its building data by id, and keeps per-world counters of how many
 * buildings of each id are active and on the map. Changing BuildingID goes through _OnDataChange.
 * That method takes the component off its map and counters, swaps the id and clears the cached
 * data, then registers again; Data then resolves lazily from the new id. The token queries filter
 * the data's related tokens by the running mini-game event, the player's level or filter types.
 * They feed the editor choice lists and the action menus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.Components.Map;
using Game.Data;
using Game.Data.Generic;
using Game.Data.Generic.Extensions;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Data.Extensions;

namespace Game.Components.Gameplay.Buildings.Generic
{
    public partial class BuildingComponent
    {
        #region Fields
        /// <summary>
        /// Returned by GetMaximumNumberOfBuildings when the progression data gives no positive cap.
        /// </summary>
        public const int UNLIMITED_NUMBER_OF_INSTANCES = 9999;
        #region Captioning

        /// <summary>
        /// Setting the same id does nothing; a different id runs the full data change.
        /// </summary>
        [Browsable(true)]
        [Category("002.Building Data")]
        [Choice("Building_Choices")]
        public string BuildingID { get { return _buildingId; } set { if (_buildingId != value) _OnDataChange(value); } }

        #endregion

        private Building.EType _buildingType = Building.EType.UNKNOWN;
        private string _buildingId = string.Empty;

        private GameData<Building> _building = null;
        private string _activeCountId = null;
        #endregion

        #region Public methods

        /// <summary>
        /// Cached on first read. _OnDataChange sets _building to null so the next read resolves the
        /// new id.
        /// </summary>
        public Building Data => (_building ?? (_building = _buildingId.ToBuildingData()))?.Data;
        #endregion

        #region Captioning

        [TemplateIgnore(true)]
        public Dictionary<string, string> Building_Choices
        {
            get
            {
                // A subclass constructed with a building type lists only buildings of that type,
                // keyed 'Index.Name' and preceded by an empty entry. UNKNOWN uses the full list
                // with an empty entry.
                if (_buildingType != Building.EType.UNKNOWN)
                {
                    return new Dictionary<string, string> { { string.Empty, string.Empty } }
                    .Union(Game.Data.Buildings.Table.Where(b => b.Type == _buildingType)
                                          .ToDictionary(b => $"{b.Index}.{b.Name}"
                                                      , b => b.Id))
                                          .ToDictionary(p => p.Key, p => p.Value);
                }
                return Game.Data.Buildings.ChoicesWithEmpty;
            }
        }


        [TemplateIgnore(true)]
        public Dictionary<string, string> Token_Choices
        {
            get
            {
                    return new Dictionary<string, string> { { string.Empty, string.Empty } }
                    .Concat(GetRelatedTokens().ToDictionary(t => $"{t.Index}.{t.Name}"
                                                         , t => t.Id))
                    .ToDictionary(p => p.Key, p => p.Value);
            }
        }
        #endregion

        #region Building tokens

        /// <summary>
        /// Subclasses can replace the token set; the unlock, upcoming and choice queries all go
        /// through this.
        /// </summary>
        public virtual IEnumerable<Token> GetRelatedTokens() => GetDefaultRelatedTokens();
        /// <summary>
        /// Only tokens locked by level are removed; tokens in other lock states still pass.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Token> GetUnlockedRelatedTokens()
        {
            var inventory = Inventory;
            var progression = PlayerProgression;
            return GetRelatedTokens()
                .Where(t => t.LockState(inventory, progression) != ELockState.LockedByLevel);
        }

        protected System.Collections.Generic.IEnumerable<Token> GetDefaultRelatedTokens()
        {
            // Tokens tagged with no event are kept; tokens tagged with an event are kept only
            // while that event runs. The result is ordered by unlock level, then index, and is
            // empty when there is no data.
            var eventType = Game.Data.MiniGameEvents.Calendar.Get(World)?.CurrentMiniGameEvent?.Type ?? Game.Data.MiniGameEvents.EEventType.UNKNOWN;
            return Data?.RelatedTokenTable?
                       .Select(e => e.Token)
                       .Where(t => t != null)
                       .Where(t => t.EventType == Game.Data.MiniGameEvents.EEventType.UNKNOWN || t.EventType == eventType)
                       .OrderBy(t => t.UnlockLevel)
                       .ThenBy(t => t.Index) ?? Enumerable.Empty<Token>();
        }
        /// <summary>
        /// Both filters run lazily, token by token, so the second compares against the lowest
        /// unlock level seen so far. With the ascending order of the default token list, this
        /// yields exactly the tokens of the next unlock level. Example: at player level 5 with
        /// tokens at levels 3, 7, 7 and 9, the result is the two level-7 tokens; 9 fails because
        /// nextLevel is already 7. Only tokens unlocked by the primary level token count.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Token> GetUpcomingRelatedTokens()
        {
            var playerLevel = Player.Level;
            int nextLevel = int.MaxValue;
            return GetRelatedTokens().Where(t => { 
                if (t.UnlockToken.Equals( Token.PrimaryLevelToken ) && t.UnlockLevel > playerLevel) 
                { 
                    nextLevel = Math.Min( nextLevel, t.UnlockLevel ); 
                    return true; 
                } 
                else return false; 
            })
                .Where(t => t.UnlockLevel == nextLevel); 
        }

        /// <summary>
        /// No filter gives an empty result, not every token of the level.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Token> GetFilteredTokens(int level, Token.EFilterType filter = Token.EFilterType.None)
        {
            if (filter != Token.EFilterType.None)
            {
                return Tokens.GetTokensForLevel(level, (Token t) => t.FilterTypes.Any((f) => (f == filter)));
            }
            return Enumerable.Empty<Token>();
        }
        /// <summary>
        /// Results are concatenated per filter, so a token matching two filters appears twice. An
        /// empty filter list falls back to the no-filter overload and returns empty.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Token> GetFilteredTokens(int level, System.Collections.Generic.IEnumerable<Token.EFilterType> filters)
        {
            if (filters.Any())
            {
                return filters.SelectMany((t) => GetFilteredTokens(level, t));
            }
            return GetFilteredTokens(level);
        }
        /// <summary>
        /// The predicate given to PickFilter parses each candidate filter string, caches its types
        /// and matching tokens, and accepts it only if some token matches. The returned string is
        /// then looked up in those caches, and a string the predicate never evaluated yields false
        /// with empty outputs.
        /// </summary>
        public bool PickFilteredTokens(int level, int seed, out System.Collections.Generic.IEnumerable<Token.EFilterType> filters, out System.Collections.Generic.IEnumerable<Token> tokens)
        {
            var dictTokens = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<Token>>();
            var dictTypes = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<Token.EFilterType>>();
            string filter = Data.PickFilter(seed, (string filterStr) =>
            {
                var types = Token.ParseFilterTypes(filterStr);
                var targetTokens = GetFilteredTokens(level, types);
                dictTokens[filterStr] = targetTokens;
                dictTypes[filterStr] = types;
                return targetTokens.Count() > 0;
            });
            if (dictTokens.ContainsKey(filter))
            {
                filters = dictTypes[filter];
                tokens = dictTokens[filter];
                return true;
            }
            else
            {
                filters = Enumerable.Empty<Token.EFilterType>();
                tokens = Enumerable.Empty<Token>();
                return false;
            }
        }

        #endregion

        #region Non-publics


        /// <summary>
        /// Passing this as the second argument lets the data report why the building is locked;
        /// null checks without reporting.
        /// </summary>
        private bool _IsUnlocked(bool raiseError) {
            return raiseError
                ? (Data?.IsUnlocked(PlayerInventory, this) ?? false)
                : (Data?.IsUnlocked(PlayerInventory, null) ?? false);
        }

        #region Building Count
        /// <summary>
        /// Counters are kept per world through SafeStatic.Get(world).
        /// </summary>
        private static readonly SafeStatic<BuildingCountInfo> s_buildingCountInfo = new SafeStatic<BuildingCountInfo>();

        /// <summary>
        /// Read-only lookup: returns null for a null or unknown id instead of creating a counter.
        /// </summary>
        private static BuildingCount _GetCount(string id, Ixtarex.Engine.World world)
        {
            if (id != null)
            {
                var map = s_buildingCountInfo.Get(world);
                if (map.counters.TryGetValue(id, out var c))
                {
                    return c;
                }
            }
            return null;
        }
        private BuildingCount _GetOrAddCount(string id) => _GetOrAddCount(id, this.World);
        private static BuildingCount _GetOrAddCount(string id, Ixtarex.Engine.World world)
        {
            var map = s_buildingCountInfo.Get(world);
            if (!map.counters.TryGetValue(id, out var c))
            {
                map.counters[id] = c = new BuildingCount();
            }
            return c;
        }
        private static void _ResetBuildingCounters(Ixtarex.Engine.World w)
        {
            s_buildingCountInfo.Get(w)?.counters.Clear();
        }

        /// <summary>
        /// Decrements first, so a building is counted at most once, then counts it under its data
        /// id. _activeCountId remembers which counter was raised, so a later decrement hits the
        /// same counter even after the id changes; a null id means the building is not counted.
        /// forced bypasses the Active check.
        /// </summary>
        private void _IncrementActiveCount(bool forced = false)
        {
            if (Active | forced)
            {
                _DecrementActiveCount(forced);
                if (_activeCountId == null)
                {
                    _activeCountId = Data?.Id ?? string.Empty;
                    var c = _GetOrAddCount(_activeCountId);
                    ++c.activeCount;
                }
            }
        }
        private void _DecrementActiveCount(bool forced = false)
        {
            if (Active | forced)
            {
                if (_activeCountId != null)
                {
                    var c = _GetOrAddCount(_activeCountId);
                    _activeCountId = null;
                    --c.activeCount;
                }
            }
        }
        /// <summary>
        /// onMapCount is keyed by _buildingId, and the new count becomes the tutorial index: the
        /// third building of an id placed on the map gets index 3.
        /// </summary>
        private void _IncrementMapCount(bool forced = false)
        {
            if (_map != null | forced)
            {
                var c = _GetOrAddCount(_buildingId);
                ++c.onMapCount;
                TutorialBuildingIndex = c.onMapCount;
            }
        }
        /// <summary>
        /// TutorialBuildingIndex ignores null, so the stored index stays as it was; SetMapOwner
        /// sets it to 0 after removal.
        /// </summary>
        private void _DecrementMapCount(bool forced = false)
        {
            if (_map != null | forced)
            {
                var c = _GetOrAddCount(_buildingId);
                --c.onMapCount;
                TutorialBuildingIndex = null;
            }
        }
        /// <summary>
        /// Once created, or when forced, the building is removed from its map and uncounted,
        /// switched to the new id, then added back at its current world position and snapped to the
        /// area position the map gave it. Slaves are not added back. OnDataChanged then
        /// reinitialises stages, upgrades and power. Before creation only the counters move, and
        /// only when the id really changes.
        /// </summary>
        private void _OnDataChange(string newBuildingId, bool forced = false, bool checkPlayableArea = true)
        {
            if (Created | forced)
            {
                _map?.RemoveBuilding(this, false);
                _DecrementActiveCount(false);
                _DecrementMapCount(false);

                _map = null;
                _buildingId = newBuildingId;
                _building = null;

                _IncrementActiveCount(false);
                if (!IsSlave)
                {
                    if (Map?.AddBuilding(this, GameObject.WorldPosition, freeOperation: true, checkPlayableArea: checkPlayableArea) ?? false)
                    {
                        _map = Map;
                        GameObject.WorldPosition = Position;
                    }
                }

                OnDataChanged();
            }
            else if (_buildingId != newBuildingId)
            {
                _DecrementActiveCount(false);
                _DecrementMapCount(false);

                _buildingId = newBuildingId;
                _building = null;

                _IncrementActiveCount(false);
                _IncrementMapCount(false);
            }
        }
        #endregion

        #endregion
    }
}
