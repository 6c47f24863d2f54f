/*
 * These tests check the contracts the SelmeTix.Algorithm helpers are expected to keep: pool
 * creation, recycling, size limit and events; a keyed doubly linked list; a min-first priority
 * queue; string-to-id mapping; per-frame reuse of temporary objects; an owner-based flag; a
 * fetch-once cache; random picking without repeats; and clamping. Each test builds its own
 * instances and asserts only through their public calls. TrackPool and the MakeLink/Walk helpers
 * exist so the tests can watch destruction and list order. The TempObject test relies on
 * EngineLoop.Frame ending a frame, and the random test relies on seeding UnityEngine.Random so
 * each run picks the same items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelmeTix.Algorithm;
using UnityEngine;
using Xunit;

namespace ImmortalSword.Tests
{
    public class AlgorithmTests : SceneTest
    {
        private class Item { }

        /// <summary>
        /// Records instances in Destroyed instead of disposing them, so tests can see exactly which
        /// items the pool throws away. maxSize is handed straight to the base Pool.
        /// </summary>
        private class TrackPool : Pool<Item>
        {
            public readonly List<Item> Destroyed = new List<Item>();
            public TrackPool(int maxSize) : base(maxSize) { }
            protected override Item CreateInstance() => new Item();
            protected override void DestroyInstance(Item inst) => Destroyed.Add(inst);
        }

        [Fact]
        public void Pool_GetCreatesWhenEmptyAndReturnsRecycled()
        {
            var pool = new ObjectPool<Item>();
            var created = 0;
            pool.OnInstantiate += _ => created++;
            var a = pool.Get();
            Assert.Equal(1, created);
            // Recycle is expected to accept the instance and give it back on the next Get. The Get
            // after that finds the pool empty and must create again, which brings created to 2.
            Assert.True(pool.Recycle(a));
            Assert.Same(a, pool.Get());
            Assert.NotSame(a, pool.Get());
            Assert.Equal(2, created);
        }

        [Fact]
        public void Pool_PreheatRaisesOnInstantiateAndFills()
        {
            var pool = new ObjectPool<Item>();
            var created = new List<Item>();
            pool.OnInstantiate += created.Add;
            // Preheat(3) raises OnInstantiate three times up front. The three Gets that follow
            // must create nothing new and return exactly those items. Sets are compared because
            // the order is not part of the contract.
            pool.Preheat(3);
            Assert.Equal(3, created.Count);
            var got = new[] { pool.Get(), pool.Get(), pool.Get() };
            Assert.Equal(3, created.Count);
            Assert.Equal(created.ToHashSet(), got.ToHashSet());
        }

        [Fact]
        public void Pool_RecyclePastMaximumGoesToDestroyInstance()
        {
            var pool = new TrackPool(8);
            for (var i = 0; i < 8; i++) Assert.True(pool.Recycle(new Item()));
            var extra = new Item();
            // With a maximum of 8, the first eight recycles are kept. The ninth returns false and
            // goes to DestroyInstance, so Destroyed holds only extra and a later Get never returns
            // it.
            Assert.False(pool.Recycle(extra));
            Assert.Equal(new[] { extra }, pool.Destroyed);
            Assert.NotSame(extra, pool.Get());
        }

        [Fact]
        public void Pool_ClearDestroysIdleInstances()
        {
            var pool = new TrackPool(4);
            var a = new Item();
            var b = new Item();
            pool.Recycle(a);
            pool.Recycle(b);
            // Clear is expected to destroy the idle items in the order they were recycled, a then
            // b. The next Get must then build a new one.
            pool.Clear();
            Assert.Equal(new[] { a, b }, pool.Destroyed);
            var next = pool.Get();
            Assert.NotSame(a, next);
            Assert.NotSame(b, next);
        }

        [Fact]
        public void GenericPool_ThroughInterfaceRaisesBothEvents()
        {
            var pool = new GenericPool<List<int>, IList<int>>();
            var own = new List<IList<int>>();
            var baseEvents = new List<List<int>>();
            pool.OnInstantiate += own.Add;
            ((Pool<List<int>>)pool).OnInstantiate += baseEvents.Add;
            IGenericPool<IList<int>> ip = pool;
            var inst = ip.Get();
            Assert.IsType<List<int>>(inst);
            Assert.Same(inst, Assert.Single(own));
            Assert.Same(inst, Assert.Single(baseEvents));
            ip.Recycle(inst);
            Assert.Same(inst, ip.Get());
        }

        private static FastLink<int, string> MakeLink(params (int key, string value, bool first)[] items)
        {
            var link = new FastLink<int, string>();
            foreach (var (key, value, first) in items)
            {
                // Copied into a local because the Add methods take the value by ref, and a foreach
                // variable cannot be passed by ref.
                var v = value;
                if (first) link.AddFirst(key, ref v);
                else link.AddLast(key, ref v);
            }
            return link;
        }

        /// <summary>
        /// Follows Next from First until null, so it shows the list's order and proves the forward
        /// links are intact.
        /// </summary>
        private static List<string> Walk<TK>(FastLink<TK, string> link)
        {
            var result = new List<string>();
            for (var n = link.First; n != null; n = n.Next) result.Add(n.Value);
            return result;
        }

        [Fact]
        public void FastLink_AddFirstAndLastOrderAndGet()
        {
            // Trace: b is added last giving [b], a is added first giving [a, b], c is added last
            // giving [a, b, c].
            var link = MakeLink((1, "b", false), (0, "a", true), (2, "c", false));
            Assert.Equal(new[] { "a", "b", "c" }, Walk(link));
            Assert.Equal(3, link.Count);
            Assert.Equal("c", link.Last.Value);
            // Checks the back links: b's Prev is a and c's Prev is b, while the head's Prev stays
            // null.
            Assert.Equal(("a", "b"), (link.Get(1).Prev.Value, link.Last.Prev.Value));
            Assert.Null(link.First.Prev);
            Assert.Equal("b", link.Get(1).Value);
            Assert.Null(link.Get(9));
        }

        [Fact]
        public void FastLink_RemoveByKeyAndByNode()
        {
            var link = MakeLink((0, "a", false), (1, "b", false), (2, "c", false), (3, "d", false));
            link.Remove(0);
            // Removing key 9, which was never added, must change nothing and must not throw.
            link.Remove(9);
            Assert.Equal(new[] { "b", "c", "d" }, Walk(link));
            var node = link.Get(2);
            // Removing by node is expected to set the caller's variable to null and drop the key,
            // so Get(2) is null afterwards.
            link.Remove(ref node);
            Assert.Null(node);
            Assert.Null(link.Get(2));
            Assert.Equal(new[] { "b", "d" }, Walk(link));
            // A node from another list must be left alone: it stays non-null and this list's Count
            // stays 2.
            var foreign = MakeLink((1, "x", false)).Get(1);
            link.Remove(ref foreign);
            Assert.NotNull(foreign);
            Assert.Equal(2, link.Count);
            link.Remove(3);
            link.Remove(1);
            Assert.Equal(0, link.Count);
            Assert.Null(link.First);
            // A node taken before Clear no longer belongs to the list.
            link = MakeLink((5, "e", false));
            var stale = link.Get(5);
            link.Clear();
            // Removing the stale node must not push Count below 0.
            link.Remove(ref stale);
            Assert.Equal(0, link.Count);
        }

        [Fact]
        public void FastLink_IteratorWalksOnceFromHead()
        {
            var link = MakeLink((1, "b", false), (0, "a", true), (2, "c", false));
            var it = link.GetIterator();
            var seen = new List<string>();
            while (it.MoveNext()) seen.Add(it.Current);
            Assert.Equal(new[] { "a", "b", "c" }, seen);
            // An iterator over an empty list must report no element on its first MoveNext.
            Assert.False(new FastLink<int, string>().GetIterator().MoveNext());
        }

        [Fact]
        public void PriorityQueue_PopsInSortedOrderPastInitialCapacity()
        {
            var queue = new PriorityQueue<int>((ref int x, ref int y) => x.CompareTo(y));
            var rng = new System.Random(7);
            // Forty values, 0 to 19 each twice, are shuffled with fixed seed 7, so duplicates and
            // growth past the initial capacity are both exercised the same way on every run.
            var values = Enumerable.Range(0, 40).Select(i => i / 2).OrderBy(_ => rng.Next()).ToList();
            foreach (var v in values) queue.Push(v);
            Assert.Equal(40, queue.Count);
            // With x.CompareTo(y) the smallest value comes out first, so Peak must be 0 and must
            // not remove it, since Count stays 40 until the pops.
            Assert.Equal(0, queue.Peak);
            var popped = new List<int>();
            while (queue.Count > 0) popped.Add(queue.Pop());
            Assert.Equal(values.OrderBy(v => v), popped);
            // Popping an empty queue is expected to throw rather than return a default.
            Assert.ThrowsAny<Exception>(() => queue.Pop());
        }

        [Fact]
        public void StringMap_IdsAndAccessByIdAndKey()
        {
            var map = new StringMap<string>();
            Assert.Equal(0, map.StringToHash("a"));
            Assert.Equal(1, map.StringToHash("b"));
            Assert.Equal(0, map.StringToHash("a"));
            // Ids are handed out in first-seen order, so a is 0 and b is 1, and asking for a again
            // gives the same id. The empty string gives -1 and uses up no id, which is why c gets
            // 2 next.
            Assert.Equal(-1, map.StringToHash(""));
            map.Add("c", "C");
            Assert.Equal("C", map.Get(2));
            // Adding by id 1 is expected to store under b, since Get("b") then finds it.
            map.Add(1, "B");
            Assert.Equal("B", map.Get("b"));
            map.Remove("c");
            map.Remove(1);
            Assert.Null(map.Get(2));
            Assert.Null(map.Get("b"));
            map.Add("e", "E");
            map.Add("f", "F");
            // Trace: e takes id 3 and f takes id 4, so Get(4) is F.
            Assert.Equal("F", map.Get(4));
            Assert.Null(map.Get(7));
            // The test expects null for unused id 7 but an exception for id 8, and an exception
            // when adding under id -1.
            Assert.ThrowsAny<Exception>(() => map.Get(8));
            Assert.ThrowsAny<Exception>(() => map.Add(-1, "x"));
        }

        [Fact]
        public void TempObject_ReusesObjectsAfterFrame()
        {
            var temp = new TempObject<Item>();
            var a = temp.Get();
            var b = temp.Get();
            Assert.NotSame(a, b);
            // After the frame ends, the two objects handed out before it are expected back, in
            // either order.
            EngineLoop.Frame();
            var reused = new HashSet<Item> { temp.Get(), temp.Get() };
            Assert.Equal(new HashSet<Item> { a, b }, reused);
            // A third Get in the same frame finds none left to reuse and must return a new object.
            var fresh = temp.Get();
            Assert.DoesNotContain(fresh, reused);
        }

        [Fact]
        public void SharedFlag_RaisesOnFirstMarkAndLastUnmark()
        {
            var events = new List<bool>();
            var flag = new SharedFlag(events.Add);
            object u1 = new object(), u2 = new object();
            flag.Mark(u1);
            flag.Mark(u1);
            flag.Mark(u2);
            // Marks are per owner: u1 marked twice and u2 marked once raise true only once, on the
            // first mark.
            Assert.Equal(new[] { true }, events);
            flag.Unmark(new object());
            // Unmarking an owner that never marked changes nothing, and releasing u1 while u2
            // still holds raises no event.
            flag.Unmark(u1);
            Assert.Equal(new[] { true }, events);
            flag.Unmark(u2);
            // A single Unmark of u1 was enough, so releasing u2 raises false. The repeated Unmark
            // must not raise it again.
            flag.Unmark(u2);
            Assert.Equal(new[] { true, false }, events);
        }

        [Fact]
        public void DataCache_FetchesOncePerKey()
        {
            var calls = new List<int>();
            var cache = new DataCache<int, string>(id => { calls.Add(id); return "v" + id; });
            Assert.Equal("v1", cache.Get(1));
            Assert.Equal("v1", cache.Get(1));
            Assert.Equal("v2", cache.Get(2));
            Assert.Equal(new[] { 1, 2 }, calls);
        }

        [Fact]
        public void DataCache_FailedFetchIsRetried()
        {
            var calls = 0;
            var cache = new DataCache<int, string>(id =>
            {
                // The first fetch throws, and every later one returns "ok".
                if (++calls == 1) throw new InvalidOperationException();
                return "ok";
            });
            // The failure is expected to surface as null, not as an exception, and nothing is
            // cached. The next Get therefore fetches again and caches "ok", so calls ends at 2.
            Assert.Null(cache.Get(1));
            Assert.Equal("ok", cache.Get(1));
            Assert.Equal("ok", cache.Get(1));
            Assert.Equal(2, calls);
        }

        [Fact]
        public void RandomEnumerator_PicksDistinctItemsCappedAtCount()
        {
            for (var seed = 0; seed < 20; seed++)
            {
                // Seeds 0 to 19 make each run's picks repeatable while still covering several
                // different orders.
                UnityEngine.Random.InitState(seed);
                var list = Enumerable.Range(0, 10).ToList();
                var picked = new List<int>();
                foreach (var x in list.RandomEnumerator(4)) picked.Add(x);
                Assert.Equal(4, picked.Distinct().Count());
                Assert.All(picked, x => Assert.InRange(x, 0, 9));

                var all = new List<int>();
                // Asking for 15 of 10 items is capped at the count: every item comes out exactly
                // once, which sorting back to 0 through 9 proves.
                foreach (var x in list.RandomEnumerator(15)) all.Add(x);
                Assert.Equal(Enumerable.Range(0, 10), all.OrderBy(x => x));
            }
        }

        [Fact]
        public void Clamp_LimitsToRange()
        {
            Assert.Equal(5, MathEx.Clamp(5, 0, 10));
            Assert.Equal(0, MathEx.Clamp(-3, 0, 10));
            Assert.Equal(10, MathEx.Clamp(11, 0, 10));
            // The bounds are inclusive, so a value equal to the maximum stays 10.
            Assert.Equal(10, MathEx.Clamp(10, 0, 10));
        }
    }
}
