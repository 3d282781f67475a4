/*
 * Loads the "BoostEvents" table lazily and defines boost event rows. Each row has a type, a boost
 * value, an unlock requirement, a localized name and description, up to five token targets and one
 * building target. The target enumerations skip unset slots, IsTargetting checks whether a token
 * or building is among them, and the extensions resolve an id string to a row.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Data.Cells;
using Game.Data.Generic;
using Game.Data.Progression;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Events
{
    public static class BoostEvents
    {
        private static GameDataTableDict<string, BoostEvent> _table = null;
        public static GameDataTableDict<string, BoostEvent> Table
        {
            get { return _table ?? (_table = GameDatabase.FindDict<string, BoostEvent>("BoostEvents")); }
        }
    }

    public class BoostEvent : BaseData, IUnlockable, GenericElement<string>
    {
        public static readonly BoostEvent Empty = new BoostEvent();
        public enum EType
        {
            /// <summary>
            /// UNKNOWN is the default type.
            /// </summary>
            UNKNOWN,
            ProductionTimer,
            ProductionYield,
            OrderRewards
        }

        public string ID { get; set; } = string.Empty;
        public string Id { get { return ID; } }
        public EType Type { get; set; } = EType.UNKNOWN;

        public float Boost { get; set; }
        public TokenCell UnlockTokenID { get; set; }
        public Token UnlockToken { get { return UnlockTokenID == null ? null : UnlockTokenID.Data; } }
        public int UnlockLevel { get; set; }

        public string NameID { get; set; }
        /// <summary>
        /// Localized on every access from NameID, and the same applies to Description.
        /// </summary>
        public string Name => NameID.LocString();
        public string DescriptionID { get; set; }
        public string Description => DescriptionID.LocString();
        public string ImagePath { get; set; }

        public TokenCell TokenTarget1ID { get; set; }
        public Token TokenTarget1 { get { return TokenTarget1ID == null ? null : TokenTarget1ID.Data; } }
        public TokenCell TokenTarget2ID { get; set; }
        public Token TokenTarget2 { get { return TokenTarget2ID == null ? null : TokenTarget2ID.Data; } }
        public TokenCell TokenTarget3ID { get; set; }
        public Token TokenTarget3 { get { return TokenTarget3ID == null ? null : TokenTarget3ID.Data; } }
        public TokenCell TokenTarget4ID { get; set; }
        public Token TokenTarget4 { get { return TokenTarget4ID == null ? null : TokenTarget4ID.Data; } }
        public TokenCell TokenTarget5ID { get; set; }
        public Token TokenTarget5 { get { return TokenTarget5ID == null ? null : TokenTarget5ID.Data; } }

        public BuildingCell BuildingTargetID { get; set; }
        public Building BuildingTarget { get { return BuildingTargetID == null ? null : BuildingTargetID.Data; } }

        /// <summary>
        /// Evaluated anew each time it is enumerated, so the cells are resolved again on every
        /// pass. Null targets are dropped.
        /// </summary>
        public IEnumerable<Token> AllTokenTargets => _GetTokenTargets().Where(t => t != null);
        public IEnumerable<Building> AllBuildingTargets => _GetBuildingTargets().Where(b => b != null);

        /// <summary>
        /// Always yields the five slots in order, including nulls. Callers filter out the nulls.
        /// </summary>
        private IEnumerable<Token> _GetTokenTargets()
        {
            yield return TokenTarget1;
            yield return TokenTarget2;
            yield return TokenTarget3;
            yield return TokenTarget4;
            yield return TokenTarget5;
        }

        private IEnumerable<Building> _GetBuildingTargets()
        {
            yield return BuildingTarget;
        }

        /// <summary>
        /// A null argument returns false without enumerating anything. Otherwise Any stops at the
        /// first target equal to the argument.
        /// </summary>
        public bool IsTargetting(Token token) => token != null && AllTokenTargets.Any(t => t == token);
        public bool IsTargetting(Building building) => building != null && AllBuildingTargets.Any(b => b == building);

        public override string ToString() => "Event : " + Id;
    }
}

namespace Game.Data.Events.Extensions
{
    public static class BoostEventsExtensions
    {
        /// <summary>
        /// Looks up BoostEvents.Table by key. ToBoostEvent below gives null when the id has no row.
        /// </summary>
        public static GameData<BoostEvent> ToBoostEventData(this string self) => BoostEvents.Table.GetByKey(self);

        public static BoostEvent ToBoostEvent(this string self) => self.ToBoostEventData()?.Data;
    }
}
