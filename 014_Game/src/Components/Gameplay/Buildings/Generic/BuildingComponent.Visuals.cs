/*
 * Visual and feedback side of a building: boost event queries, sounds, emotes, sibling navigation,
 * spawn and despawn effects, produced-token spawners, pickup slots and the bubble shown above the
 * building. Pickup slots are gathered once from enabled objects and chained so each slot knows the
 * next one. UpdatePickableTokens lays VisualTokens into them, either from the first slot or
 * rotating from a start index. Bubbles are kept one per type in a priority array, and _SetBubble
 * hands the highest-priority non-null one to the BubbleManager. Emotes requested before the emote
 * manager exists are queued and broadcast once it loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.Components.Gameplay.Buildings.Utils;
using Game.Components.Gameplay.Emotes;
using Game.Components.Graphics;
using Game.Data;
using Game.Data.SemEvents;
using Game.UI;
using Ixtarex.Util;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Components.Graphics._2D;
using Game.Components.Audio;
using Ixtarex.Logs;
using Game.Components.Graphics.VFX;
using static Game.Utils.Extensions.GameExt;

namespace Game.Components.Gameplay.Buildings.Generic
{
    public partial class BuildingComponent
    {
        #region Fields

        public enum EPickupTransition { OffsetVisual, OffsetIndex }

        #endregion

        #region Public Methods

        /// <summary>
        /// Active boost events from GetGameTLE that target this building's data; empty when
        /// GetGameTLE gives null.
        /// </summary>
        public IEnumerable<IBoostSemEvent> GetTleBoostEvents()
        {
            return World.GetGameTLE()?.ActiveBoostEvents.Where(e => e.Data.IsTargetting(Data)) ?? Enumerable.Empty<IBoostSemEvent>();
        }
        public IEnumerable<IBoostSemEvent> GetTleBoostEvents(Game.Data.Events.BoostEvent.EType type)
        {
            return World.GetGameTLE()?.ActiveBoostEvents.Where(e => (e.Data.Type == type && e.Data.IsTargetting(Data))) ?? Enumerable.Empty<IBoostSemEvent>();
        }
        public enum ETokenBoostCheck { TokenOnly, TokenOrBuilding, TokenAndBuilding }
        /// <summary>
        /// The check chooses whether a boost must target the token, either the token or the
        /// building, or both.
        /// </summary>
        public IEnumerable<IBoostSemEvent> GetTleBoostEventsFor(Token token, ETokenBoostCheck check)
        {
            var tle = World.GetGameTLE();
            if (tle == null)
                return Enumerable.Empty<IBoostSemEvent>();
            switch (check)
            {
                case ETokenBoostCheck.TokenOnly:
                    return tle.ActiveBoostEvents.Where(e => e.Data.IsTargetting(token));
                case ETokenBoostCheck.TokenOrBuilding:
                    return tle.ActiveBoostEvents.Where(e => e.Data.IsTargetting(token) || e.Data.IsTargetting(Data));
                case ETokenBoostCheck.TokenAndBuilding:
                    return tle.ActiveBoostEvents.Where(e => e.Data.IsTargetting(token) && e.Data.IsTargetting(Data));
            }
            return Enumerable.Empty<IBoostSemEvent>();
        }
        public IEnumerable<IBoostSemEvent> GetTleBoostEventsFor(Token token, ETokenBoostCheck check, Game.Data.Events.BoostEvent.EType type)
            => GetTleBoostEventsFor(token, check).Where(e => e.Data.Type == type);

        protected void PlaySound(AudioManager.SoundSituation situation, bool isInit = false)
        {
            var audioManager = World.GetAudioMgr();
            audioManager?.PlayBuildingSound(this, situation, isInit);
        }

        /// <summary>
        /// Goes through the global audio actor of GameDll.World rather than this building's world.
        /// </summary>
        protected void PlayGlobalSound(string actionLabel)
        {
            var globalAudioCmp = GameDll.World.GetGlobalComponent<Ixtarex.VSS.AudioGlobalActorComponent>();
            globalAudioCmp?.StartAction(actionLabel);
        }
        /// <summary>
        /// Also drops emotes still queued for a manager that has not loaded.
        /// </summary>
        protected void ShutAllEmotes()
        {
            EmoteManagerComponent.SafeLoader.Client?.StopAllBroadcastsOf(this);
            _pendingEmotes = null;
        }
        protected void ShutEmote(Emote emote)
        {
            EmoteManagerComponent.SafeLoader.Client?.StopBroadcastsOf(this, emote);
            _pendingEmotes?.RemoveWhere(pe => pe.Emote == emote);
        }
        /// <summary>
        /// Previews do not emote. Without a loaded manager the emote is queued, and the first item
        /// queued registers a single load callback that broadcasts the whole queue and clears it.
        /// Entries hold the args array by reference, so equal args in different arrays are queued
        /// twice.
        /// </summary>
        protected void BroadcastEmote(Emote emote, params string[] messageArgs)
        {
            if (emote != null && !IsPreview)
            {
                var mgr = EmoteManagerComponent.SafeLoader.Client;
                if (mgr != null)
                {
                    mgr.Broadcast(this, emote, messageArgs);
                }
                else
                {
                    _pendingEmotes = _pendingEmotes ?? new HashSet<(Emote, string[])>();
                    if (_pendingEmotes.Add((emote, messageArgs)) && _pendingEmotes.Count == 1)
                    {
                        EmoteManagerComponent.SafeLoader.OnClientLoad(this, (loadedMgr) =>
                        {
                            if (_pendingEmotes != null)
                            {
                                foreach (var pendingEmote in _pendingEmotes)
                                {
                                    loadedMgr.Broadcast(this, pendingEmote.Emote, pendingEmote.Args);
                                }
                                _pendingEmotes = null;
                            }
                        });
                    }
                }
            }
        }

        #endregion

        #region Visuals

        protected enum EResetSiblingsHint { UNKNOWN, Additive, Subtractive, Ordering }

        /// <summary>
        /// Navigate to previous sibling
        /// </summary>
        public BuildingComponent GetPreviousSibling()
        {
            List<BuildingComponent> cachedSiblings = _CacheSiblings();
            // Returns this building when it is alone or not in its own list (index -1); otherwise
            // it wraps from the first sibling to the last.
            if (cachedSiblings.Count <= 1 || _siblingIdx < 0 || _siblingIdx >= cachedSiblings.Count)
            {
                return this;
            }
            else
            {
                return (_siblingIdx.Value == 0) ? cachedSiblings[cachedSiblings.Count - 1] : cachedSiblings[_siblingIdx.Value - 1];
            }
        }
        /// <summary>
        /// Navigate to next sibling
        /// </summary>
        public BuildingComponent GetNextSibling()
        {
            List<BuildingComponent> cachedSiblings = _CacheSiblings();
            // Wraps from the last sibling to the first.
            if (cachedSiblings.Count <= 1 || _siblingIdx < 0 || _siblingIdx >= cachedSiblings.Count)
            {
                return this;
            }
            else
            {
                return (_siblingIdx == cachedSiblings.Count - 1) ? cachedSiblings[0] : cachedSiblings[_siblingIdx.Value + 1];
            }
        }

        #endregion Visuals

        #region Spawned VFX

        /// <summary>
        /// The effect plays on the object and is set ready for reuse when done.
        /// </summary>
        private void _SpawnVFX()
        {
            if (!string.IsNullOrEmpty(Data.SpawnVFXPath))
            {
                var vfxManager = World.GetVfxMgr();
                vfxManager?.SpawnVFXOnObject(GameObject, Data.SpawnVFXPath, loop: false, destroyOption: VFXManager.Vfx.vfxDestroyOption.SetToReadyForReUse, options: CreateOptions.IncludeHidden);
            }
        }

        /// <summary>
        /// Played at the world position rather than on the object, since _ChangeStage destroys the
        /// object right after.
        /// </summary>
        private void _DespawnVFX()
        {
            if (!string.IsNullOrEmpty(Data.DespawnVFXPath))
            {
                var vfxManager = World.GetVfxMgr();
                vfxManager?.SpawnVFXAtPosition(GameObject.WorldPosition, Data.DespawnVFXPath, loop: false, destroyOption: VFXManager.Vfx.vfxDestroyOption.SetToReadyForReUse, options: CreateOptions.IncludeHidden);
            }
        }

        #endregion

        #region Produced Tokens

        private List<ProducedTokenSpawner> _producedTokenSpawners = null;
        /// <summary>
        /// Gathered once and kept until _DtorVisuals clears the cache.
        /// </summary>
        private List<ProducedTokenSpawner> _GetProducedTokenSpawners()
        {
            return _producedTokenSpawners ?? (_producedTokenSpawners = GameObject.FindComponents<ProducedTokenSpawner>(FindDirection.Leaf).ToList());
        }
        private void _SetProducedTokenSpawnersVisibility(bool visible) => _GetProducedTokenSpawners().ForEach(s => s.Enabled = visible);

        /// <summary>
        /// Only the first spawner shows the produced token; EndSpawnedProducedToken clears it
        /// whichever token is passed.
        /// </summary>
        protected void StartSpawnedProducedToken(Token t)
        {
            if (_GetProducedTokenSpawners().Count < 1)
                return;

            _GetProducedTokenSpawners().First().SetToken(t);
        }
        protected void EndSpawnedProducedToken(Token t)
        {
            if (_GetProducedTokenSpawners().Count < 1)
                return;

            _GetProducedTokenSpawners().First().SetToken(null);
        }

        #endregion

        #region Pickups

        private List<PickableTokenSlots> _pickupSlots = null;
        /// <summary>
        /// Rebuilt while empty, so a building whose slots were not yet enabled tries again on the
        /// next call. GetHook is called first so the slots hook is cached, and rotated if needed.
        /// Slots are numbered in walk order and each points TransitionFrom at the next: with slots
        /// A, B, C, A takes B, B takes C, and C keeps its own value.
        /// </summary>
        private List<PickableTokenSlots> _GetPickupSlots()
        {
            if (_pickupSlots == null || _pickupSlots.Count == 0)
            {
                GetHook(PICKUP_SLOTS_PATH);

                _pickupSlots = GameObject.EnumerateRecursively(o => !o.EditorOnly && o.Enabled).Select(o => o.GetComponent<PickableTokenSlots>()).Where(c => c != null && c.Enabled).ToList();
                for (int ii = 0, count = _pickupSlots.Count; ii < count; ++ii)
                {
                    var slot = _pickupSlots[ii];
                    slot.Index = ii;
                    if (ii < count - 1)
                    {
                        slot.TransitionFrom = _pickupSlots[ii + 1];
                    }
                }
            }
            return _pickupSlots;
        }
        private void _SetPickupSlotsVibility(bool visible) => _GetPickupSlots().ForEach(s => s.Enabled = visible);


        /// <summary>
        /// Only for the player's own buildings that have been added. It returns when as many slots
        /// are taken as there are visual tokens. OffsetIndex prefers the first free slot at or
        /// after the start index, then any free slot. The slot at the start index is highlighted.
        /// </summary>
        protected virtual void AddPickableToken(Token t)
        {
            if (t != null && !VisitedPlayer && GetStatus(StatusFlags.Added))
            {
                var slots = _GetPickupSlots();
                var numTakenSlots = slots.Count(s => s.IsTaken);
                var numItems = VisualTokens.Count();

                if (numItems == numTakenSlots)
                    return;

                if (slots.Count > 0)
                {
                    PickableTokenSlots slot = null;
                    if (PickupVisualType == EPickupTransition.OffsetIndex)
                    {
                        slot = slots.FirstOrDefault(s => (!s.IsTaken && s.Index >= _pickupStartIndex));
                    }
                    if (slot == null)
                    {
                        slot = slots.FirstOrDefault(s => (!s.IsTaken));
                    }
                    if (slot != null)
                    {
                        slot.SetToken(t, setHighlight: slot.Index == _pickupStartIndex);
                    }
                }
            }
        }
        /// <summary>
        /// With OffsetIndex the start index moves one slot on, wrapping to 0 past the last slot;
        /// the slots are then refilled.
        /// </summary>
        protected void RemovePickableToken(Token t)
        {
            if (!VisitedPlayer)
            {
                if (PickupVisualType == EPickupTransition.OffsetIndex)
                {
                    var slots = _GetPickupSlots();
                    if (slots.Count > 0)
                    {
                        ++_pickupStartIndex;
                        if (_pickupStartIndex >= slots.Count)
                        {
                            _pickupStartIndex = 0;
                        }
                    }
                }

                UpdatePickableTokens();
            }
        }
        /// <summary>
        /// Does nothing unless the item list changed since the last fill.
        /// </summary>
        protected void UpdatePickableTokens()
        {
            if (!VisitedPlayer && IsReady)
            {
                var slots = _GetPickupSlots();
                if (slots.Count > 0)
                {
                    var items = VisualTokens.ToList();
                    if (Enumerable.SequenceEqual(items, _lastPickupItems))
                        return;
                    _lastPickupItems = items;

                    // OffsetIndex fills from the start index to the end, then wraps to the front.
                    // Example: with 4 slots, start index 2 and items a, b, c, slot 2 gets a
                    // (highlighted), slot 3 gets b, slot 0 gets c and slot 1 is empty.
                    if (PickupVisualType == EPickupTransition.OffsetIndex)
                    {
                        int itemIndex = 0, itemCount = items.Count;
                        for (int ii = _pickupStartIndex, slotCount = slots.Count; ii < slotCount; ++ii, ++itemIndex)
                        {
                            slots[ii].SetToken(itemIndex < itemCount ? items[itemIndex] : null, setHighlight: (ii == _pickupStartIndex));
                        }
                        for (int ii = 0; ii < _pickupStartIndex; ++ii, ++itemIndex)
                        {
                            slots[ii].SetToken(itemIndex < itemCount ? items[itemIndex] : null, setHighlight: false);
                        }
                    }
                    else
                    {
                        // OffsetVisual empties the slots past the item count, then fills from slot
                        // 0 and highlights the first. Items beyond the slot count are not shown.
                        for (int ii = items.Count, slotCount = slots.Count; ii < slotCount; ++ii)
                        {
                            slots[ii].SetToken(null, setHighlight: false);
                        }

                        var count = Math.Min(items.Count, slots.Count);
                        for (int ii = 0; ii < count; ++ii)
                        {
                            var slot = slots[ii];
                            var item = items[ii];
                            slot.SetToken(item, true, (ii == 0));
                        }
                    }
                }
            }
        }

        #endregion

        #region Bubbles

        public delegate void BubbleHandler(GameObject anchor, Vector3 offset);

        /// <summary>
        /// Offset from the building's object at which its bubbles and billboards stand.
        /// </summary>
        public float BubbleOffsetX { get; set; }
        public float BubbleOffsetY { get; set; }
        public float BubbleOffsetZ { get; set; }
        public delegate void NoBubbleHandler(GameObject anchor);

        //Shared with subclasses. Keep in sync.
        protected enum EBubbleType
        {
            PowerOff, NotProducing, NewItemAvail, RewardsAvail, UpgradesAvail, OrderCollectAvailable, ActionsAvail, CarUnlockAvail, CarUpgradeAvail, CarRankUpAvail, RacingAvailable, CanRace, TokenList, AdsAvailable, COUNT, NONE
        }

        public void ShowInfoBubble(bool show, string templatePath)
        {
            if (show)
            {
                ShowInfoBubble(templatePath);
            }
            else
            {
                HideInfoBubble();
            }
        }
        /// <summary>
        /// Blank paths and the template already shown are ignored, and visiting players see no info
        /// bubble. The previous bubble is removed before the template is added under the info
        /// bubble hook. _latestInfoBubble records the path even if the hook or sprite is missing.
        /// </summary>
        public void ShowInfoBubble(string templatePath)
        {
            if (string.IsNullOrWhiteSpace(templatePath) || templatePath == _latestInfoBubble)
                return;

            if (!VisitedPlayer)
            {
                HideInfoBubble();

                var template = TObject.FromFile(templatePath);
                if (template != null)
                {
                    var go = InfoBubbleObject?.AddGameObject(template);
                    var sprite = go?.FindComponent<SpriteBaseComponent>(FindDirection.Leaf);
                    _latestInfoBubble = templatePath;

                    sprite?.ResetVisual();
                }
            }
        }
        /// <summary>
        /// Removes every child of the hook, not only the last bubble.
        /// </summary>
        public void HideInfoBubble()
        {
            InfoBubbleObject?.DestroyAllChildren();
            _latestInfoBubble = null;
        }

        /// <summary>
        /// Clears every type without forcing; the last clear hides the bubble shown.
        /// </summary>
        private void _HideAllBubbles()
        {
            if (!VisitedPlayer)
            {
                for (int ii = 0, count = (int)EBubbleType.COUNT; ii < count; ++ii)
                    _SetBubble((EBubbleType)ii, null, false);
            }
        }

        /// <summary>
        /// Stores the bubble for its type and decides which is shown; lower enum values win. If the
        /// type is the one shown and the bubble is non-null, it is just replaced. If the type's
        /// value is at most the shown one's, the array is rescanned from the top and the first
        /// non-null bubble is shown, or nothing when all are empty. Other changes are only stored.
        /// Example: NotProducing shown and PowerOff set makes the scan pick PowerOff; clearing
        /// PowerOff brings NotProducing back.
        /// </summary>
        private void _SetBubble(EBubbleType type, Bubble bubble, bool forced = false)
        {
            if (!VisitedPlayer)
            {
                if (_bubbles[(int)type] != bubble || forced)
                {
                    _bubbles[(int)type] = bubble;

                    if (type == _activeBubble && bubble != null)
                    {
                        BubbleManager.SetBubble(this, bubble);
                    }
                    else if (type <= _activeBubble)
                    {
                        for (int ii = 0, count = (int)EBubbleType.COUNT; ii < count; ++ii)
                        {
                            var cur = _bubbles[ii];
                            if (cur != null)
                            {
                                BubbleManager.SetBubble(this, _bubbles[ii]);
                                _activeBubble = (EBubbleType)ii;
                                return;
                            }
                        }

                        if (_activeBubble != EBubbleType.NONE)
                        {
                            BubbleManager.SetBubble(this, null);
                            _activeBubble = EBubbleType.NONE;
                        }
                    }
                }
            }
        }
        protected bool HasBubble() => _activeBubble != EBubbleType.NONE;
        protected bool HasBubble(EBubbleType type) => _bubbles[(int)type] != null;

        /// <summary>
        /// Refreshes every type in priority order.
        /// </summary>
        protected void UpdateBubble(bool forced = false)
        {
            if (IsReady && !VisitedPlayer)
            {
                for (int ii = 0, count = (int)EBubbleType.COUNT; ii < count; ++ii)
                    UpdateBubble((EBubbleType)ii, forced);
            }
        }
        /// <summary>
        /// A subclass may supply a bubble. If it also requires one, the default element for the
        /// type is added, creating an empty bubble when needed; TokenList has no default element. A
        /// bubble with no elements counts as none.
        /// </summary>
        protected void UpdateBubble(EBubbleType type, bool forced = false)
        {
            if (IsReady && !VisitedPlayer)
            {
                var bubble = CreateBubble(type);
                if (RequiresBubble(type))
                {
                    bubble = bubble ?? new Bubble();
                    switch (type)
                    {
                        case EBubbleType.PowerOff: bubble.AddUniqueElement(new MissingPowerElement()); break;
                        case EBubbleType.NotProducing: bubble.AddUniqueElement(new InactiveElement()); break;
                        case EBubbleType.NewItemAvail: bubble.AddUniqueElement(new NewElement()); break;
                        case EBubbleType.RewardsAvail: bubble.AddUniqueElement(new RewardsElement()); break;
                        case EBubbleType.UpgradesAvail: bubble.AddUniqueElement(new UpgradesElement()); break;
                        case EBubbleType.ActionsAvail: bubble.AddUniqueElement(new ActionsElement()); break;
                        case EBubbleType.CarUpgradeAvail: bubble.AddUniqueElement(new CarUpgradeElement()); break;
                        case EBubbleType.CarUnlockAvail: bubble.AddUniqueElement(new CarUnlockElement()); break;
                        case EBubbleType.CarRankUpAvail: bubble.AddUniqueElement(new CarRankUpElement()); break;
                        case EBubbleType.RacingAvailable: bubble.AddUniqueElement(new RacingAvailableElement()); break;
                        case EBubbleType.OrderCollectAvailable: bubble.AddUniqueElement(new OrderCollectAvailable()); break;
                        case EBubbleType.CanRace: bubble.AddUniqueElement(new CarRaceElement()); break;
                        case EBubbleType.AdsAvailable: bubble.AddUniqueElement(new AdsAvailableElement()); break;
                    }
                }

                bubble = (bubble != null && bubble.ElementCount == 0) ? null : bubble;
                _SetBubble(type, bubble, forced);
            }
        }

        /// <summary>
        /// Subclass hooks; the defaults give no bubble.
        /// </summary>
        protected virtual Bubble CreateBubble(EBubbleType type) => null;
        protected virtual bool RequiresBubble(EBubbleType type) => false;

        #endregion
    }
}
