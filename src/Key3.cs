using System;
using System.Collections.Generic;

namespace OverStore
{
    /// <summary>
    /// Multipart key with 3 parts.
    /// Equality comparer is case insensitive for names and case sensitive for values.
    /// </summary>
    /// <typeparam name="TFirst">First part type.</typeparam>
    /// <typeparam name="TSecond">Second part type.</typeparam>
    /// <typeparam name="TThird">Third part type.</typeparam>
    public class Key3<TFirst, TSecond, TThird>:Key2<TFirst, TSecond>
    {
        /// <summary>
        /// Third part name.
        /// </summary>
        public string ThirdName { get; protected set; }

        /// <summary>
        /// Third part value.
        /// </summary>
        public TThird Third { get; protected set; }

        /// <summary>
        /// Create the Key3.
        /// </summary>
        /// <param name="firstPart">First key part.</param>
        /// <param name="secondPart">Second key part.</param>
        /// <param name="thirdPart">Third key part.</param>
        /// <param name="skipUniquenessCheck">If true - skip string checks.</param>
        protected Key3(KeyValuePair<string, TFirst> firstPart, KeyValuePair<string, TSecond> secondPart, KeyValuePair<string, TThird> thirdPart, bool skipUniquenessCheck)
            :base(firstPart, secondPart, true)
        {
            // The base constructor skipped its own check so that all three names are tested here
            // at once. Example: "Id", "Code", "id" fails at indices 0 and 2.
            if(!skipUniquenessCheck)
                CheckUniquenessAndNulls(firstPart.Key, secondPart.Key, thirdPart.Key);
            ThirdName = thirdPart.Key;
            Third = thirdPart.Value;
        }

        /// <summary>
        /// Create the Key3.
        /// </summary>
        /// <param name="firstPart">First key part.</param>
        /// <param name="secondPart">Second key part.</param>
        /// <param name="thirdPart">Third key part.</param>
        public Key3(KeyValuePair<string, TFirst> firstPart, KeyValuePair<string, TSecond> secondPart, KeyValuePair<string, TThird> thirdPart) : this(firstPart, secondPart, thirdPart, false)
        {}

        /// <summary>
        /// Create an empty Key3. All fields are null reference (and not checked in setters).
        /// </summary>
        protected Key3()
        {}

        /// <summary>
        /// Get the value by the part name. If name is invalid - return false. Else return value and true. 
        /// Equality comparer to compare names is StringComparer.OrdinalIgnoreCase.
        /// </summary>
        /// <param name="name">Value part name.</param>
        /// <param name="value">Result.</param>
        /// <returns>Is part found or not.</returns>
        public override bool TryGetValue(string name, out object value)
        {
            // The third name is tried before the first two, so if names were allowed to clash, the
            // third part would win.
            if (StringComparer.OrdinalIgnoreCase.Equals(name, ThirdName))
            {
                value = Third;
                return true;
            }
            // Unmatched names fall through to the first two parts.
            return base.TryGetValue(name, out value);
        }

        /// <summary>
        /// Object equality test.
        /// </summary>
        /// <param name="obj">Another object to test with.</param>
        /// <returns>The test result.</returns>
        public override bool Equals(object obj)
        {
            // A Key2 that is not a Key3 falls back to Key2.Equals, which finds the types differ.
            Key3<TFirst, TSecond, TThird> toCompare = obj as Key3<TFirst, TSecond, TThird>;
            if (object.ReferenceEquals(toCompare, null))
                return base.Equals(obj);
            // base.Equals receives a Key3 here, so the first two names and values are compared as
            // well.
            return base.Equals(toCompare) && StringComparer.OrdinalIgnoreCase.Equals(ThirdName, toCompare.ThirdName)
                   && EqualityComparer<TThird>.Default.Equals(Third, toCompare.Third);
        }

        /// <summary>
        /// Get the object hash code.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // The hash builds on the Key2 sum, so keys that are equal as Key3 always share a hash.
            return base.GetHashCode() + StringComparer.OrdinalIgnoreCase.GetHashCode(ThirdName)
                    + EqualityComparer<TThird>.Default.GetHashCode(Third);
        }

        /// <summary>
        /// ToString implementation.
        /// </summary>
        /// <returns>Values converted to string in format Name = Value,Name = Value.</returns>
        public override string ToString()
        {
            return string.Join(",", new[]{base.ToString(), string.Format("{0} = {1}", ThirdName, Third)});
        }

        /// <summary>
        /// Create the new Key3 Id.
        /// </summary>
        /// <param name="first">First value.</param>
        /// <param name="second">Second value.</param>
        /// <param name="third">Third value.</param>
        /// <returns>The new key.</returns>
        public Key3<TFirst, TSecond, TThird> CreateCopy(TFirst first, TSecond second, TThird third)
        {
            // The protected setters allow this initializer from inside the class; the names are
            // copied without a uniqueness check.
            return new Key3<TFirst, TSecond, TThird>()
                       {
                           FirstName = FirstName, First = first, 
                           SecondName = SecondName, Second = second, 
                           ThirdName = ThirdName, Third = third
                       };
        }
    }
}
