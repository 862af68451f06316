/*
 * Exercises NumberSet, a set of integers from zero up to a size given at construction. The tests
 * cover adding, duplicates, membership, the order in which GetOneItem hands items out, removal
 * down to empty, and the range of accepted items and sizes.
 */
using System;
using LANNOLOR.Amelia.Tools.DelineationEngine;
using Xunit;

namespace CatchmentDelineationEngine.Tests
{
    public class NumberSetTests
    {
        [Theory]
        [InlineData(100)]
        [InlineData(65535 * 32 + 1)]
        public void AddRemoveAndGetOneItemFollowTheWordChain(int size)
        {
            var set = new NumberSet(size);
            // For size 100, high is 99 and middle is 95. For 2,097,121, high is 2,097,120 and
            // middle is 1,048,605.
            int high = size - 1, middle = size / 2 + 45;
            set.AddItem(high);
            set.AddItem(middle);
            // Adding an item already present leaves Count at 2.
            set.AddItem(high);
            Assert.Equal(2, set.Count);
            Assert.True(set.Contains(middle));
            Assert.False(set.Contains(middle - 1));
            // The word that became non-empty first comes first, not the smallest item.
            Assert.Equal(high, set.GetOneItem());
            set.RemoveItem(high);
            Assert.Equal(middle, set.GetOneItem());
            set.RemoveItem(middle);
            // Removing an item that is no longer present is expected not to throw.
            set.RemoveItem(middle);
            Assert.Equal(0, set.Count);
            Assert.True(set.IsEmpty);
            Assert.Equal("Set is empty.", Assert.Throws<Exception>(() => set.GetOneItem()).Message);
            set.AddItem(middle);
            Assert.Equal(middle, set.GetOneItem());
        }

        [Fact]
        public void OutOfRangeItemsAndSizesThrow()
        {
            var set = new NumberSet(100);
            // For size 100, 127 is accepted and 128 is not: valid items run up to the size rounded
            // up to a multiple of 64, minus one.
            set.AddItem(127);
            Assert.Throws<ArgumentOutOfRangeException>(() => set.AddItem(128));
            Assert.Throws<ArgumentOutOfRangeException>(() => set.Contains(-1));
            Assert.Throws<ArgumentOutOfRangeException>(() => set.RemoveItem(128));
            // Here (2,097,120 + 64) / 64 * 64 is 2,097,152, the size 2,097,121 rounded up to a
            // multiple of 64, so it is the first item refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => new NumberSet(65535 * 32 + 1).AddItem((65535 * 32 + 64) / 64 * 64));
            // A size of zero is refused at construction.
            Assert.Throws<ArgumentOutOfRangeException>(() => new NumberSet(0));
        }
    }
}
