/*
 * Equality comparer that treats two references as equal only when they are the same object. It
 * hashes with the runtime's identity hash and ignores any overridden Equals or GetHashCode. That
 * makes it fit for dictionaries keyed by mutable collections, whose contents can change while they
 * serve as keys.
 */
namespace OverStore.Runtime.ObjectRepository
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public sealed class ReferenceEqualityComparer<T>
        : IEqualityComparer<T>, IEqualityComparer
        where T: class
    {
        /// <summary>
        /// Private constructor; the comparer holds no state, so the single Instance is shared by
        /// all users.
        /// </summary>
        private ReferenceEqualityComparer()
        {
        }

        public static ReferenceEqualityComparer<T> Instance { get; } = new ReferenceEqualityComparer<T>();

        bool IEqualityComparer.Equals(object x, object y)
        {
            return ReferenceEquals(x, y);
        }

        public bool Equals(T x, T y)
        {
            return ReferenceEquals(x, y);
        }

        int IEqualityComparer.GetHashCode(object obj)
        {
            // RuntimeHelpers.GetHashCode returns the identity hash even when the type overrides
            // GetHashCode, keeping hashes consistent with ReferenceEquals.
            return RuntimeHelpers.GetHashCode(obj);
        }

        public int GetHashCode(T obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
