/*
 * Caches one CarList per table name, so each table is loaded once and every caller gets the same
 * instance.
 */
using System.Collections.Generic;

namespace Game.Data
{
    public static class CarListsDict
    {
        static Dictionary<string, CarList> Table = new Dictionary<string, CarList>();

        public static CarList GetCarList(string tableName)
        {
            if (Table.ContainsKey(tableName))
            {
                return Table[tableName];
            }

            Table[tableName] = new CarList(tableName);
            return Table[tableName];
        }
    }
}
