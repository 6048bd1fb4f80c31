using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Extensions
{
    /// <summary>
    /// Helpers for lists: keeping them in ascending order, and comparing and hashing them by content.
    /// </summary>
    public static class ExtensionMethods
    {
        public static readonly ILog Logger = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Extensions.ExtensionMethods");

        /// <summary>
        /// Two lists hold the same items in the same order; two null lists count as equal, a null
        /// list and a non-null list do not.
        /// </summary>
        public static bool ContentEquals<T>(this List<T> @this, List<T> other)
        {
            return @this == other || (@this != null && other != null && @this.SequenceEqual(other));
        }

        /// <summary>
        /// A hash of the items in order, so lists with the same items hash alike; a null list gives 0.
        /// </summary>
        public static int ContentHash<T>(this IEnumerable<T> @this)
        {
            return @this?.Aggregate(17, (hash, item) => unchecked(hash * 31 + item.GetHashCode())) ?? 0;
        }

        /// <summary>
        /// Appends or prepends without searching when the item belongs at either end. Equal items
        /// go after existing ones at the tail and before them at the head. Exceptions are logged
        /// and not rethrown, so the list can be left unchanged.
        /// </summary>
        public static void AddSorted<T>(this IList<T> @this, T item) where T : IComparable<T>
        {
            try
            {
                Logger.Info(string.Format("Add item: {0}",item));    
                if (@this.Count == 0)
                {
                    @this.Add(item);
                    return;
                }
                if (@this[@this.Count - 1].CompareTo(item) <= 0)
                {
                    @this.Add(item);
                    return;
                }
                if (@this[0].CompareTo(item) >= 0)
                {
                    @this.Insert(0, item);
                    return;
                }
                var index = @this.BinarySearch(item);
                if (index < 0)
                    index = ~index;
                @this.Insert(index, item);
            }
            catch (Exception)
            {
                Logger.Error(string.Format("AddSorted: {0}", item));
            }
        }

        /// <summary>
        /// Assumes the list is sorted in ascending order. It returns the index of a match, or the
        /// bitwise complement of the insertion point, so an item belonging at index 2 yields -3.
        /// </summary>
        public static int BinarySearch<T>(this IList<T> collection, T item) where T : IComparable<T>
        {
            var lo = 0;
            var hi = collection.Count - 1;
            while (lo <= hi)
            {
                var i = (lo + hi) / 2;
                var comparison = item.CompareTo(collection[i]);
                if (comparison == 0) return i;
                if (comparison < 0)
                    hi = i - 1;
                else
                    lo = i + 1;
            }
            return (lo + 1)*-1;
        }
    }
}
