/*
 * Loads a named table of car ids, each with a level, as a list keyed by CarID.
 */
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data
{
    public class CarList : DataList<CarListID>
    {
        public CarList(string tableName) : base (tableName)
        {
            
        }
    }

    public class CarListID : BaseData, GenericElement<string>
    {
        public string Id
        {
            get { return CarID; }
        }

        public string CarID { get; set; } = string.Empty;
        public int Level { get; set; } = 1;
    }
}
