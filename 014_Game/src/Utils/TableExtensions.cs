/*
 * Turns rows of an engine Table into typed objects and fills list and dictionary properties from
 * subscripted columns. LoadTable asks the target collection for the per-row type column and
 * element type, then loads each row through SmartTableLoader. One header and one id map are shared
 * across the whole call, and each result goes to AddElement. ResolveDictAndList matches header
 * entries to collection properties by path and writes each non-null cell at the entry's subscript.
 * GenericDictCollection and GenericListCollection are the two collection targets, keyed by element
 * id or kept in load order.
 */
using Ixtarex.Engine; using static Ixtarex.Engine.Database;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Ixtarex.Engine.TableLoader;

namespace Game.Utils
{
    /// <summary>
    /// Header entry for one column: FieldIdx is the cell index within a row, Path the name of the
    /// property it targets, and SubScript the list index or dictionary key as text.
    /// </summary>
    public class MyFieldInfo
    {
        internal int FieldIdx { get; set; }
        internal string Path { get; set; }
        internal string SubScript { get; set; }
    }

    public static class TableExtensions
    {

        /// <summary>
        /// Linear scan that returns the first row whose cell in field equals value, or -1 if none
        /// does. Cells that are not strings read as null, so a null value matches the first
        /// non-string or null cell.
        /// </summary>
        public static int GetRowIndex(this Table table, string field, string value)
        {
            int idx = table.GetFieldIndex(field);
            for (var i = 0; i < table.Rows.Length; i++)
            {
                var row = table.Rows[i];
                string val = row[idx] as string;
                if (val == value)
                {
                    return i;
                }
            }
            return -1;
        }

        public static T LoadTable<T>(this Table table, Database db) where T : TableBase, new()
        {
            var ret = new T();
            int objTypeIdx = ret.GetElementTypeColumnIndex(table);
            Dictionary<Type, Dictionary<PropertyInfo, int>> IDMap = new Dictionary<Type, Dictionary<PropertyInfo, int>>();
            var header = SmartTableLoader.LoadHeader(table);
            for (int impactIdx = 0; impactIdx < table.Rows.Length; impactIdx++)
            {
                var row = table.Rows[impactIdx];
                // With no type column every row passes null, which the collections map to their
                // default element type. An unresolved or abstract type makes GetElementType return
                // null, and the row is skipped.
                string objType = (objTypeIdx != -1) ? row[objTypeIdx].ToString() : null;
                var elementType = ret.GetElementType(objType);
                if (elementType != null)
                {
                    var obj = SmartTableLoader.LoadRow(table, header, IDMap, row, elementType);
                    ret.AddElement(obj);
                }
            }
            return ret;
        }

