/*
 * Exposes the lazily fetched CarListsLeveled table, whose rows give a level and the name of the
 * car list table to use for it.
 */
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data
{
    public class CarListsLeveled
    {
        public static GameDataTableDict<string, CarListLeveled> Table
        {
            get { return _table ?? (_table = GameDatabase.FindDict<string, CarListLeveled>("CarListsLeveled")); }
        }

        private static GameDataTableDict<string, CarListLeveled> _table = null;
    }

    public class CarListLeveled : BaseData, GenericElement<string>
    {
        public string Id
        {
            get { return CarListID; }
        }

        /// <summary>
        /// Goes through CarListsDict, so all rows naming the same table share one loaded CarList.
        /// </summary>
        public CarList GetCarList()
        {
            return CarListsDict.GetCarList(CarListTable);
        }

        public string CarListID { get; set; } = string.Empty;
        public string CarListTable { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public int Level { get; set; } = 1;
    }
}
