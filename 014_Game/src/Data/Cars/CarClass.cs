/*
 * Defines the row type of the "CarClasses" table, keyed by its class id, which also serves as the
 * class letter, and gives each class an image path.
 */
using Ixtarex;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

using Game.Data.Generic;
using Game.Utils;

namespace Game.Data.Cars
{
    public static class CarClasses
    {
        private static GameDataTableDict<string, CarClass> _table = null;
        /// <summary>
        /// The table is looked up on first access and then reused. If the lookup gives null, the
        /// next access tries again.
        /// </summary>
        public static GameDataTableDict<string, CarClass> Table { get { return (_table == null ? (_table = GameDatabase.FindDict<string, CarClass>("CarClasses")) : _table); } }
    }

    public class CarClass : BaseData, GenericElement<string>
    {
        string _carClassID = string.Empty;
        string _classImagePath = string.Empty;

        public string Id { get { return CarClassID; } }
        public string CarClassID { get { return _carClassID; } set { _carClassID = value; } }
        /// <summary>
        /// Returns the id itself, so the letter and the key are always the same text.
        /// </summary>
        public string ClassLetter { get { return CarClassID; } }
        public string ClassImagePath { get { return _classImagePath; } set { _classImagePath = value; } }
    }
}