        /// <summary>
        /// Only settable, non-indexer properties whose current value is a non-null generic IList or
        /// IDictionary are filled. These collections must already exist, because none are created
        /// here. A primitive or string obj, or a null or empty header, leaves obj unchanged.
        /// </summary>
        public static void ResolveDictAndList(this Table table, Dictionary<string, MyFieldInfo> fieldHeaders, object obj, Object[] row)
        {
            Type type = obj.GetType();
            if (type.IsPrimitive || type == typeof(string))
                return;
            if (fieldHeaders != null && fieldHeaders.Count > 0)
            {
                var properties = obj.GetType().GetProperties();
                foreach (var prop in properties)
                {
                    string memberName = prop.Name;
                    var idxes = prop.GetIndexParameters();
                    // && binds tighter than ||, so indexers and properties with no set accessor
                    // are both skipped.
                    if (idxes != null && idxes.Length > 0 || prop.SetMethod == null)
                    {
                        continue;
                    }
                    var lst = prop.GetValue(obj);
                    if (lst != null)
                    {
                        Type tt = lst.GetType();
                        if (tt.IsGenericType)
                        {
                            if (lst is IList || lst is IDictionary)
                            {
                                // Several header entries can share one Path, one per subscript, so
                                // each matching column writes one element.
                                foreach (var pair in fieldHeaders.Where(x => x.Value.Path == memberName))
                                {
                                    // because pair key usually is "Particles[0].[2]ParticleData"
                                    var cellObj = row[pair.Value.FieldIdx];
                                    if (cellObj != null)
                                    {
                                        Type subType = tt.GenericTypeArguments[0];
                                        // Two generic arguments mean a dictionary: the subscript
                                        // text becomes the key, parsed by name for enums and
                                        // converted otherwise. IDictionary.Add throws when the key
                                        // is already present, so filling the same object from a
                                        // row twice fails here.
                                        if (tt.GenericTypeArguments.Length > 1)
                                        {
                                            Type keyType = subType;
                                            subType = tt.GenericTypeArguments[1];
                                            var dict = (IDictionary)lst;
                                            object key;
                                            if (keyType.IsEnum)
                                            {
                                                key = Enum.Parse(keyType, pair.Value.SubScript);
                                            }
                                            else
                                            {
                                                key = Convert.ChangeType(pair.Value.SubScript, keyType);
                                            }
                                            dict.Add(key, Convert.ChangeType(cellObj, subType));
                                        }
                                        else
                                        {
                                            // List case: the subscript is an index, and the list
                                            // is padded with default values, null for reference
                                            // types, up to that index. Example: Count 1 and
                                            // SubScript "3" add three fillers to reach Count 4,
                                            // then element 3 is set.
                                            var existList = (IList)lst;
                                            int idx = Convert.ToInt32(pair.Value.SubScript);
                                            while (existList.Count <= idx)
                                            {
                                                if (subType.IsValueType)
                                                    existList.Add(Activator.CreateInstance(subType));
                                                else
                                                    existList.Add(null);
                                            }
                                            object subObj = SmartTableLoader.Create(cellObj, subType, table, subType);
                                            existList[idx] = subObj;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When rowIdx is negative, the row is found by its __id__ cell matching objName; otherwise
        /// it is taken by index.
        /// </summary>
        public static void ResolveDictAndList(this Table table, Dictionary<string, MyFieldInfo> header, string objName, object obj, int rowIdx = -1)
        {
            ResolveDictAndList(table, header, obj, rowIdx < 0 ? (object[])table.GetRowByFieldValue<string>("__id__", objName) : table.Rows[rowIdx]);
        }
    }

    /// <summary>
    /// Table target that stores elements by the id each one reports. A later element with the same
    /// id replaces the earlier one.
    /// </summary>
    public class GenericDictCollection<K, V> : TableBase, IEnumerable<V> where V : class, IHasId<K>
    {
        public Dictionary<K, V> Dict => dict;
        internal int TypeColumnIndex { get; set; } = UNSET_COLUMN_INDEX;
        private Dictionary<K, V> dict = new Dictionary<K, V>();
        /// <summary>
        /// -2 marks "not looked up yet" and is kept apart from -1, which LoadTable reads as "no
        /// type column"; a missing column is therefore cached too.
        /// </summary>
        private static readonly int UNSET_COLUMN_INDEX = -2;
        public GenericDictCollection() : base(false)
        {

        }

        /// <summary>
        /// Elements must implement IHasId&lt;K&gt;, otherwise the as-cast yields null and GetId
        /// throws. An element that is not a V is stored as null.
        /// </summary>
        public override void AddElement(object element)
        {
            var info = element as IHasId<K>;
            var val = element as V;
            dict[info.GetId()] = val;
        }

        /// <summary>
        /// A null name means there is no type column and yields V. Otherwise the name is tried
        /// first with a "Game." prefix, then as given. An unresolved or abstract type returns null,
        /// which makes LoadTable skip the row.
        /// </summary>
        public override Type GetElementType(string typeName)
        {
            Type t = null;
            if (typeName != null)
            {
                t = Type.GetType("Game." + typeName);
                if (t == null)
                {
                    t = Type.GetType(typeName);
                }
                if (t == null)
                    return null;
            }
            else
            {
                return typeof(V);
            }
            if (t.IsAbstract)
            {
                return null;
            }
            else
            {
                return t;
            }
        }

        /// <summary>
        /// The index is looked up once per collection instance, so reusing one instance with a
        /// different table keeps the first table's index.
        /// </summary>
        public override int GetElementTypeColumnIndex(Table table)
        {
            if (TypeColumnIndex == UNSET_COLUMN_INDEX)
            {
                TypeColumnIndex = table.GetFieldIndex("__type__");
            }
            return TypeColumnIndex;
        }

        public override void Clear()
        {
            dict.Clear();
        }

        // Non generic version
        public IEnumerator GetEnumerator()
        {
            return dict.Values.GetEnumerator();
        }

        IEnumerator<V> IEnumerable<V>.GetEnumerator()
        {
            return dict.Values.GetEnumerator();
        }

        public bool ContainsKey(K key)
        {
            return dict.ContainsKey(key);
        }
        /// <summary>
        /// Returns a copy, so callers may change the dictionary while iterating over the result.
        /// </summary>
        public List<K> Keys()
        {
            return new List<K>(dict.Keys);
        }

        /// <summary>
        /// Getting a missing key throws KeyNotFoundException; setting adds the key or replaces its
        /// value.
        /// </summary>
        public V this[K key]
        {
            get => dict[key];
            set => dict[key] = value;
        }


    }

    /// <summary>
    /// Table target that keeps elements in the order they were added.
    /// </summary>
    public class GenericListCollection<T> : TableBase, IEnumerable<T> where T : class
    {
        public int Count => infos.Count;
        internal int TypeColumnIndex { get; set; } = UNSET_COLUMN_INDEX;
        private List<T> infos = new List<T>();
        private static readonly int UNSET_COLUMN_INDEX = -2;
        public GenericListCollection() : base(false)
        {

        }

        /// <summary>
        /// An element that is not a T is added as null.
        /// </summary>
        public override void AddElement(object element)
        {
            var val = element as T;
            infos.Add(val);
        }

        /// <summary>
        /// Resolves types the same way as GenericDictCollection.GetElementType, with T as the
        /// default.
        /// </summary>
        public override Type GetElementType(string typeName)
        {
            Type t = null;
            if (typeName != null)
            {
                t = Type.GetType("Game." + typeName);
                if (t == null)
                {
                    t = Type.GetType(typeName);
                }
                if (t == null)
                    return null;
            }
            else
            {
                return typeof(T);
            }
            if (t.IsAbstract)
            {
                return null;
            }
            else
            {
                return t;
            }
        }

        /// <summary>
        /// Cached per instance, with -2 as the not-yet-read marker.
        /// </summary>
        public override int GetElementTypeColumnIndex(Table table)
        {
            if (TypeColumnIndex == UNSET_COLUMN_INDEX)
            {
                TypeColumnIndex = table.GetFieldIndex("__type__");
            }
            return TypeColumnIndex;
        }

        public override void Clear()
        {
            infos.Clear();
        }
        // Non generic version
        public IEnumerator GetEnumerator()
        {
            return infos.GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return infos.GetEnumerator();
        }

        /// <summary>
        /// An index at or past Count returns null instead of throwing; a negative index still
        /// throws from the List indexer.
        /// </summary>
        public T this[int i]
        {
            get => i < infos.Count ? infos[i] : null;
        }

        /// <summary>
        /// An element that is not a T becomes null and so matches the first null entry if there is
        /// one. An element that is absent gives -1.
        /// </summary>
        public int GetElementListIndex(object element)
        {
            var val = element as T;
            return infos.IndexOf(val);
        }
    }
}
