using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace OverStore.CompositeIdentifiers
{
    /// <summary>
    /// Composite key of three named parts; part names compare case-insensitively (ordinal), while
    /// part values compare with the default equality comparer of their type.
    /// </summary>
    public class Key3<TFirst, TSecond, TThird> : Key2<TFirst, TSecond>
    {
        public Key3(
            KeyValuePair<string, TFirst> firstPart,
            KeyValuePair<string, TSecond> secondPart,
            KeyValuePair<string, TThird> thirdPart)
            : this(firstPart, secondPart, thirdPart, false)
        {
        }

        /// <summary>
        /// Passes true to the base so the two-part check is skipped there; the three-name check
        /// below covers all parts at once, unless a subclass asks to skip it as well.
        /// </summary>
        protected Key3(
            KeyValuePair<string, TFirst> firstPart,
            KeyValuePair<string, TSecond> secondPart,
            KeyValuePair<string, TThird> thirdPart,
            bool skipUniquenessCheck)
            : base(firstPart, secondPart, true)
        {
            if (!skipUniquenessCheck)
                CheckUniquenessAndNulls(firstPart.Key, secondPart.Key, thirdPart.Key);

            ThirdName = thirdPart.Key;
            Third = thirdPart.Value;
        }

        /// <summary>
        /// Leaves every part unset; used by CreateCopy, which fills the properties through the
        /// protected setters.
        /// </summary>
        protected Key3() { }

        public string ThirdName
        {
            get;
            protected set;
        }

        public TThird Third
        {
            get;
            protected set;
        }

        /// <summary>
        /// Looks up a part by name ignoring case; names not matching the third part fall through to
        /// the first and second parts.
        /// </summary>
        public override bool TryGetValue(string name, out object result)
        {
            if (StringComparer.OrdinalIgnoreCase.Equals(name, ThirdName))
            {
                result = Third;
                return true;
            }

            return base.TryGetValue(name, out result);
        }

        /// <summary>
        /// Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current System.Object</param>
        /// <returns>true if the specified System.Object is equal to the current System.Object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // When obj is not a three-part key of the same type arguments, comparison falls back
            // to the two-part rules.
            Key3<TFirst, TSecond, TThird> otherKey = obj as Key3<TFirst, TSecond, TThird>;
            if (ReferenceEquals(otherKey, null))
                return base.Equals(obj);

            return
                base.Equals(otherKey) &&
                    StringComparer.OrdinalIgnoreCase.Equals(ThirdName, otherKey.ThirdName) &&
                    EqualityComparer<TThird>.Default.Equals(Third, otherKey.Third);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current Object.</returns>
        public override int GetHashCode()
        {
            // Sums the part hashes, so the result is consistent with Equals, which also ignores
            // case in names; unchecked addition wraps on overflow rather than throwing.
            return base.GetHashCode() +
                StringComparer.OrdinalIgnoreCase.GetHashCode(ThirdName) +
                EqualityComparer<TThird>.Default.GetHashCode(Third);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Produces the base text followed by ",Name = value", formatted with the invariant
            // culture.
            return string.Join(",",
                base.ToString(),
                string.Format(CultureInfo.InvariantCulture, "{0} = {1}", ThirdName, Third));
        }

        /// <summary>
        /// Keeps the part names of this key and takes new values, without running the name
        /// uniqueness check again.
        /// </summary>
        public Key3<TFirst, TSecond, TThird> CreateCopy(TFirst first, TSecond second, TThird third)
        {
            return new Key3<TFirst, TSecond, TThird>
            {
                FirstName = FirstName,
                First = first,
                SecondName = SecondName,
                Second = second,
                ThirdName = ThirdName,
                Third = third
            };
        }
    }
}
