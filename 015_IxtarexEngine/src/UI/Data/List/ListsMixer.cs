/*
 * Builds one flat list out of segments of several source lists, each registered under an arbitrary
 * key object. RegisterList must run first, since it creates both the key-to-list dictionary and
 * the mix of segments; Append then adds whole lists or single positions and copies their items
 * into the inherited entries. The mix records, in order, which source and which index range each
 * stretch of the flat list came from, and Insert, Remove and RemoveAt keep it aligned with entries
 * by splitting, shrinking or dropping segments. Items found in no registered list go to an orphan
 * list keyed by Unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.CompilerServices;

namespace Ixtarex.Engine.UI.Data.List
{
    public class ListsMixer<T> : DataListSource<T>
    {
        /// <summary>
        /// Key for the orphan list; dictionary lookups box it and match it by Equals.
        /// </summary>
        public const int Unknown = -1;

        private Dictionary<object, IEnumerable<T>> listByType;

        private List<MixData> mix;

        /// <summary>
        /// One run of the flat list: source indices Index through IndexEnd, both inclusive, of the
        /// list registered under ListType, so Index 2 and IndexEnd 4 give a Count of 3. Type marks
        /// a whole list, a sub-range or a single position.
        /// </summary>
        struct MixData
        {
            public object ListType;

            public enum MixType
            {
                Index,
                CompleteList,
                Range
            }
            public MixType Type;

            public int Index;
            public int IndexEnd;

            public int Count()
            {
                return IndexEnd - Index + 1;
            }
        }

        /// <summary>
        /// Passing null makes the base create an empty List&lt;T&gt;, which Append relies on when
        /// it casts entries to List&lt;T&gt;.
        /// </summary>
        public ListsMixer() : base(null)
        {
            
        }

        /// <summary>
        /// Starts with an empty backing list, like the parameterless constructor.
        /// </summary>
        public ListsMixer(IEnumerable<T> entries) : base(null)
        {
            
        }

        /// <summary>
        /// Registering the same key again replaces its list but leaves segments already in the mix
        /// as they are.
        /// </summary>
        public void RegisterList(object type, IEnumerable<T> list)
        {
            if (listByType == null)
                listByType = new Dictionary<object, IEnumerable<T>>();
            if (mix == null)
                mix = new List<MixData>();

            listByType[type] = list;
        }

        /// <summary>
        /// Records the whole list as one segment from 0 to its last index and copies all its items
        /// to the end; an empty list gives IndexEnd -1 and a Count of 0.
        /// </summary>
        public ListsMixer<T> Append(object type)
        {
            IEnumerable<T> list = GetList(type);

            MixData newMix = new MixData()
            {
                ListType = type,
                Type = MixData.MixType.CompleteList,
                Index = 0,
                IndexEnd = list.Count() - 1,
            };
            mix.Add(newMix);

            (entries as List<T>).AddRange(list);

            return this;
        }

        /// <summary>
        /// Each index becomes its own one-item segment, in the given order, and the item at that
        /// source index is appended to the flat list.
        /// </summary>
        public ListsMixer<T> Append(object type, params int[] indices)
        {
            foreach (int index in indices)
            {
                MixData newMix = new MixData()
                {
                    ListType = type,
                    Index = index,
                    IndexEnd = index,
                    Type = MixData.MixType.Index
                };
                mix.Add(newMix);

                entries.Add(GetList(type).ElementAt(index));
            }

            return this;
        }

        /// <summary>
        /// The item is matched to the first registered list, in dictionary order, that contains it
        /// and is referenced by its first position there; this path goes through Append, so no
        /// DataAdded is raised, unlike Insert.
        /// </summary>
        public override void Add(T item)
        {
            object type;
            IEnumerable<T> list = GetEntryList(item, out type);
            if (list != null)
            {
                int index = list.IndexOf(item);
                Append(type, index);
                return;
            }

            // An item found in no list goes to the orphan list and is referenced by its last
            // position, which is where AddOrphan put it.
            AddOrphan(item);

            Append(Unknown, listByType[Unknown].Count() - 1);
        }

        public override void Insert(int index, T item)
        {
            // The base insert runs first, so Count already includes the new item when InsertInMix
            // compares against it.
            base.Insert(index, item);

            int listIndex = Unknown;
            object type;
            var list = GetEntryList(item, out type);
            if (list == null)
            {
                AddOrphan(item);
                list = listByType[Unknown];
                type = Unknown;
            }
            listIndex = list.IndexOf(item);

            InsertInMix(type, listIndex, index);
        }

        public override bool Remove(T item)
        {
            // The flat index is read before removal because RemoveFromMix needs the position the
            // item had.
            int index = IndexOf(item);
            bool removed = base.Remove(item);

            if (!removed)
                return false;

            // Only a successful removal touches the mix, so a missing item leaves the segments
            // unchanged.
            RemoveFromMix(index);

            return removed;
        }

        public override void RemoveAt(int index)
        {
            base.RemoveAt(index);

            RemoveFromMix(index);
        }

        public override void Clear()
        {
            // Drops the dictionary and the mix too, so RegisterList must run again before Append
            // or any lookup.
            base.Clear();

            listByType = null;
            mix = null;
        }

        /// <summary>
        /// Compares keys by reference and returns the flat index of the index-th item of the first
        /// matching segment, e.g. segments A (3 items) then B, with B and 1, give -1 + 3 + 1 + 1 =
        /// 4; an absent key gives -1.
        /// </summary>
        public int GetGlobalIndex(object type, int index = 0)
        {
            int global = -1;
            foreach(MixData m in mix)
            {
                if (m.ListType == type)
                    return global + index + 1;
                global += m.Count();
            }
            return -1;
        }

        /// <summary>
        /// Adds up segment counts until globalIndex falls inside one, e.g. segments A 2..4 and B
        /// 7..7 with globalIndex 3 return B[7]; index is the offset within the segment, and past
        /// the end the result is default(T) with a null type.
        /// </summary>
        public T GetElementAt(int globalIndex, out object type, out int index)
        {
            index = -1;
            type = null;
            int currentIndex = 0;
            foreach (MixData m in mix)
            {
                var list = GetList(m.ListType);

                if (globalIndex < currentIndex + m.Count())
                {
                    index = globalIndex - currentIndex;
                    type = m.ListType;
                    return list.ElementAt(m.Index + index);
                }

                currentIndex += m.Count();
            }
            return default(T);
        }

        public IEnumerable<T> GetList(object type)
        {
            return listByType[type];
        }

        /// <summary>
        /// Because Count already includes the inserted item, a globalIndex at or past the last
        /// position just appends a single-index segment.
        /// </summary>
        private void InsertInMix(object type, int index, int globalIndex)
        {
            if (globalIndex >= Count - 1)
            {
                mix.Add(new MixData()
                {
                    Type = MixData.MixType.Index,
                    ListType = type,
                    Index = index,
                    IndexEnd = index,
                });
                return;
            }

            MixData toAdd = new MixData()
            {
                Type = MixData.MixType.Index,
                ListType = type,
                Index = index,
                IndexEnd = index,
            };

            int currentIndex = 0;

            bool replace = false;
            MixData toAddBefore = new MixData();
            MixData toAddAfter = new MixData();

            int listIndex = -1;

            type = null;
            int curGlobalIndex = 0;
            // currentIndex counts the segments passed and curGlobalIndex counts the flat items
            // before the current segment.
            foreach (MixData m in mix)
            {
                if (m.Type == MixData.MixType.CompleteList || m.Type == MixData.MixType.Range)
                {
                    var list = GetList(m.ListType);

                    if (globalIndex < curGlobalIndex + m.Count())
                    {
                        replace = true;
                        listIndex = globalIndex - curGlobalIndex;
                        type = m.ListType;
                        // Inserting inside a span splits it, e.g. a CompleteList 0..4 starting at
                        // flat 0 with globalIndex 2 becomes Range 0..1, the new item, then Range
                        // 2..4; at offset 0 the whole span just follows the new item.
                        if (listIndex > 0)
                        {
                            toAddBefore = new MixData()
                            {
                                Type = MixData.MixType.Range,
                                Index = m.Index,
                                IndexEnd = m.Index + listIndex - 1,
                                ListType = type,
                            };
                            toAddAfter = new MixData()
                            {
                                Type = MixData.MixType.Range,
                                Index = m.Index + listIndex,
                                IndexEnd = m.Index + m.Count() - 1,
                                ListType = type,
                            };
                        }
                        else
                        {
                            toAddAfter = new MixData()
                            {
                                Type = MixData.MixType.CompleteList,
                                ListType = type,
                                Index = m.Index,
                                IndexEnd = m.Index + m.Count() - 1
                            };
                        }
                        break;
                    }
                    else
                    {
                        curGlobalIndex += m.Count();
                        ++currentIndex;
                    }
                }
                else
                {
                    // A single-item segment at the target position is pushed after the new one
                    // rather than split.
                    if (globalIndex == curGlobalIndex)
                    {
                        listIndex = m.Index;
                        type = m.ListType;
                        break;
                    }
                    ++curGlobalIndex;
                    ++currentIndex;
                }
            }

            // A split span is replaced by its leading part, the new item and its trailing part;
            // otherwise the new segment goes before the segment found at globalIndex, or at the
            // end when none matched.
            if (replace)
            {
                mix.RemoveAt(currentIndex);
                // A default MixData means no leading part was built, which happens when the insert
                // falls at the start of the span.
                if (!toAddBefore.Equals(new MixData()))
                {
                    mix.Insert(currentIndex, toAddBefore);
                    ++currentIndex;
                }
                mix.Insert(currentIndex, toAdd);
                ++currentIndex;
                if (!toAddAfter.Equals(new MixData()))
                {
                    mix.Insert(currentIndex, toAddAfter);
                    ++currentIndex;
                }
            }
            else
                mix.Insert(currentIndex, toAdd);
        }

        private void RemoveFromMix(int globalIndex)
        {
            int start = 0;
            int currentIndex = 0;
            int index = Unknown;
            foreach (MixData m in mix)
            {
                // end is the segment's last flat index, since IndexEnd - Index is its count minus
                // one.
                var end = start + (m.IndexEnd - m.Index);

                if (start <= globalIndex && globalIndex <= end)
                {
                    if (m.IndexEnd - m.Index == 0)
                    {
                        mix.RemoveAt(currentIndex);
                        return;
                    }
                    index = m.Index + globalIndex - start;
                    break;
                }
                start = end + 1;
                ++currentIndex;
            }

            // globalIndex must fall inside some segment; MixData is a struct, so the copy edited
            // below is written back by removing and reinserting it.
            MixData toReplace = mix.ElementAt(currentIndex);

            // Removing either end of a span shrinks it by one, while a middle item splits it, e.g.
            // Range 2..6 losing source index 4 becomes 2..3 followed by a new Range 5..6.
            if (index == toReplace.IndexEnd)
            {
                if (toReplace.Type == MixData.MixType.CompleteList)
                    toReplace.Type = MixData.MixType.Range;
                --toReplace.IndexEnd;
            }
            else if (index == toReplace.Index)
            {
                if (toReplace.Type == MixData.MixType.CompleteList)
                    toReplace.Type = MixData.MixType.Range;
                ++toReplace.Index;
            }
            else
            {
                MixData toAdd = new MixData()
                {
                    Type = MixData.MixType.Range,
                    ListType = toReplace.ListType,
                    Index = index+1,
                    IndexEnd = toReplace.IndexEnd
                };
                toReplace.IndexEnd = index-1;
                mix.Insert(currentIndex + 1, toAdd);
            }
            mix.RemoveAt(currentIndex);
            mix.Insert(currentIndex, toReplace);
        }

        /// <summary>
        /// Registers the orphan list on first use, then adds the item at its end.
        /// </summary>
        private void AddOrphan(T item)
        {
            if (!listByType.ContainsKey(Unknown))
                RegisterList(Unknown, new List<T>());

            (listByType[Unknown] as List<T>).Add(item);
        }

        /// <summary>
        /// Returns the first list in dictionary order that contains the item, with its key in type,
        /// or null and a null type when none does.
        /// </summary>
        private IEnumerable<T> GetEntryList (T item, out object type)
        {
            foreach(var l in listByType)
            {
                if (l.Value.Contains(item))
                {
                    type = l.Key;
                    return l.Value;
                }
            }
            type = null;
            return null;
        }
    }
}
