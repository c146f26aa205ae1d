/*
 * Checks the range methods of BatchObservableCollection, a Replace method on an
 * ObservableCollection, and the MapChanged events of ObservableDictionary. The handlers record
 * each event's action or change, so the assertions count one Reset per batched change and none
 * when a call changes nothing.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Tortenex.CrmDesktop.Universal;
using Windows.Foundation.Collections;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Universal
{
    public class BatchObservableCollectionTests
    {
        [Fact]
        public void RangeChangesRaiseOneResetEach()
        {
            var items = new BatchObservableCollection<int>(new[] { 1, 2 });
            var events = new List<NotifyCollectionChangedAction>();
            items.CollectionChanged += (_, e) => events.Add(e.Action);

            items.AddRange(new[] { 3, 4 });
            items.InsertRange(0, new[] { 0 });
            // 2 is removed and the absent 9 is ignored: [0, 1, 2, 3, 4] becomes [0, 1, 3, 4] with
            // a single Reset.
            items.RemoveRange(new[] { 2, 9 });
            Assert.Equal(new[] { 0, 1, 3, 4 }, items);

            // Replaces the contents with the items above 1, here 3 and 4.
            items.Reset(items.Where(i => i > 1));
            Assert.Equal(new[] { 3, 4 }, items);
            // Four Resets in all: one each for AddRange, InsertRange, RemoveRange and Reset.
            Assert.Equal(Enumerable.Repeat(NotifyCollectionChangedAction.Reset, 4), events);

            // Nothing changed, nothing raised.
            items.AddRange(Array.Empty<int>());
            // 42 is not in the list, so nothing is removed and no event is raised.
            items.RemoveRange(new[] { 42 });
            Assert.Equal(4, events.Count);
        }

        [Fact]
        public void ReplaceDumblogicHandsABatchCollectionTheWholeList()
        {
            var items = new BatchObservableCollection<string>(new[] { "a", "b", "c" });
            int raised = 0;
            items.CollectionChanged += (_, _) => raised++;

            // The whole list is replaced with one event rather than one per item.
            items.ReplaceDumblogic(new List<string> { "x", "y" });
            Assert.Equal(new[] { "x", "y" }, items);
            Assert.Equal(1, raised);
        }

        [Fact]
        public void ReplaceDropsAFirstItemThatIsNoLongerWanted()
        {
            var items = new ObservableCollection<string>(new[] { "a", "b" });

            // "a" is not in the new list and is dropped; "b" stays, and "c" is added after it.
            items.Replace(new[] { "b", "c" });
            Assert.Equal(new[] { "b", "c" }, items);
        }

        [Fact]
        public void ObservableDictionaryReportsEachChangeWithItsKey()
        {
            var map = new ObservableDictionary<string, int>();
            var changes = new List<(CollectionChange, string)>();
            map.MapChanged += (_, e) => changes.Add((e.CollectionChange, e.Key));

            map.Add("a", 1);
            map["a"] = 2;
            map.Remove("a");

            Assert.Equal(CollectionChange.ItemInserted, changes[0].Item1);
            Assert.Equal("a", changes[0].Item2);
            Assert.Equal(CollectionChange.ItemChanged, changes[1].Item1);
            // The last change recorded is the removal.
            Assert.Equal(CollectionChange.ItemRemoved, changes[^1].Item1);
        }
    }
}
