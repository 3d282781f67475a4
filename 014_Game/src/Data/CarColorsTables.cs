/*
 * Caches car color lists by table name and describes each color entry, which is identified by its
 * Name.
 */
using System.Collections.Generic;
using Game.Data.Generic;
using Ixtarex.Engine.TableLoader;

namespace Game.Data
{
    public static class CarColorsTables
    {
        static Dictionary<string, CarColorsTable> Table = new Dictionary<string, CarColorsTable>();

        /// <summary>
        /// Creates the table on the first request for a name and returns that same cached instance
        /// on every later request.
        /// </summary>
        public static CarColorsTable GetCarColorTable(string tableName)
        {
            if (Table.ContainsKey(tableName))
            {
                return Table[tableName];
            }

            Table[tableName] = new CarColorsTable(tableName);

            return Table[tableName];
        }

    }

    public class CarColorsTable : DataList<CarColor>
    {
        public CarColorsTable(string tableName) : base(tableName)
        {
        }
    }

    public class CarColor : BaseData, GenericElement<string>
    {
        /// <summary>
        /// Id mirrors Name, so reassigning Name also changes the element's Id.
        /// </summary>
        public string Id
        {
            get
            {
                return Name;
            }
        }
        public string Name { get; set; } = string.Empty;
        public string Template { get; set; } = string.Empty;
    }
}
