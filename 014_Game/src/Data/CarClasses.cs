/*
 * Gives cached access to the CarClasses table, whose rows are keyed by CarClassID.
 */
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data
{
    public static class CarClasses
    {
        public static GameDataTableDict <string, CarClass> Table
        {
            // The table is looked up on first use. If the lookup returns null, nothing is cached
            // and the next access tries again.
            get { return _table ?? (_table = GameDatabase.FindDict<string, CarClass>("CarClasses")); }
        }

        private static GameDataTableDict<string, CarClass> _table = null;
    }

    public class CarClass : BaseData, GenericElement<string>
    {
        public string Id
        {
            get { return CarClassID; }
        }

        public string CarClassID { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public int NbRaceBeforeServicing { get; set; } = 1;
    }
}
