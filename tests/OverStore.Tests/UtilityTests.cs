/*
 * Tests for KeyHelper.MultipartKey and CacheEnumerable. Keys built from named parts are equal,
 * with equal hash codes, when their values match; part names compare without regard to case while
 * string values keep case. A key can be read back as an IRecord by name. Duplicate names, even
 * when they differ only in case, throw ArgumentException, and an empty name throws
 * ArgumentNullException. CacheEnumerable pulls each source item only once across partial and
 * repeated enumerations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OverStore.Runtime.Storage;
using Xunit;

namespace OverStore.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void MultipartKeysWithEqualPartsAreEqualAndReadBackByName()
        {
            var key = KeyHelper.MultipartKey(1.As("Order"), "A".As("Line"));
            // Only the case of the part names differs, which still gives an equal key.
            var same = KeyHelper.MultipartKey(1.As("ORDER"), "A".As("line"));
            var key3 = KeyHelper.MultipartKey(1.As("Order"), "A".As("Line"), 2L.As("Part"));

            Assert.Equal(key, same);
            Assert.Equal(key.GetHashCode(), same.GetHashCode());
            // Values differ only in case ("a" against "A"), and the keys are not equal.
            Assert.NotEqual(key, KeyHelper.MultipartKey(1.As("Order"), "a".As("Line")));
            Assert.Equal(key3, KeyHelper.MultipartKey(1.As("Order"), "A".As("Line"), 2L.As("Part")));
            Assert.NotEqual(key3, KeyHelper.MultipartKey(1.As("Order"), "A".As("Line"), 3L.As("Part")));

            object value;
            IRecord record = key3;
            // Lookup by name ignores case: part finds the Part entry.
            Assert.True(record.TryGetValue("part", out value));
            Assert.Equal(2L, value);
            Assert.True(record.TryGetValue("Line", out value));
            Assert.Equal("A", value);
            Assert.False(record.TryGetValue("Other", out value));
        }

        [Fact]
        public void MultipartKeyRejectsDuplicateOrEmptyNames()
        {
            Assert.Throws<ArgumentException>(() => KeyHelper.MultipartKey(1.As("Id"), 2.As("ID")));
            Assert.Throws<ArgumentException>(() => KeyHelper.MultipartKey(1.As("A"), 2.As("B"), 3.As("a")));
            Assert.Throws<ArgumentNullException>(() => KeyHelper.MultipartKey(1.As(""), 2.As("B")));
        }

        [Fact]
        public void CacheEnumerableEnumeratesTheSourceOnce()
        {
            var reads = 0;
            // reads counts how many items are pulled from the source.
            var cache = new CacheEnumerable<int>(Enumerable.Range(1, 3).Select(i => { reads++; return i; }));

            Assert.Equal(new[] { 1, 2 }, cache.Take(2));
            Assert.Equal(new[] { 1, 2, 3 }, cache);
            Assert.Equal(new[] { 1, 2, 3 }, cache);
            // Take(2) pulls two items and the first full pass pulls only the third, so the total
            // stays 3.
            Assert.Equal(3, reads);
        }
    }
}
