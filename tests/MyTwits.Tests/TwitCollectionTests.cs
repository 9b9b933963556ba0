/*
 * Pins down how TwitCollection orders twits by creation time: newest first by default, oldest
 * first when asked, and in insertion order when sorting is off. It also checks trimming the
 * collection to a count.
 */
using System;
using System.Linq;
using MyTwits;
using Xunit;

namespace MyTwits.Tests
{
    public class TwitCollectionTests
    {
        private static readonly DateTime Noon = new DateTime(2010, 5, 1, 12, 0, 0);

        /// <summary>
        /// Makes a twit created the given number of minutes after noon, so each test can set the
        /// order with small integers.
        /// </summary>
        private static Twit At(int minutes, long id)
        {
            return new Twit { Id = id, CreatedDate = Noon.AddMinutes(minutes) };
        }

        [Fact]
        public void AddAndInsert_KeepNewestFirst()
        {
            var twits = new TwitCollection();
            twits.Add(At(1, 1));
            twits.Add(At(5, 2));
            twits.Add(At(3, 3));
            // A sorted collection ignores the requested index while an older twit is listed.
            twits.Insert(0, At(2, 4));

            // The twits are created at minutes 1, 5, 3 and then 2, so newest first they read 5, 3,
            // 2, 1, which by id is 2, 3, 4, 1.
            Assert.Equal(new long[] { 2, 3, 4, 1 }, twits.Select(t => t.Id));
        }

        [Fact]
        public void Add_EqualTimeGoesAfterTheExistingTwit()
        {
            var twits = new TwitCollection { At(5, 1), At(3, 2), At(1, 3) };
            twits.Add(At(3, 4));

            // The new twit at minute 3 ties with id 2 and lands after it, still ahead of the older
            // id 3.
            Assert.Equal(new long[] { 1, 2, 4, 3 }, twits.Select(t => t.Id));
        }

        [Fact]
        public void OtherSortOrders_AscendingSortsAndNoneKeepsTheIndex()
        {
            var ascending = new TwitCollection(SortOrder.Ascending) { At(5, 1), At(1, 2), At(3, 3) };
            Assert.Equal(new long[] { 2, 3, 1 }, ascending.Select(t => t.Id));

            var unsorted = new TwitCollection(SortOrder.None) { At(5, 1), At(1, 2) };
            unsorted.Insert(0, At(3, 3));
            // With sorting off, Insert(0) puts id 3 ahead of the two twits that were added before
            // it.
            Assert.Equal(new long[] { 3, 1, 2 }, unsorted.Select(t => t.Id));
        }

        [Fact]
        public void TruncateAfter_DropsTheOldest()
        {
            var twits = new TwitCollection { At(1, 1), At(2, 2), At(3, 3), At(4, 4), At(5, 5) };

            twits.TruncateAfter(3);
            Assert.Equal(new long[] { 5, 4, 3 }, twits.Select(t => t.Id));

            // Asking to keep more twits than the collection holds leaves it unchanged.
            twits.TruncateAfter(10);
            Assert.Equal(3, twits.Count);
        }
    }
}
