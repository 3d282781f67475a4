/*
 * Loads the emote tables and decides which flavour, or variant, of an emote is shown. The emote
 * table and the parameter table are each looked up once and then kept. GetFlavour picks a flavour
 * for a given vehicle and building and points it back at its emote through Parent. The flavour
 * getters then use that link to fall back to the emote's own values wherever the flavour leaves a
 * field unset.
 */
using Game.Components.Map;
using Game.Data.Cells;
using Game.Data.Generic.Cells;
using Game.Data.Progression;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine.TableLoader;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data
{
    public static class Emotes
    {
        static GameDataTableList<EmoteParameters> _paramsTable;
        static GameDataTableDict<string, Emote> _table;

        public static GameDataTableList<EmoteParameters> ParamsTable
        {
            get { return _paramsTable ?? (_paramsTable = GameDatabase.FindList<EmoteParameters>("EmoteParams_Table")); }
        }

        public static EmoteParameters Params
        {
            // Uses the first row of the parameter table. If the table or its first row is missing,
            // the built-in defaults below are used instead.
            get { return ParamsTable?.FirstOrDefault() ?? EmoteParameters.Default; }
        }

        public static GameDataTableDict<string, Emote> Table
        {
            get { return _table ?? (_table = GameDatabase.FindDict<string, Emote>("Emotes_Table")); }
        }
    }

    public class EmoteParameters : Generic.BaseData
    {
        /// <summary>
        /// Built-in defaults used when no parameter row exists. The counts default to int.MaxValue
        /// and the cooldowns to 15 or 60 seconds.
        /// </summary>
        public static readonly EmoteParameters Default = new EmoteParameters();

        public int MaxNumEmotes { get; set; } = int.MaxValue;
        public int MaxNumFlavours { get; set; } = int.MaxValue;
        public int MaxNumHints { get; set; } = int.MaxValue;
        public int MaxNumRewards { get; set; } = int.MaxValue;
        public int MaxNumTrades { get; set; } = int.MaxValue;
        public TimeCell VehicleCooldown { get; set; } = new TimeCell(15, TimeCell.ESpanType.Seconds);
        public TimeCell HintCooldown { get; set; } = new TimeCell(15, TimeCell.ESpanType.Seconds);

        public EmoteCell DefaultTradeID { get; set; } = new EmoteCell("default_trade");

        public TimeCell TradeCooldownIfAgreed { get; set; } = new TimeCell(60, TimeCell.ESpanType.Seconds);
        public TimeCell TradeCooldownIfDenied { get; set; } = new TimeCell(15, TimeCell.ESpanType.Seconds);

        public int StorageCount { get; set; } = 25;
        public float TradeBonus { get; set; } = 1.1f;

        /// <summary>
        /// Resolves the trade emote that DefaultTradeID refers to. The result is null when the cell
        /// is null.
        /// </summary>
        public Emote DefaultTrade => DefaultTradeID?.Data;
    }

    public class Emote : EmoteFlavour, GenericElement<string>
    {
        public static readonly Emote Empty = new Emote();

        public enum EType
        {
            UNKNOWN,
            Flavour,
            Hint,
            Rewards,
            Trade,
            Task,
            Find
        }

        public EType Type { get; set; } = EType.UNKNOWN;
        public string ID { get; set; }
        public string Id => ID;
        public int MaxLevel { get; set; } = int.MaxValue;
        public bool IsGeneric { get; set; }
        public int AreaRange { get; set; }
        public int Iterations { get; set; }
        public int MinLevel { get; set; }
        public int Priority { get; set; }

        public TimeCell CooldownIfAccepted { get; set; } = new TimeCell(TimeCell.ESpanType.Seconds);
        public TimeCell CooldownIfRefused { get; set; } = new TimeCell(TimeCell.ESpanType.Seconds);

        public EmoteFlavourTable FlavourTable { get; set; }
        public TokenTable RewardsTable { get; set; }

        /// <summary>
        /// An emote whose Iterations is 0 is treated as invalid, whatever else it holds.
        /// </summary>
        public bool IsValid => Iterations != 0;

        public bool HasFlavours => FlavourTable != null && FlavourTable.Count > 0;

        /// <summary>
        /// Chooses a flavour in three tiers, moving on only when a tier finds nothing. The first
        /// tier is flavours for this listener's character and the broadcaster's building. The
        /// second is flavours for that building with no character set. The third is flavours for
        /// this character with no building set. One match is then picked at random. When no
        /// flavours exist, the listener is null, or nothing matches, the emote itself is returned.
        /// </summary>
        public EmoteFlavour GetFlavour(TrafficComponent.Vehicle listener,
                                       Components.Gameplay.Buildings.Generic.BuildingComponent broadcaster,
                                       System.Random rng = null)
        {
            if (HasFlavours && listener != null)
            {
                IEnumerable<EmoteFlavour> flavours = Enumerable.Empty<EmoteFlavour>();

                if (broadcaster?.Data != null)
                {
                    flavours = FlavourTable.Where(f => f.Character == listener.Character && f.Broadcaster?.Id == broadcaster.Data.Id);

                    //Tutorial workaround: if we are using quest characters, we don't want to find flavours for the original ones we have stock in their building
                    if (!flavours.Any())
                    {
                        flavours = FlavourTable.Where(f => f.Character == null && f.Broadcaster?.Id == broadcaster.Data.Id);
                    }
                }

                // This tier also runs when the broadcaster or its data is null, because the
                // building tiers are skipped in that case.
                if (!flavours.Any())
                {
                    flavours = FlavourTable.Where(f => f.Character == listener.Character && f.Broadcaster == null);
                }

                var availables = flavours.ToList();

                if (availables.Count > 0)
                {
                    // A caller can pass a seeded generator to make the pick repeatable. With three
                    // matches, rng.Next(3) returns 0, 1 or 2.
                    rng = rng ?? new System.Random();

                    var index = rng.Next(availables.Count);
                    var flavour = availables[index];
                    // Changes the shared table row itself, so this Parent stays set after the call
                    // and the row's getters fall back to this emote.
                    flavour.Parent = this;
                    return flavour;
                }
            }

            return this;
        }

        public override string ToString() => base.ToString() + " - " + Id;
    }

    public class EmoteFlavour : Generic.BaseData
    {
        public static readonly EmoteFlavour Empty = new EmoteFlavour();

        /// <summary>
        /// A marker value meaning "use the parent's speed", not a real speed.
        /// </summary>
        public const float PARENT_SPEED = -2; // Original speed configured in Emote

        public float TrafficSpeed { get; set; } = PARENT_SPEED;
        public float BubbleSpeed { get; set; } = PARENT_SPEED;

        public CharacterCell CharacterID { get; set; }
        public Character Character => CharacterID?.Data;

        public BuildingCell BroadcasterID { get; set; }
        public Building Broadcaster => BroadcasterID?.Data;

        public string BubbleImagePath { get; set; } = null;
        public string IdleVFXPath { get; set; } = null;
        public string OpenVFXPath { get; set; } = null;
        public MultiStringCell MessageIDs { get; set; }

        /// <summary>
        /// Set by Emote.GetFlavour. It links a flavour back to its emote, which keeps the row's own
        /// settings.
        /// </summary>
        public EmoteFlavour Parent { get; internal set; }

        /// <summary>
        /// Each getter falls back to Parent, recursively, when its own field is at the marker
        /// value, blank or empty. For example, a TrafficSpeed of -2 with a parent speed of 5
        /// returns 5. Without a Parent, the flavour's own value is returned, even when that value
        /// is -2 or null.
        /// </summary>
        public float GetTrafficSpeed() => Parent != null && GameExt.IsEqual(TrafficSpeed, PARENT_SPEED) ? Parent.GetTrafficSpeed() : TrafficSpeed;
        public float GetBubbleSpeed() => Parent != null && GameExt.IsEqual(BubbleSpeed, PARENT_SPEED) ? Parent.GetBubbleSpeed() : BubbleSpeed;
        public string GetBubbleImagePath() => Parent != null && string.IsNullOrWhiteSpace(BubbleImagePath) ? Parent.GetBubbleImagePath() : BubbleImagePath;
        public string GetIdleVFXPath() => Parent != null && string.IsNullOrWhiteSpace(IdleVFXPath) ? Parent.GetIdleVFXPath() : IdleVFXPath;
        public string GetOpenVFXPath() => Parent != null && string.IsNullOrWhiteSpace(OpenVFXPath) ? Parent.GetOpenVFXPath() : OpenVFXPath;
        public MultiStringCell GetMessageIDs() => Parent != null && (MessageIDs?.Count ?? 0) <= 0 ? Parent.GetMessageIDs() : MessageIDs;
    }

    public class EmoteFlavourTable : Generic.DataList<EmoteFlavour>
    {
        public EmoteFlavourTable() : base() { }
        public EmoteFlavourTable(string tableName) : base(tableName) { }
    }
}
