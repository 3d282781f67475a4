/*
 * Supplies a base for utility tutorial blocks with one in port and one out port, plus a
 * string-keyed dictionary type and static lookup tables. These offer choice lists of menu types,
 * buildings and their reward tokens. Buildings_And_TokenTables is built once from Buildings.Table
 * and maps each building to the tokens in its related token table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Sequences;

using Game.Sequence.Tutorial;

using Ixtarex.Engine;

using Game.Data;
using Token = Game.Data.Token;
using Game.Tutorial;

namespace Game.Sequence.Tutorial.Util
{
    public class ChoiceList<T> : Dictionary<string, T>
    {
        public ChoiceList(Dictionary<string, T> other) : base(other) { }
        /// <summary>
        /// The key is the runtime type name of the element, so the list starts with that single
        /// entry.
        /// </summary>
        public ChoiceList(T element) { base.Add(element.GetType().Name, element); }

        /// <summary>
        /// Builds a new dictionary on every read, with the values boxed as object.
        /// </summary>
        public Dictionary<string, object> ObjectsChoiceList { get => this.ToDictionary(t => t.Key, t => (object)t.Value); }
    }

    // ReSharper disable once InconsistentNaming
    public abstract class UtilBlock : TutorialBlock
    {
        public const string CategoryPath = "Tutorial/Utils";
        static IEnumerable<MenusTypes> GetMenuTypes() => Enum.GetValues(typeof(MenusTypes)).Cast<MenusTypes>();
        /// <summary>
        /// Each MenusTypes value is keyed by its name, and a new dictionary is built on every read.
        /// </summary>
        public Dictionary<string, object> menu_types { get => GetMenuTypes().ToDictionary(s => s.ToString(), s => (object)s); }

        // ReSharper disable once InconsistentNaming
        protected Game.Tutorial.ITutorialUtils Utils => Owner?.GetComponent<TutorialSequence>()?.Utils;

        //Related token is supposed to be rewarded for the objective.
        // ReSharper disable once CollectionNeverUpdated.Global
        public static Dictionary<Building, IEnumerable<Token>> Buildings_And_TokenTables { get; private set; } = Buildings.Table.ToDictionary(b => b, (Building b) => b.RelatedTokenTable.Select(e => e.Token));

        public static IEnumerable<Building> GetBuildings(Func<Building, bool> filter)
        {
            // The filter runs lazily, each time the result is enumerated.
            return Buildings_And_TokenTables.Select(kvp => kvp.Key).Where(filter);
        }

        public static IEnumerable<Token> NoToken = new List<Token>() { Token.Empty };
        /// <summary>
        /// Returns null, not NoToken, for a null building or one missing from the table.
        /// </summary>
        public static IEnumerable<Token> GetTokens(Building building)
        {
            IEnumerable<Token> iet = null;
            if (building != null)
            {
                Buildings_And_TokenTables.TryGetValue(building, out iet);
            }
            return iet;
        }

        public IEnumerable<Building> GetBuildings() => GetBuildings(b => true);

        protected Connection inConnection, outConnection;

        public UtilBlock()
        {
            inConnection = AddInput("in");
            outConnection = AddOutput("out");
        }

        public override void Init(IScriptContext context)
        {
            base.Init(context);
            // Recomputes Owner after base.Init with null-safe access, so a null context leaves
            // Owner null.
            Owner = context?.GetScriptOwner()?.GetGameObject() as GameObject;
        }

    }
}
