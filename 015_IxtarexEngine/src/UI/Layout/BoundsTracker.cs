/*
 * Keeps a sparse, index-keyed record of item bounds for a list that scrolls along one main axis,
 * and turns the measured part into an estimate of the full content extent and into scroll
 * positions. Bounds are written through the IList members, but only a contiguous run from
 * FirstKnownIndex to LastKnownIndex counts as known; entries outside it stay stored yet are hidden
 * from most readers. Content bounds are recomputed lazily: writes set needUpdateContentBounds, and
 * the next read unions the known bounds and pads both ends with sizes predicted from an average
 * group size. Scroll positions are negated distances of an item's leading edge from the view's
 * leading edge, and GetIndexAtContentPosition maps them back. The extension class supplies
 * axis-aware edge access and the tolerance used to skip near-identical writes.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine.UI.Layout
{
    /// <summary>
    /// Behaves as a list of Count rectangles with sparse storage: Count comes from the count field,
    /// not from how many entries are stored, so indexes never written read back as
    /// Rectangle.Invalid.
    /// </summary>
    internal class BoundsTracker : IList<Rectangle>
    {
        /// <summary>
        /// Bounds by item index in content coordinates. Entries can sit outside the known range,
        /// either left above LastKnownIndex by FlagDirty or written at an index not adjacent to the
        /// range, so readers filter by the range themselves.
        /// </summary>
        Dictionary<int, Rectangle> BoundsEntries { get; set; } = new Dictionary<int, Rectangle>();
        /// <summary>
        /// Cached translations kept apart from the bounds. OffsetFromIndex reads Positions[index]
        /// for every entry it moves, so each stored entry at or after its startIndex needs a cached
        /// position or the dictionary indexer throws.
        /// </summary>
        Dictionary<int, Vector3> Positions { get; set; } = new Dictionary<int, Vector3>();
        /// <summary>
        /// int.MaxValue here and -1 for LastKnownIndex mean nothing is known; SetAtIndex grows the
        /// range by one index at either end only, which keeps it contiguous.
        /// </summary>
        public int FirstKnownIndex { get; private set; } = int.MaxValue;
        public int LastKnownIndex { get; private set; } = -1;
        /// <summary>
        /// Set by any change that may move content bounds and cleared at the start of
        /// UpdateContentBounds, which the getters below run on demand.
        /// </summary>
        bool needUpdateContentBounds = true;
        Rectangle knownContentBounds = Rectangle.Invalid;
        /// <summary>
        /// This is the size of one group of BoundsPerGroup items along the main axis, not of one
        /// item, and Invalidate does not reset it, so predictions keep the last measured average.
        /// </summary>
        float averageBoundsSize; // average bounds width/height to allow offscreen elements size estimation
        /// <summary>
        /// Known bounds padded along the main axis with predicted extents of the unmeasured items
        /// before and after the known range.
        /// </summary>
        Rectangle contentBounds;
        Rectangle viewBounds;
        Rectangle outBounds;
        Vector3 contentOffset;

        public BoundsTracker()
        {
        }

        Rectangle GetKnowContentBounds()
        {
            if (needUpdateContentBounds)
            {
                UpdateContentBounds();
            }

            return knownContentBounds;
        }

        public Rectangle KnownContentBounds => GetKnowContentBounds();
        
        Rectangle GetContentBounds()
        {
            if (needUpdateContentBounds)
            {
                UpdateContentBounds();
            }

            return contentBounds;
        }

        public Rectangle ContentBounds => GetContentBounds();

        /// <summary>
        /// Uses both the X and Y of ContentOffset whatever MainOrientation is.
        /// </summary>
        public Rectangle OffsettedContentBounds
            => new Rectangle(ContentBounds.X + contentOffset.X, ContentBounds.Y + contentOffset.Y, ContentBounds.Width, ContentBounds.Height);

        public Rectangle ViewBounds
        {
            get => viewBounds;
            set => viewBounds = value;
        }

        public Rectangle OutBounds
        {
            get => outBounds;
            set => outBounds = value;
        }

        public Vector3 ContentOffset
        {
            get => contentOffset;
            set => contentOffset = value;
        }

        /// <summary>
        /// Reads or writes only the main-axis component of ContentOffset; the cross-axis component
        /// is left untouched.
        /// </summary>
        public float ContentMainAxisOffset
        {
            get => MainOrientation == Orientation.Vertical ? contentOffset.Y : contentOffset.X;
            set
            {
                if (MainOrientation == Orientation.Vertical)
                    contentOffset.Y = value;
                else
                    contentOffset.X = value;
            }
        }

        /// <summary>
        /// The private setters here and on ContentMaxEdge and ContentSize patch contentBounds
        /// directly without setting needUpdateContentBounds, so a later recompute overwrites
        /// whatever they wrote.
        /// </summary>
        public float ContentMinEdge
        {
            get => ContentBounds.GetMinEdge(MainOrientation);
            private set => contentBounds = contentBounds.SetMinEdge(MainOrientation, value);
        }

        public float ContentMaxEdge
        {
            get => ContentBounds.GetMaxEdge(MainOrientation);
            private set => contentBounds = contentBounds.SetMaxEdge(MainOrientation, value);
        }

        public float ContentSize
        {
            get => ContentMaxEdge - ContentMinEdge;
            private set => ContentMaxEdge = ContentMinEdge + value;
        }

        public float ViewMinEdge
        {
            get => ViewBounds.GetMinEdge(MainOrientation);
            set => viewBounds = viewBounds.SetMinEdge(MainOrientation, value);
        }

        public float ViewMaxEdge
        {
            get => ViewBounds.GetMaxEdge(MainOrientation);
            set => viewBounds = viewBounds.SetMaxEdge(MainOrientation, value);
        }

        public float ViewSize => ViewMaxEdge - ViewMinEdge;

        /// <summary>
        /// Fraction of the content the view shows, for example 300 / 1000 = 0.3; zero when the
        /// content has no size.
        /// </summary>
        public float ViewRatio => ContentSize != 0 ? ViewSize / ContentSize : 0;

        public float MainOrientationBoundsSpacing { get; set; }

        public float OutMinEdge => outBounds.GetMinEdge(MainOrientation);

        public float OutMaxEdge => outBounds.GetMaxEdge(MainOrientation);

        /// <summary>
        /// Chooses the axis for every edge helper; the extension methods treat any value other than
        /// Vertical as horizontal.
        /// </summary>
        public Orientation MainOrientation { get; set; }

        /// <summary>
        /// Offset that aligns the content's trailing edge with the view's: content 0..1000 in a
        /// view 0..300 gives 300 - 1000 = -700. Content that fits in the view cannot scroll, so the
        /// end equals the beginning.
        /// </summary>
        public float PositionAtEnd => ContentSize > ViewSize ? ViewMaxEdge - ContentMaxEdge : PositionAtBeginning;

        /// <summary>
        /// Offset that aligns the content's leading edge with the view's: ContentMinEdge 0 and
        /// ViewMinEdge 20 give 20.
        /// </summary>
        public float PositionAtBeginning => -ContentShift;

        /// <summary>
        /// Progress from beginning (0) to end (1): in the example above an offset of -350 gives
        /// (-350 - 0) / -700 = 0.5. Returns 1 when there is no content or no travel, so it never
        /// divides by zero.
        /// </summary>
        public float PositionRatio => (ContentSize == 0 || TravelRange == 0) ? 1 : (ContentMainAxisOffset - PositionAtBeginning) / TravelRange;
    
        public float TravelRange => PositionAtEnd - PositionAtBeginning;

        private float ContentShift => ContentMinEdge - ViewMinEdge;

        /// <summary>
        /// Union on both axes of every valid entry inside the known range; when nothing qualifies
        /// it returns a default Rectangle, not Rectangle.Invalid.
        /// </summary>
        private Rectangle KnownContentBoundsFromEntries
        {
            get
            {
                if (BoundsEntries.Count <= 0 || LastKnownIndex < 0)
                    return new Rectangle();

                var entriesBounds = from entry in BoundsEntries
                              where entry.Key <= LastKnownIndex && entry.Key >= FirstKnownIndex && entry.Value != Rectangle.Invalid
                              select entry;

                if (entriesBounds.Count() <= 0)
                    return new Rectangle();

                var minX = entriesBounds.Min(b => b.Value.X);
                var minY = entriesBounds.Min(b => b.Value.Y);
                var maxX = entriesBounds.Max(b => b.Value.Right);
                var maxY = entriesBounds.Max(b => b.Value.Bottom);

                return new Rectangle(minX, minY, maxX - minX, maxY - minY);
            }
        }

        /// <summary>
        /// These read KnownContentBounds, which only recomputes while the flag is set; inside
        /// UpdateContentBounds the flag is already cleared, so they see the value assigned there.
        /// </summary>
        private float KnownContentMinEdge => KnownContentBounds.GetMinEdge(MainOrientation);

        private float KnownContentMaxEdge => KnownContentBounds.GetMaxEdge(MainOrientation);

        private float KnownContentSize => KnownContentMaxEdge - KnownContentMinEdge;

        /// <summary>
        /// Items that share one step along the main axis, such as items per row in a vertical grid;
        /// averages and predictions count groups, not items. It is used as a divisor and modulus,
        /// so it must be at least 1.
        /// </summary>
        public int BoundsPerGroup { get; set; } = 1;

        public DisplayObject CoordinateSpace { get; set; }

        /// <summary>
        /// Moves every stored entry from startIndex on, and its cached position, by offset along
        /// the main axis. Nothing happens for a zero offset or when startIndex lies past the known
        /// range.
        /// </summary>
        public void OffsetFromIndex(int startIndex, float offset)
        {
            if (offset == 0 || LastKnownIndex < startIndex)
                return;

            // Copied with ToArray so the loop is not enumerating BoundsEntries while SetAtIndex
            // writes to it.
            var affectedBounds = (from entry in BoundsEntries where entry.Key >= startIndex select entry).ToArray();
            foreach (var entry in affectedBounds)
            {
                var bounds = entry.Value;
                var index = entry.Key;
                var cachedPosition = Positions[index];

                if (MainOrientation == Orientation.Vertical)
                {
                    bounds.Y += offset;
                    cachedPosition.Y += offset;
                }
                else
                {
                    bounds.X += offset;
                    cachedPosition.X += offset;
                }

                // updateKnownRange is false, so moving an entry never extends the known range.
                SetAtIndex(index, bounds, false);
                SetCachedPositionAtIndex(index, cachedPosition);
            }

            if (startIndex == 0)
            {
                knownContentBounds.SetMinEdge(MainOrientation, knownContentBounds.GetMinEdge(MainOrientation) + offset);
                ContentMinEdge = KnownContentMinEdge;
            }

            knownContentBounds.SetMaxEdge(MainOrientation, knownContentBounds.GetMaxEdge(MainOrientation) + offset);
            ContentMaxEdge += offset;
            // The edge changes above only patch the cached values; the flag makes the next read
            // recompute both bounds from the moved entries.
            needUpdateContentBounds = true;
        }

        public void SetCachedPositionAtIndex(int index, Vector3 translation)
        {
            Positions[index] = translation;
        }

        /// <summary>
        /// Returns Vector3.NaN when there is no cached position or the index is outside the known
        /// range, so callers test for NaN or call HasCachedPositionAtIndex first.
        /// </summary>
        public Vector3 GetCachedPositionAtIndex(int index)
        {
            if (HasCachedPositionAtIndex(index))
                return Positions[index];
            else
                return Vector3.NaN;
        }

        /// <summary>
        /// A position left outside the known range by FlagDirty counts as missing even though it is
        /// still in Positions.
        /// </summary>
        public bool HasCachedPositionAtIndex(int index)
        {
            return Positions.ContainsKey(index) && index >= FirstKnownIndex && index <= LastKnownIndex;
        }

        /// <summary>
        /// Returns the main-axis content offset that puts the leading edge of item index on the
        /// view's leading edge: an item starting at 300 with ViewMinEdge 0 gives -300. Unmeasured
        /// items get an edge estimated from averageBoundsSize, and with count zero the edge is
        /// taken as 0.
        /// </summary>
        public float GetContentPositionAtIndex(int index)
        {
            Rectangle bounds = GetAtIndex(index);
            float contentAxisPosition = 0;

            if (count > 0)
            {
                // if bounds for given index are not even predicted, return offset for prediction
                if (!bounds.IsValid)
                {
                    // Before the range, with FirstKnownIndex 5 starting at 550, average 100,
                    // spacing 10 and index 3, PredictSize(2, 4, true) = 210 gives 340. Inside the
                    // range with the entry missing, index 4 gives ContentMinEdge + PredictSize(5,
                    // 0) - 100 = ContentMinEdge + 440.
                    if (index > LastKnownIndex)
                    {
                        // estimate position from last known bounds
                        float prediction = PredictSize(index - LastKnownIndex, LastKnownIndex + 1, false);
                        // With LastKnownIndex 9 starting at 900, average 100, spacing 10 and index
                        // 11: PredictSize(2, 10) = 2 * 100 + 10 = 210, so the edge is 900 + 210 +
                        // 10 = 1120.
                        contentAxisPosition = GetAtIndex(LastKnownIndex).GetMinEdge(MainOrientation) + prediction + MainOrientationBoundsSpacing;
                    }
                    else if (index < FirstKnownIndex)
                    {
                        // estimate position from first known bounds
                        contentAxisPosition = GetAtIndex(FirstKnownIndex).GetMinEdge(MainOrientation) - PredictSize(FirstKnownIndex - index, FirstKnownIndex - 1, true);
                    }
                    else
                    {
                        // estimate position from average size (yes, it'll be jumping on each step)
                        contentAxisPosition = ContentMinEdge + PredictSize(index + 1, 0, false) - averageBoundsSize;
                    }
                }
                else
                {
                    contentAxisPosition = bounds.GetMinEdge(MainOrientation);   
                }
            }

            // Adjust computed position in order to keep the content bounds in sync with the content position 
            // This will trigger a fixed rebound by the container when it lands back on an element at the left/top border of the view 
            contentAxisPosition -= ViewMinEdge;

            return -contentAxisPosition;  // invert position since it decreases when scrolling twoards the end of the rect
        }

        /// <summary>
        /// Hit-tests every stored entry, hidden ones included, on the main axis; when a shared edge
        /// matches two entries, the result is whichever the dictionary yields first.
        /// </summary>
        public int GetIndexAtContentPosition(float position)
        {
            var index = -1;
            // Convert the content offset back to a distance from the view's leading edge; this is the
            // inverse of GetContentPositionAtIndex.
            position *= -1;
            var boundsPosition = position + ViewMinEdge;

            IEnumerable<int> hitEntries;
            if (MainOrientation == Orientation.Vertical)
            {
                hitEntries = from entry in BoundsEntries
                             where entry.Value.Top <= boundsPosition && entry.Value.Bottom >= boundsPosition
                             select entry.Key;
            }
            else
            {
                hitEntries = from entry in BoundsEntries
                             where entry.Value.Left <= boundsPosition && entry.Value.Right >= boundsPosition
                             select entry.Key;
            }

            // With no hit, empty content maps to 0; otherwise the index is scaled from the
            // offset's share of ContentSize: offset -500 with ContentShift 0, ContentSize 2000 and
            // count 100 gives round(500 / 2000 * 100) = 25. The estimate is not clamped to
            // 0..Count-1.
            if (hitEntries.Count() > 0)
                index = hitEntries.First();
            else if (ContentSize == 0)
                index = 0;
            else
                index = (int)Math.Round((position - ContentShift) / ContentSize * count); // estimate index

            return index;
        }

        /// <summary>
        /// Entries above LastKnownIndex are hidden unless returnDirty is set, which is how
        /// FlagDirty discards bounds without deleting them; there is no lower check, so entries
        /// below FirstKnownIndex still come back.
        /// </summary>
        internal Rectangle GetAtIndex(int index, bool returnDirty = false)
        {
            if (BoundsEntries.ContainsKey(index) && (index <= LastKnownIndex || returnDirty))
                return BoundsEntries[index];
            else
                return Rectangle.Invalid;
        }

        /// <summary>
        /// Stores bounds only when they differ from the visible entry by more than IsSimilarTo's
        /// tolerance, so tiny jitter triggers no recompute. On an empty tracker, writing 5 then 6
        /// gives range 5..6; a write at 8 is stored but hidden until 7 is written and 8 is written
        /// again.
        /// </summary>
        void SetAtIndex(int index, Rectangle bounds, bool updateKnownRange = true)
        {
            if (!bounds.IsSimilarTo(GetAtIndex(index)))
            {
                BoundsEntries[index] = bounds;
                needUpdateContentBounds = true;
            }
            {
                var updateBounds = false;

                if (updateKnownRange)
                {
                    if (LastKnownIndex == -1 || index == LastKnownIndex + 1)
                    {
                        updateBounds = true;
                        // append to end
                        LastKnownIndex = index;
                    }
                    // After FlagDirty or Invalidate FirstKnownIndex is int.MaxValue again, so the
                    // next write sets the range start to its index even inside the old range.
                    if (FirstKnownIndex == int.MaxValue || index == FirstKnownIndex - 1)
                    {
                        updateBounds = true;
                        // FirstKnownindex not yet set
                        // append to beginning
                        FirstKnownIndex = index;
                    }
                }
                if (updateBounds)
                    needUpdateContentBounds = true;
            }
        }

        /// <summary>
        /// The flag is cleared first because ContentMinEdge and the other getters used below read
        /// ContentBounds, which would otherwise call this method again.
        /// </summary>
        private void UpdateContentBounds()
        {
            needUpdateContentBounds = false;

            // Empty list: the content collapses to zero size at its current leading edge.
            if (Count == 0)
            {
                ContentMaxEdge = ContentMinEdge;
                return;
            }

            // Unmeasured items on each side of the known range: Count 50 with range 10..19 gives
            // 10 before and 30 after.
            var knownCount = LastKnownIndex - FirstKnownIndex + 1;
            var knownBefore = FirstKnownIndex;
            var knownAfter = Count - (LastKnownIndex + 1);

            // Must be assigned before KnownContentSize is read below, since with the flag cleared
            // KnownContentBounds just returns this field.
            knownContentBounds = KnownContentBoundsFromEntries;

            if (knownCount > 0 && KnownContentSize > 0)
            {
                // With BoundsPerGroup 3, spacing 10 and 7 known items spanning 210:
                // usedBoundsCount is 6, two groups leave one gap of 10, and the average is (210 -
                // 10) * 3 / 6 = 100. With one item per group, 4 items spanning 430 give (430 - 30)
                // / 4 = 100.
                var usedBoundsCount = knownCount - knownCount % BoundsPerGroup; // filter out bounds that don't take up additional space (wrapped items)
                var prevGroupsSpacing = (usedBoundsCount / BoundsPerGroup - 1) * MainOrientationBoundsSpacing;  //  spacing between bounds that we use to calculate average
                // With fewer known items than one full group, the previous average is kept.
                if (usedBoundsCount > 0)
                    averageBoundsSize = (KnownContentSize - prevGroupsSpacing) * BoundsPerGroup / usedBoundsCount;   // update average child size
            }

            var sizeBefore = PredictSize(knownBefore, FirstKnownIndex - 1, true);
            var sizeAfter = PredictSize(knownAfter, LastKnownIndex + 1);
            ContentMinEdge = KnownContentMinEdge - sizeBefore;
            ContentMaxEdge = KnownContentMaxEdge + sizeAfter;
        }


        // predicts full encompassing size of last "count" specified bounds info
        // eg. PredictSize(3, boundsTracker.Count - 1) - predicts size consumed by last 3 bounds info pieces
        // parameters can used in conjunction to predict size based on any range of untracked bounds eg.
        // PredictSize(10, boundsTracker.FirstKnownIndex - 1, true) - predicts size that will be consumed up to 10 bounds before first known index info
        // PredictSize(200, boundsTracker.LastKnownIndex + 1) - predicts size that will be consumed up to 200 bounds after last known index info
        private float PredictSize(int count, int fromIndex = 0, bool sizeBeforeIndex = false)
        {
            if (count == 0)
                return 0;

            // estimate unfinished group at fromIndex
            var groupStart = fromIndex - fromIndex % BoundsPerGroup;
            // Items that share a group with a known item add no extent. Before: with
            // BoundsPerGroup 3, fromIndex 4 and count 5, items 3 and 4 share the group of item 5,
            // leaving 3 items, one group. After: fromIndex 7 and count 5 round groupStart from 6
            // up to 9, dropping items 7 and 8, again one group.
            if (sizeBeforeIndex)
                count -= (fromIndex + 1) % BoundsPerGroup;
            else
            {
                if (groupStart < fromIndex)
                    groupStart += BoundsPerGroup;  // end information inside a group
                count -= groupStart - fromIndex;
            }

            var numPredictedGroups = (int)Math.Ceiling(count / (float)BoundsPerGroup);
            if (numPredictedGroups <= 0)
                return 0;
            // Groups are joined by spacing: three groups of average 100 with spacing 10 take 3 *
            // 100 + 2 * 10 = 320.
            return averageBoundsSize * numPredictedGroups + MainOrientationBoundsSpacing * (numPredictedGroups - 1);
        }

        /// <summary>
        /// Tests overlap on the main axis only, with strict comparisons, so touching does not fit:
        /// Top 100 to Bottom 200 against a container starting at 200 gives false. Any other
        /// orientation value uses a full intersection test.
        /// </summary>
        public bool BoundsFits(Rectangle bounds, Rectangle containerBounds)
        {
            if (MainOrientation == Orientation.Vertical)
                return bounds.Top < containerBounds.Bottom && bounds.Bottom > containerBounds.Top;
            else if (MainOrientation == Orientation.Horizontal)
                return bounds.Left < containerBounds.Right && bounds.Right > containerBounds.Left;
            else
                return bounds.Intersects(containerBounds);
        }

        /// <summary>
        /// Marks bounds from fromIndex on as stale without deleting them: with LastKnownIndex 20,
        /// FlagDirty(10) leaves 9, and Min keeps it from ever growing here.
        /// </summary>
        public void FlagDirty(int fromIndex = 0)
        {
            LastKnownIndex = Math.Min(fromIndex - 1, LastKnownIndex);
            FirstKnownIndex = int.MaxValue;
            needUpdateContentBounds = true;
        }

        /// <summary>
        /// Matches by value across all stored entries, hidden ones included; with duplicates the
        /// key is whichever match the dictionary yields first.
        /// </summary>
        public int IndexOf(Rectangle item)
        {
            if (BoundsEntries.ContainsValue(item))
            {
                return BoundsEntries
                    .Where(kvp => kvp.Value == item)
                    .FirstOrDefault().Key;
            }

            return -1;
        }

        /// <summary>
        /// Shifts entries up one slot from the end, writes the item without growing the known
        /// range, then moves range ends at or after index. Shifting reads through GetAtIndex, so
        /// entries above LastKnownIndex move as Rectangle.Invalid.
        /// </summary>
        public void Insert(int index, Rectangle item)
        {
            count++;
            for (var i = count - 1; i > index; --i)
                SetAtIndex(i, GetAtIndex(i - 1), false);
            SetAtIndex(index, item, false);
            if (FirstKnownIndex > index)
                FirstKnownIndex++;
            if (LastKnownIndex >= index)
                LastKnownIndex++;
        }

        /// <summary>
        /// Shifts later entries down over index, removes the freed last key and pulls range ends
        /// after index back by one; hidden entries again move as Rectangle.Invalid.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (index < 0 || index >= count)
                throw new IndexOutOfRangeException();

            for (int i = index; i < count - 1; ++i)
                SetAtIndex(i, GetAtIndex(i + 1), false);
            BoundsEntries.Remove(count - 1);

            if (FirstKnownIndex > index)
                FirstKnownIndex--;
            if (LastKnownIndex >= index)
                LastKnownIndex--;

            count--;
        }

        /// <summary>
        /// The setter can grow the known range like Add, unlike the shifting writes in Insert and
        /// RemoveAt.
        /// </summary>
        public Rectangle this[int index]
        {
            get => GetAtIndex(index);
            set => SetAtIndex(index, value);
        }

        /// <summary>
        /// Keeps count, averageBoundsSize and the last contentBounds; only the flag forces the
        /// recompute.
        /// </summary>
        public void Invalidate()
        {
            BoundsEntries.Clear();
            Positions.Clear();
            LastKnownIndex = -1;
            FirstKnownIndex = int.MaxValue;
            knownContentBounds = Rectangle.Invalid;
            needUpdateContentBounds = true;
        }

        public bool IsIndexInKnownRange(int index)
        {
            return index >= FirstKnownIndex && index <= LastKnownIndex;
        }

        /// <summary>
        /// Logical item count, independent of BoundsEntries.Count; it sizes the predicted padding
        /// and the index estimates.
        /// </summary>
        int count;
        public int Count
        {
            get => count;
            // Any assignment, even of the same value, discards every measurement.
            set
            {
                count = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The new last item joins the known range only if the item before it was LastKnownIndex;
        /// otherwise it is stored hidden.
        /// </summary>
        public void Add(Rectangle item)
        {
            count++;
            SetAtIndex(count - 1, item);
        }

        public void Clear()
        {
            Count = 0;
        }

        public bool Contains(Rectangle item)
        {
            return BoundsEntries.ContainsValue(item);
        }

        /// <summary>
        /// Copies Count slots through GetAtIndex, so unwritten or hidden indexes come out as
        /// Rectangle.Invalid.
        /// </summary>
        public void CopyTo(Rectangle[] array, int arrayIndex)
        {
            if (array == null)
                throw new ArgumentNullException();
            if (arrayIndex < 0)
                throw new ArgumentOutOfRangeException();
            if (array.Length - arrayIndex < Count)
                throw new ArgumentException();

            for (var i = 0; i < Count; i++)
                array[arrayIndex + i] = GetAtIndex(i);
        }

        public bool IsReadOnly => false;

        public bool Remove(Rectangle item)
        {
            var index = IndexOf(item);
            if (index == -1)
                return false;

            RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Adds ContentShift: with ContentMinEdge 50 and ViewMinEdge 0, position 10 becomes 60.
        /// </summary>
        public float ToRelativePosition(float position)
        {
            return position + ContentShift;
        }

        /// <summary>
        /// Yields stored values in dictionary order, hidden entries included, unlike the indexer
        /// and CopyTo.
        /// </summary>
        public IEnumerator<Rectangle> GetEnumerator()
        {
            return BoundsEntries.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return BoundsEntries.Values.GetEnumerator();
        }

        /// <summary>
        /// Debug drawing: outer bounds in red, view in green, a content outline, each item tinted
        /// by whether it overlaps the view, only the outer bounds, or neither, then a scroll bar.
        /// </summary>
        public void Draw(Ixtarex.Engine.UI.Flash.Display.Graphics graphics)
        {
            graphics.Clear();

            // outer bounds
            graphics.LineStyle(Color32.Red, 1f);
            graphics.DrawRect(OutBounds);

            // view bounds
            graphics.LineStyle(Color32.Green, 1f);
            graphics.DrawRect(ViewBounds);

            // content bounds
            var contentBounds = ContentBounds;
            // The outline keeps the content size but sits at the offset itself, not at the content
            // position plus the offset.
            contentBounds.X = ContentOffset.X;
            contentBounds.Y = ContentOffset.Y;
            graphics.LineStyle(Color32.DarkGray, 1f);
            graphics.DrawRect(contentBounds);

            // content items
            graphics.LineStyle(Color32.White, 1f);
            foreach (var bounds in BoundsEntries)
            {
                var rect = bounds.Value;
                rect.X += ContentOffset.X;
                rect.Y += ContentOffset.Y;
                graphics.LineStyle(BoundsFits(rect, viewBounds) ? Color32.White : BoundsFits(rect, outBounds) ? Color32.Gray : Color32.DarkGray, 1f);
                graphics.DrawRect(rect);
            }

            // scroller bar
            var scrollBarWidth = MainOrientation == Orientation.Vertical ? 10 : OutBounds.Width;
            var scrollBarHeight = MainOrientation == Orientation.Vertical ? OutBounds.Height : 10;
            var scrollBarBg = new Rectangle(0, 0, scrollBarWidth, scrollBarHeight);
            var scrollBarFg = new Rectangle(0, 0, scrollBarWidth, scrollBarHeight);
            if (MainOrientation == Orientation.Vertical)
            {
                // The track sits one bar thickness past the outer edge. A 400 track with ViewRatio
                // 0.25 gets a 100 thumb, and PositionRatio 0.5 starts it at 0.5 * (400 - 100) =
                // 150.
                scrollBarBg.X = OutBounds.Right + scrollBarBg.Width;
                scrollBarFg.Height = scrollBarBg.Height * ViewRatio;
                scrollBarFg.Y = scrollBarBg.Y + (scrollBarBg.Height - scrollBarFg.Height) * PositionRatio;
                scrollBarFg.X = scrollBarBg.X;
            }
            else
            {
                scrollBarBg.Y = OutBounds.Bottom + scrollBarBg.Height;
                scrollBarFg.Width = scrollBarBg.Width * ViewRatio;
                scrollBarFg.X = scrollBarBg.X + (scrollBarBg.Width - scrollBarFg.Width) * PositionRatio;
                scrollBarFg.Y = scrollBarBg.Y;
            }

            graphics.LineStyle(Color32.White, 1f);
            graphics.DrawRect(scrollBarBg);
            graphics.BeginFill(Color32.White);
            graphics.DrawRect(scrollBarFg);
            graphics.EndFill();
        }
    }

    internal static class BoundsTrackerExtensions
    {
        internal static float GetMinEdge(this Rectangle rectangle, Orientation orientation)
        {
            if (orientation == Orientation.Vertical)
                return rectangle.Top;
            else
                return rectangle.Left;
        }

        /// <summary>
        /// Returns the changed rectangle; callers such as ViewMinEdge store the result back.
        /// </summary>
        internal static Rectangle SetMinEdge(this Rectangle rectangle, Orientation orientation, float value)
        {
            if (orientation == Orientation.Vertical)
                rectangle.Top = value;
            else
                rectangle.Left = value;

            return rectangle;
        }

        internal static float GetMaxEdge(this Rectangle rectangle, Orientation orientation)
        {
            if (orientation == Orientation.Vertical)
                return rectangle.Bottom;
            else
                return rectangle.Right;
        }

        internal static Rectangle SetMaxEdge(this Rectangle rectangle, Orientation orientation, float value)
        {
            if (orientation == Orientation.Vertical)
                rectangle.Bottom = value;
            else
                rectangle.Right = value;

            return rectangle;
        }

        internal static Orientation GetOpposite(this Orientation orientation)
        {
            return orientation == Orientation.Vertical ? Orientation.Horizontal : Orientation.Vertical;
        }

        // checks if both rectangles are considered similar to enough to not cause overhead from recalculations
        // imprecision is based off precision parameter
        // values like 10 equal to eliminating all values after decimal point (comparing {int}.{0-9} and {int}.{0-9} bounds)
        // values like 20 allow incremental changes between {int}.{00-49} and ({int}.{00-49} rects
        // values like 100 allow incremental changes between bounds within same decimal point value eg. {int}.{1245} == {int}.{1200}, {int}.{8968} == {int}.{9000} 
        internal static bool IsSimilarTo(this Rectangle rectangle1, Rectangle rectangle2, float precision = 20f)
        {
            // Invalid on either side never counts as similar, so a write over a missing or hidden
            // entry always happens. With precision 20, X 10.02 rounds 200.4 to 200 and 10.04
            // rounds 200.8 to 201, so the two differ.
            if (rectangle1 == Rectangle.Invalid || rectangle2 == Rectangle.Invalid)
                return false;

            return Math.Round(rectangle1.X * precision) == Math.Round(rectangle2.X * precision)
                && Math.Round(rectangle1.Y * precision) == Math.Round(rectangle2.Y * precision)
                && Math.Round(rectangle1.Width * precision) == Math.Round(rectangle2.Width * precision)
                && Math.Round(rectangle1.Height * precision) == Math.Round(rectangle2.Height * precision);
        }
    }
}
