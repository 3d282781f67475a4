using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixtarex.Engine.TableLoader
{
    /// <summary>
    /// An element of a table, found by its key.
    /// </summary>
    public interface GenericElement<K>
    {
        K Id { get; }
    }

    /// <summary>
    /// A collection that Database.GetTable fills with one element per row.
    /// </summary>
    public abstract class TableBase
    {
        /// <summary>
        /// With uniqueKeys, a key met twice is an error rather than a replacement.
        /// </summary>
        protected TableBase(bool uniqueKeys)
        {
            UniqueKeys = uniqueKeys;
        }

        protected bool UniqueKeys { get; }

        public abstract void AddElement(object element);

        /// <summary>
        /// The type to create for a row naming typeName in its type column (null when it names
        /// none); null skips the row.
        /// </summary>
        public abstract Type GetElementType(string typeName);

        /// <summary>
        /// The index of the table's type column, -1 when it has none.
        /// </summary>
        public abstract int GetElementTypeColumnIndex(Database.Table table);

        public abstract void Clear();
    }

    /// <summary>
    /// Table elements by key, in row order.
    /// </summary>
    public class GenericTable<K, T> : TableBase, IEnumerable<T> where T : class, GenericElement<K>
    {
        readonly Dictionary<K, T> elements = new Dictionary<K, T>();

        public GenericTable() : base(true)
        {
        }

        public T this[K key] => elements[key];

        public bool HasKey(K key)
        {
            return elements.ContainsKey(key);
        }

        /// <summary>
        /// Throws ArgumentException for a key already held when keys are unique; otherwise the
        /// later element replaces the earlier one.
        /// </summary>
        public override void AddElement(object element)
        {
            var value = (T)element;
            if (UniqueKeys)
                elements.Add(value.Id, value);
            else
                elements[value.Id] = value;
        }

        public override Type GetElementType(string typeName)
        {
            var type = string.IsNullOrEmpty(typeName) ? typeof(T) : Database.FindType(typeName, typeof(T));
            return type == null || type.IsAbstract ? null : type;
        }

        public override int GetElementTypeColumnIndex(Database.Table table)
        {
            return table.GetFieldIndex("__type__");
        }

        public override void Clear()
        {
            elements.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return elements.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
