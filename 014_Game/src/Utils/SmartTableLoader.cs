/*
 * Builds typed objects from the rows of engine tables by reflection. LoadTableAsList and
 * LoadTableAsDict parse the bracketed column headers once, then send each row through LoadObject
 * to LoadRow. LoadRow creates the target type, maps each writable property to the column of the
 * same name (cached per type), converts each non-null cell with Create and writes it back. It then
 * hands the bracketed columns to ResolveDictAndList. Create is where the conversion rules live:
 * '#' references into other tables, enums, comma-separated lists and dictionaries, ISmartCell
 * properties, nullables and hex uints. DatabaseExtensions find a table by name first and return
 * null when it is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixtarex.Engine;
using static Ixtarex.Engine.Database;
using Ixtarex.Engine.TableLoader;
using System.Collections;
using System.Text.RegularExpressions;

namespace Game.Utils
{
    public static class SmartTableLoader
    {
        /// <summary>
        /// A property whose type implements this is not converted; it gets the raw cell value
        /// through SetValue. Create reuses the property's current instance when it is non-null, so
        /// an instance made by the owner's constructor keeps its other state.
        /// </summary>
        public interface ISmartCell
        {
            void SetValue(object v);
        }

        /// <summary>
        /// The id "__row__" treats idValue as a row index, so ("__row__", "3") returns Rows[3]. Any
        /// other id is a column name, and the row is found by that column's string value. The
        /// result is null when the column does not exist.
        /// </summary>
        public static object[] GetRow(this Table table, string id, string idValue)
        {
            object[] row = null;
            if (id == "__row__")
            {
                row = table.Rows[Convert.ToInt32(idValue)];
            }
            else
            {
                int fieldIdx = table.GetFieldIndex(id);
                if (fieldIdx >= 0)
                {
                    row = table.GetRowByFieldValue<string>(fieldIdx, idValue);
                }
            }
            return row;
        }

        /// <summary>
        /// An identifier-like token (letter or underscore first), used for the database and table
        /// names in a cell reference.
        /// </summary>
        static string word = @"[\w_][\w_\d]*";
        /// <summary>
        /// The query part after '&amp;' allows '=' so it can carry a "column=value" pair.
        /// </summary>
        static string word2 = @"[\w_\d=]*";


        /// <summary>
        /// Groups are 1 = optional database, 2 = table and 3 = optional query. For example,
        /// "Db#Items&amp;id=5" gives "Db", "Items" and "id=5", and "#Items&amp;Sword" gives "",
        /// "Items" and "Sword".
        /// </summary>
        static Regex re = new Regex(@"(" + word + @")?#(" + word + @")&?(" + word2 + ")?");

        /// <summary>
        /// Starts with no current value, so an ISmartCell type gets a fresh instance, and a cell
        /// reference that cannot be resolved returns null.
        /// </summary>
        public static object Create(object cellValue, Type keyType, Table table, Type propertyType)
        {
            object value = null;
            return Create(cellValue, keyType, table, propertyType, ref value);
        }

        /// <summary>
        /// Converts one cell to keyType and stores the result in the ref value as well as returning
        /// it. LoadRow passes the property's current value in, and branches that do not assign
        /// leave that value as it was. The enum test runs before the null test, so a null cell for
        /// an enum goes to ParseEnum rather than to Activator.CreateInstance.
        /// </summary>
        public static object Create(object cellValue, Type keyType, Table table, Type propertyType, ref object value)
        {
            var t = (cellValue as string);
            // Any string containing '#' is taken as a reference to another table, whatever the
            // target type is. If no pattern matches, value is returned unchanged.
            if (t != null && t.Contains('#'))
            {
                var matches = re.Matches(t);
                if (matches.Count > 0)
                {
                    // Each match assigns value again, so when a cell holds several resolvable
                    // references, the last one decides the result.
                    foreach (Match match in matches)
                    {
                        var groups = match.Groups;
                        string dbname = groups[1].ToString();
                        string tablename = groups[2].ToString();
                        string cellQuery = groups[3].ToString();
                        // An empty database name means the database that owns the current table.
                        Database db = string.IsNullOrEmpty(dbname) ? table.Database : Database.GetDatabase(dbname, true);
                        Table linkedTable = null;
                        // An unknown database or table is skipped silently, and value keeps what
                        // it had before.
                        if (db != null && db.Tables.TryGetValue(tablename, out linkedTable))
                        {
                            if (typeof(TableBase).IsAssignableFrom(keyType))
                            {

                            }
                            else if (keyType.IsGenericType && keyType.GetGenericTypeDefinition() == typeof(List<>))
                            {
                                // A List<> target loads every row of the linked table as list
                                // elements, and any query part is ignored.
                                value = LoadTableAsList(linkedTable, keyType.GenericTypeArguments[0]);
                            }
                            else
                            {
                                // "id=5" becomes key "id" and value "5". "Sword" with no '='
                                // becomes key "__id__" and value "Sword". An empty query looks up
                                // "" under "__id__".
                                var qs = cellQuery.Split('=');
                                var queryValue = qs[0];
                                var queryKey = "__id__";
                                if (qs.Length >= 2)
                                {
                                    queryKey = queryValue;
                                    queryValue = qs[1];
                                }

                                var row = linkedTable.GetRow(queryKey, queryValue);
                                if (row != null)
                                {
                                    // Each resolved reference uses its own reflection cache and
                                    // header parse, so nothing is shared with the outer load.
                                    Dictionary<Type, Dictionary<PropertyInfo, int>> reflexionDict = new Dictionary<Type, Dictionary<PropertyInfo, int>>();
                                    var objectType = linkedTable.GetType(row, propertyType);
                                    value = LoadRow(linkedTable, LoadHeader(linkedTable), reflexionDict, row, objectType);
                                }
                            }
                        }
                    }
                }
            }
            else if (keyType.IsEnum)
            {
                // The current value is passed along with the type and the cell string.
                value = Helpers.ParseEnum(keyType, cellValue as string, value);
            }
            else if (cellValue == null && keyType.IsValueType)
            {
                // A missing cell for a value type gives its default, such as 0 for int.
                value = Activator.CreateInstance(keyType);
            }
            else if (keyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(List<>))
            {
                // The cell is split on ','; for example, "1,2,3" for List<int> gives {1,2,3}.
                // Elements whose type is neither an enum, a primitive nor a string are skipped. An
                // empty string gives an empty list, never null. Enum names that do not parse
                // throw.
                var valueList = Activator.CreateInstance(typeof(List<>).MakeGenericType(propertyType.GenericTypeArguments[0])) as IList;
                var valueString = (cellValue as string) ?? (string)Convert.ChangeType(cellValue, typeof(string));
                if (valueString != null && valueString.Length > 0)
                {
                    var valueType = propertyType.GenericTypeArguments[0];
                    var valueStringArr = valueString.Split(',');
                    foreach (var elem in valueStringArr)
                    {
                        if (valueType.IsEnum)
                        {

                            valueList.Add(Enum.Parse(valueType, elem));
                        }
                        else if (valueType.IsPrimitive || valueType == typeof(string))
                        {
                            valueList.Add(Convert.ChangeType(elem, propertyType.GenericTypeArguments[0]));
                        }
                    }
                }
                value = valueList;
            }
            else if (keyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                // Pairs are separated by ',' and key from value by ';'. For example,
                // "Gold;5,Gems;2" for Dictionary<string,int> gives {Gold:5, Gems:2}.
                var valueString = cellValue.ToString();
                if (valueString != null)
                {
                    var valueType1 = propertyType.GenericTypeArguments[0];
                    var valueType2 = propertyType.GenericTypeArguments[1];

                    var valueDict = Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(valueType1, valueType2)) as IDictionary;
                    var valueStringArr = valueString.Split(',');
                    foreach (var elem in valueStringArr)
                    {
                        // A piece without exactly one ';', such as "Gold" or "a;b;c", is skipped.
                        var kvArr = elem.Split(';');
                        if (kvArr.Count() != 2)
                        {
                            continue;
                        }

                        var k = kvArr[0].Trim();
                        var v = kvArr[1].Trim();

                        object key = null;
                        object value2 = null;
                        if (valueType1.IsEnum)
                        {
                            key = Enum.Parse(valueType1, k);
                        }
                        else if (valueType1.IsPrimitive || valueType1 == typeof(string))
                        {
                            key = Convert.ChangeType(k, valueType1);
                        }

                        if (valueType2.IsEnum)
                        {
                            value2 = Enum.Parse(valueType2, v);
                        }
                        else if (valueType2.IsPrimitive || valueType2 == typeof(string))
                        {
                            value2 = Convert.ChangeType(v, valueType2);
                        }

                        // A key or value whose type is neither an enum, a primitive nor a string
                        // stays null, and the pair is dropped.
                        if (key != null && value2 != null)
                        {
                            // IDictionary.Add throws on a repeated key, so "a;1,a;2" fails the
                            // whole cell.
                            valueDict.Add(key, value2);
                        }
                    }
                    value = valueDict;
                }
            }
            else if (typeof(ISmartCell).IsAssignableFrom(keyType))
            {
                // Reusing the existing instance lets SetValue update an object that is already in
                // the owning object's property.
                if (value == null)
                {
                    value = Activator.CreateInstance(keyType);
                }
                (value as ISmartCell).SetValue(cellValue);
            }
            else
            {
                // For a Nullable<T> target, "5" for int? gives 5, an enum name parses to the
                // underlying enum, and "" gives null.
                if (keyType.IsGenericType && keyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    var nullableType = Nullable.GetUnderlyingType(keyType);
                    // For nullables, an empty cell leaves the value null and a non-string cell
                    // falls through to ChangeType on the underlying type.
                    if (cellValue is string && !string.IsNullOrEmpty((string)cellValue))
                    {
                        if (nullableType.IsEnum)
                        {
                            value = Enum.Parse(nullableType, (cellValue as string));
                        }
                        else
                        {
                            value = Convert.ChangeType(cellValue, nullableType != null ? nullableType : keyType);
                        }
                    }
                    else
                    {
                        value = cellValue is string ? null : Convert.ChangeType(cellValue, nullableType != null ? nullableType : keyType);
                    }
                }
                else if (propertyType == typeof(uint) && t != null && t.StartsWith("0x"))
                {
                    // Only a uint property whose text starts with "0x" is read as hex, for example
                    // "0x1F" gives 31. Other uint text goes through ChangeType as decimal.
                    value = Convert.ToUInt32(t, 16);
                }
                else
                {

                    // This is the general fallback, for example "2.5" to float. It relies on the
                    // cell being convertible to keyType.
                    value = Convert.ChangeType(cellValue, keyType);
                }
            }
            return value;
        }


        /// <summary>
        /// The reflexion cache maps each type to the writable properties whose names match a
        /// column. Callers can share it across rows of the same type. Properties with no matching
        /// column are never set, and null cells leave the property's constructor value in place.
        /// </summary>
        public static object LoadRow(this Table table, Dictionary<string, MyFieldInfo> fieldHeaders, Dictionary<Type, Dictionary<PropertyInfo, int>> reflexion, object[] row, Type type)
        {
            var value = Activator.CreateInstance(type);

            // The cache is filled once per type and reused for every later row that uses the same
            // dictionary.
            if (!reflexion.ContainsKey(type))
            {
                var infos = new Dictionary<PropertyInfo, int>();
                foreach (var info in type.GetProperties().Where(x => x.CanWrite))
                {
                    int fieldIdx = table.GetFieldIndex(info.Name);

                    if (fieldIdx >= 0)
                    {
                        infos[info] = fieldIdx;
                    }
                }
                reflexion[type] = infos;
            }

            foreach (var info in reflexion[type])
            {
                var cell = row[info.Value];
                if (cell != null)
                {
                    var keyType = info.Key.PropertyType;
                    var oldVal = info.Key.GetValue(value);
                    // The property's current value goes in by ref, and whatever Create leaves in
                    // oldVal is written back, including an ISmartCell instance that was updated in
                    // place.
                    Create(cell, keyType, table, info.Key.PropertyType, ref oldVal);
                    info.Key.SetValue(value, oldVal);
                }
            }

            // Runs after the plain properties are set, so the bracketed columns are applied on top
            // of them. fieldHeaders is null when this is reached through LoadObject<T>(int).
            table.ResolveDictAndList(fieldHeaders, value, row);

            return value;
        }

        /// <summary>
        /// Uses a new reflection cache for this single row.
        /// </summary>
        public static object LoadObject(this Table table, Dictionary<string, MyFieldInfo> fieldHeaders, int rowIdx, Type type)
        {
            var row = table.Rows[rowIdx];
            var reflexionDict = new Dictionary<Type, Dictionary<PropertyInfo, int>>();
            return table.LoadRow(fieldHeaders, reflexionDict, row, type);
        }

        public static T LoadObject<T>(this Table table, int rowIdx)
        {
            // The concrete type comes from the table for that row and may be a subtype of T. No
            // header dictionary is passed.
            return (T)table.LoadObject(null, rowIdx, table.GetType<T>(rowIdx));
        }

        public static T LoadObject<T>(this Table table, string name, string fieldName = "__id__")
        {
            // Finds the row whose fieldName column equals name, by default the "__id__" column.
            var row = table.GetRowIndex(fieldName, name);
            return table.LoadObject<T>(row);
        }

        /// <summary>
        /// Only columns ending in ']' are recorded, keyed by their full name. For example,
        /// "Stats[hp]" at index 4 gives Path "Stats", SubScript "hp" and FieldIdx 4.
        /// </summary>
        public static Dictionary<string, MyFieldInfo> LoadHeader(this Table table)
        {
            var fieldHeaders = new Dictionary<string, MyFieldInfo>();

            for (int i = 0; i < table.Fields.Length; i++)
            {
                var name = table.Fields[i];
                if (name.EndsWith("]"))
                {
                    var match = Regex.Match(name, @"([_\w][_\w\d]*)\[(.*)\]");
                    if (match != null && match.Groups.Count == 3)
                    {
                        string value = match.Groups[1].ToString();
                        string subscript = match.Groups[2].ToString();
                        fieldHeaders[name] = new MyFieldInfo() { FieldIdx = i, Path = value, SubScript = subscript };
                    }
                }
            }
            return fieldHeaders;
        }

        /// <summary>
        /// The headers are parsed once for all rows. Each row may get its own concrete type from
        /// the table, and list order follows row order.
        /// </summary>
        public static IList LoadTableAsList(this Table table, Type elemType)
        {
            Type listType = typeof(List<>).MakeGenericType(elemType);

            IList list = (IList)Activator.CreateInstance(listType);

            var fieldHeaders = LoadHeader(table);
            for (var rowIdx = 0; rowIdx < table.Rows.Length; rowIdx++)
            {
                var instance = table.LoadObject(fieldHeaders, rowIdx, table.GetType(table.Rows[rowIdx], elemType));
                list.Add(instance);
            }
            return list;
        }

        public static List<T> LoadTableAsList<T>(this Table table)
        {
            return (List<T>)table.LoadTableAsList(typeof(T));
        }

        /// <summary>
        /// The key is the raw cell object of keyColumn, used without conversion to keyType. A
        /// repeated key makes Dictionary.Add throw.
        /// </summary>
        public static IDictionary LoadTableAsDict(this Table table, string keyColumn, Type keyType, Type valueType)
        {
            Type dictType = typeof(Dictionary<,>).MakeGenericType(keyType, valueType);

            IDictionary dict = (IDictionary)Activator.CreateInstance(dictType);

            var keyColumnIdx = table.GetFieldIndex(keyColumn);

            var fieldHeaders = LoadHeader(table);
            for (var rowIdx = 0; rowIdx < table.Rows.Length; rowIdx++)
            {
                var key = table.Rows[rowIdx][keyColumnIdx];

                var value = table.LoadObject(fieldHeaders, rowIdx, table.GetType(table.Rows[rowIdx], valueType));
                dict.Add(key, value);
            }
            return dict;
        }

        /// <summary>
        /// The key column defaults to "__id__".
        /// </summary>
        public static Dictionary<K, V> LoadTableAsDict<K, V>(this Table table, string key = "__id__")
        {
            return (Dictionary<K, V>)table.LoadTableAsDict(key, typeof(K), typeof(V));
        }
    }


    public static class DatabaseExtensions
    {
        /// <summary>
        /// Returns null, not an empty list, when the database has no table with that name.
        /// </summary>
        public static List<T> LoadTableAsList<T>(this Database db, string name)
        {
            Table tab;
            if (db.Tables.TryGetValue(name, out tab))
            {
                return tab.LoadTableAsList<T>();
            }
            return null;
        }

        /// <summary>
        /// Returns null when the table is missing; the key column defaults to "__id__".
        /// </summary>
        public static Dictionary<K, V> LoadTableAsDict<K, V>(this Database db, string name, string key = "__id__")
        {
            Table tab;
            if (db.Tables.TryGetValue(name, out tab))
            {
                return tab.LoadTableAsDict<K, V>(key);
            }
            return null;
        }


    }
}
