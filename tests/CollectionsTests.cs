/*
 * Checks the observable collections by driving each one through a fixed sequence of changes and
 * comparing the recorded notifications, in order, with the expected ones. The list test records
 * its observer callbacks through Recorder and its events in a separate list. The set test checks
 * the sender and counts the events. The last test adds and removes through the untyped ISet
 * interface.
 */
using System.Collections.Generic;
using Ixtarex.Collections;
using Xunit;

namespace Tests
{
    public class CollectionsTests
    {
        /// <summary>
        /// Turns each observer callback into a string made of a prefix, the item and the index, so
        /// the whole call order can be compared with one array; the collection argument is ignored.
        /// </summary>
        private class Recorder : ICollectionObserver<string>
        {
            public readonly List<string> Calls = new List<string>();
            public void OnBeforeItemAdded(ObservableCollection<string> c, string item, int index) { Calls.Add($"before+{item}@{index}"); }
            public void OnItemAdded(ObservableCollection<string> c, string item, int index) { Calls.Add($"+{item}@{index}"); }
            public void OnBeforeItemRemoved(ObservableCollection<string> c, string item, int index) { Calls.Add($"before-{item}@{index}"); }
            public void OnItemRemoved(ObservableCollection<string> c, string item, int index) { Calls.Add($"-{item}@{index}"); }
        }

        [Fact]
        public void ObservableListTellsItsObserverAndSubscribersOfEachChange()
        {
            var observer = new Recorder();
            var list = new ObservableList<string>(observer);
            var events = new List<string>();
            list.ItemAdded += e => events.Add($"+{e.Item}@{e.Index}");
            list.ItemRemoved += e => events.Add($"-{e.Item}@{e.Index}");

            list.Add("a");
            list.Add("c");
            // Inserting at 1 puts b between a and c, so the list is a, b, c; removing a then
            // shifts c to index 1, which is why RemoveAt(1) reports c@1 and leaves only b.
            list.Insert(1, "b");
            list.Remove("a");
            list.RemoveAt(1);

            Assert.Equal(new[] { "b" }, list);
            // The observer gets a before call ahead of each change, while the event subscribers
            // hear only the change itself.
            Assert.Equal(new[] { "before+a@0", "+a@0", "before+c@1", "+c@1", "before+b@1", "+b@1",
                "before-a@0", "-a@0", "before-c@1", "-c@1" }, observer.Calls);
            Assert.Equal(new[] { "+a@0", "+c@1", "+b@1", "-a@0", "-c@1" }, events);
        }

        [Fact]
        public void ObservableListInsertAtTheEndRaisesChangingBeforeChanged()
        {
            var list = new ObservableList<string>();
            var events = new List<string>();
            list.Changing += () => events.Add("changing");
            list.Changed += () => events.Add("changed");

            // Index 0 on the empty list and index 1 after one insert both equal Count, so each
            // call appends and still raises Changing then Changed once.
            list.Insert(0, "a");
            list.Insert(1, "b");

            Assert.Equal(new[] { "a", "b" }, list);
            Assert.Equal(new[] { "changing", "changed", "changing", "changed" }, events);
        }

        [Fact]
        public void ObservableHashSetRaisesOnlyForRealChanges()
        {
            var owner = new object();
            var set = new ObservableHashSet<int>(owner);
            var events = new List<string>();
            set.ItemAdded += (s, e) => { Assert.Same(owner, s); events.Add("+" + e.Item); };
            set.ItemRemoved += (s, e) => events.Add("-" + e.Item);
            int changed = 0;
            set.Changed += (s, e) => changed++;

            Assert.True(set.Add(1));
            Assert.False(set.Add(1));
            set.ReplaceWith(new[] { 2, 3 });
            Assert.False(set.Remove(7));
            set.SymmetricExceptWith(new[] { 3, 4 });

            Assert.Equal(new[] { 2, 4 }, new SortedSet<int>(set));
            Assert.Equal(new[] { "+1", "-1", "+2", "+3", "-3", "+4" }, events);
            // The expected count is 3: the first Add, ReplaceWith and SymmetricExceptWith each
            // raise Changed once, however many items they touch, and the duplicate Add and the
            // Remove of an absent 7 raise nothing.
            Assert.Equal(3, changed);
        }

        [Fact]
        public void UntypedSetAddsAndRemovesThroughISet()
        {
            ISet set = new Ixtarex.Collections.HashSet<string>();
            Assert.True(set.AddItem("x"));
            Assert.False(set.AddItem("x"));
            Assert.True(set.RemoveItem("x"));
            Assert.Throws<System.InvalidCastException>(() => set.AddItem(5));
        }
    }
}
