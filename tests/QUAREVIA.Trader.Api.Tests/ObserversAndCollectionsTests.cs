/*
 * Exercises observer and collection helpers directly, without servers: a resubscription held back
 * until a refresh, a resubscription that waits for data, strong and weak state aggregation, a
 * most-recently-used list, a filtered view of a collection and a two-way map.
 */
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Framework.Domain.Data.Collections;
using QUAREVIA.Framework.Domain.Data.Observers;
using QUAREVIA.Framework.Domain.DataContract.Observers;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    public class ObserversAndCollectionsTests
    {
        /// <summary>
        /// A state with a data request in progress; a ConstantObserver given it reports no data
        /// yet.
        /// </summary>
        private static readonly ObserverState _requested = new ObserverState(ObserverStatus.DataRequestInProgress, "requested");

        [Fact]
        public void RefreshableObserverPassesOnAResubscriptionAtTheNextRefresh()
        {
            var repository = new RefreshableItemsRepository();
            var source = ResubscribableObserver<int>.Create(new ConstantObserver<int>(1));
            var observer = RefreshableObserver<int>.Create(source, repository);
            var seen = new List<int>();
            observer.LastChanged += (sender, e) => seen.Add(e.Data);

            // The resubscription marks the repository invalid, while the refreshable observer
            // still gives the old value 1.
            source.Resubscribe(new ConstantObserver<int>(2));
            Assert.True(repository.IsInvalidated);
            Assert.Equal(1, observer.GetLast());

            // Refresh takes up the new value and NotifyListeners raises LastChanged; seen holds
            // only 2, so no event came for the old value.
            repository.Refresh();
            repository.NotifyListeners();

            Assert.Equal(2, observer.GetLast());
            Assert.Equal(new[] { 2 }, seen);
        }

        [Fact]
        public void ResubscriptionWaitsUntilTheNextObserverHasData()
        {
            var source = ResubscribableObserver<int>.Create(new ConstantObserver<int>(1));

            // The next observer is still requesting its data, so the source keeps the old
            // observer's value 1 and its DataAvailable state.
            source.Resubscribe(new ConstantObserver<int>(_requested));

            Assert.Equal(1, source.GetLast());
            Assert.Equal(ObserverStatus.DataAvailable, source.GetState().Status);
        }

        [Fact]
        public void StrongAggregatorNeedsAllAndWeakAggregatorAnyProvider()
        {
            var providers = new IObserverStateProvider[]
            {
                new ObserverStateProvider<int>(new ConstantObserver<int>(1), "available"),
                new ObserverStateProvider<int>(new ConstantObserver<int>(_requested), "requested")
            };

            // With one provider available and one still requesting, the strong aggregator reports
            // the request in progress and the weak one reports data available.
            Assert.Equal(ObserverStatus.DataRequestInProgress, StateAggregator.CreateStrongAggregator().GetCompositeState(providers).Status);
            Assert.Equal(ObserverStatus.DataAvailable, StateAggregator.CreateWeakAggregator().GetCompositeState(providers).Status);
        }

        [Fact]
        public void MostRecentlyUsedCollectionMovesAnItemToTheTopAndDropsTheOldest()
        {
            // Capacity 3; SetMostRecentItem puts each item at the front, so after the loop the
            // list is 3, 2, 1.
            var mru = new CollectionMRU<int>(3);
            foreach (int item in new[] { 1, 2, 3 })
            {
                mru.SetMostRecentItem(item);
            }

            // 1 is already in the list, so it moves to the front with no duplicate: 3, 2, 1
            // becomes 1, 3, 2.
            mru.SetMostRecentItem(1);
            Assert.Equal(new[] { 1, 3, 2 }, mru.ToArray());

            // A new item at full capacity pushes out the last one, 2: 4, 1, 3.
            mru.SetMostRecentItem(4);
            Assert.Equal(new[] { 4, 1, 3 }, mru.ToArray());

            // Unlike SetMostRecentItem, Add puts 5 at the end in place of the last item 3, and the
            // size stays 3.
            mru.Add(5);
            Assert.Equal(new[] { 4, 1, 5 }, mru.ToArray());
        }

        [Fact]
        public void FilteredWrapperFollowsTheWrappedCollection()
        {
            var numbers = new CollectionBase<int>(true) { 1, 2, 3, 4 };
            var even = new FilteredCollectionWrapper<int>(numbers);
            even.ApplyFilter(number => number % 2 == 0, true);

            numbers.Add(6);
            numbers.Add(6);
            numbers.Remove(2);
            numbers[0] = 8;

            // The view follows every change: it drops 2, shows 8 in place of 1 at the first
            // position, and shows a single 6 after the two Add(6) calls.
            Assert.Equal(new[] { 8, 4, 6 }, even.ToArray());
        }

        [Fact]
        public void DualMapFindsBothWaysAndForgetsBothOnRemove()
        {
            var map = new DualMap<string, int>();
            map.Add("one", 1);
            map.Add("two", 2);

            // Removing by key also drops the reverse entry, so neither lookup finds one or 1,
            // while two still maps both ways.
            map.Remove("one");

            Assert.Equal("two", map.GetKey(2));
            int value;
            Assert.False(map.TryGetValue("one", out value));
            string key;
            Assert.False(map.TryGetKey(1, out key));
        }
    }
}
