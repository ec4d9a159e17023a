using System;
using System.Collections.Generic;
using OverStore.Runtime.Storage;

namespace OverStore
{
    /// <summary>
    /// Multipart key with 2 parts.
    /// Equality comparer is case insensitive for names and case sensitive for values.
    /// </summary>
    /// <typeparam name="TFirst">First part type.</typeparam>
    /// <typeparam name="TSecond">Second part type.</typeparam>
    public class Key2<TFirst, TSecond>:IRecord
    {
        /// <summary>
        /// First part name.
        /// </summary>
        public string FirstName { get; protected set; }

        /// <summary>
        /// First part value.
        /// </summary>
        public TFirst First { get; protected set; }

        /// <summary>
        /// Second part name.
        /// </summary>
        public string SecondName { get; protected set; }

        /// <summary>
        /// Second part value.
        /// </summary>
        public TSecond Second { get; protected set; }

        /// <summary>
        /// Create the Key2.
        /// Names must differ using StringComparer.OrdinalIgnoreCase equality comparer.
        /// </summary>
        /// <param name="firstPart">First key part.</param>
        /// <param name="secondPart">Second key part.</param>
        /// <exception cref="ArgumentNullException">firstPart.Key/secondPart.Key is null or empty.</exception>
        /// <exception cref="ArgumentException">firstPart.Key equals secondPart.Key using 
        /// StringComparer.OrdinalIgnoreCase equality comparer.</exception>
        public Key2(KeyValuePair<string, TFirst> firstPart, KeyValuePair<string, TSecond> secondPart):
            this(firstPart, secondPart, false)
        {}

        /// <summary>
        /// Create the Key2.
        /// </summary>
        /// <param name="firstPart">First key part.</param>
        /// <param name="secondPart">Second key part.</param>
        /// <param name="skipUniquenessCheck">If true - skip string checks.</param>
        /// <exception cref="ArgumentNullException">firstPart.Key/secondPart.Key is null or empty. 
        /// Values are assigned directly if this check is skipped.
        /// </exception>
        /// <exception cref="ArgumentException">firstPart.Key equals secondPart.Key using 
        /// StringComparer.OrdinalIgnoreCase equality comparer.
        /// Values are assigned directly if this check is skipped.
        /// </exception>
        protected Key2(KeyValuePair<string, TFirst> firstPart, KeyValuePair<string, TSecond> secondPart, bool skipUniquenessCheck):this()
        {
            // Derived keys pass true and then check all of their names together, so that a clash
            // with a later part is caught as well.
            if(!skipUniquenessCheck)
                CheckUniquenessAndNulls(firstPart.Key, secondPart.Key);
            // When the check is skipped, null or duplicate names are stored as given.
            FirstName = firstPart.Key;
            First = firstPart.Value;
            SecondName = secondPart.Key;
            Second = secondPart.Value;
        }

        /// <summary>
        /// Create an empty Key2. All fields are null reference (and not checked in setters).
        /// </summary>
        protected Key2()
        {}

        /// <summary>
        /// The explicit implementation forwards to the virtual method, so overrides in Key3 are
        /// also reached through IRecord.
        /// </summary>
        bool IRecord.TryGetValue(string name, out object result)
        {
            return TryGetValue(name, out result);
        }

        /// <summary>
        /// Get the value by the part name. If name is invalid - return false. Else return value and true.
        /// Equality comparer to compare names is StringComparer.OrdinalIgnoreCase.
        /// </summary>
        /// <param name="name">Value part name.</param>
        /// <param name="value">Result.</param>
        /// <returns>Is part found or not.</returns>
        public virtual bool TryGetValue(string name, out object value)
        {
            // The first part is tested first, so if the two names are equal after a skipped check,
            // the second part can never be read.
            if(StringComparer.OrdinalIgnoreCase.Equals(name, FirstName))
            {
                value = First;
                return true;
            }
            else if(StringComparer.OrdinalIgnoreCase.Equals(name, SecondName))
            {
                value = Second;
                return true;
            }
            else
            {
                // value is reset to null on a miss so the out parameter is always assigned.
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Check names are not empty and are unique.
        /// </summary>
        /// <param name="names">Names to check. An empty array may be specified.</param>
        /// <exception cref="ArgumentNullException">A value in names is null/empty.</exception>
        /// <exception cref="ArgumentException">A value in names is equal by 
        /// StringComparer.OrdinalIgnoreCase.Equals to another value.</exception>
        protected static void CheckUniquenessAndNulls(params string[] names)
        {
            // Each name is compared only with the names after it. For three names that means pairs
            // (0,1), (0,2) and (1,2).
            for(int firstIndex = 0; firstIndex < names.Length; firstIndex++)
            {
                //Check !nulls
                if(string.IsNullOrEmpty(names[firstIndex]))
                    throw new ArgumentNullException(string.Format("Name at index {0} is null or empty", firstIndex));
                //Check equality of names
                for(int secondIndex = firstIndex + 1; secondIndex < names.Length; secondIndex++)
                    if(StringComparer.OrdinalIgnoreCase.Equals(names[firstIndex], names[secondIndex]))
                        throw new ArgumentException(
                            string.Format("Names at index {0} and {1} are equal [{2}]", firstIndex, secondIndex,
                                          names[firstIndex]));
            }
        }

        /// <summary>
        /// ToString implementation.
        /// </summary>
        /// <returns>Values converted to string in format Name = Value,Name = Value.</returns>
        public override string ToString()
        {
            return string.Join(",", new[]
                {
                    string.Format("{0} = {1}", FirstName, First),
                    string.Format("{0} = {1}", SecondName, Second)
                });
        }

        /// <summary>
        /// Object equality test.
        /// </summary>
        /// <param name="obj">Another object to test with.</param>
        /// <returns>The test result.</returns>
        public override bool Equals(object obj)
        {
            // Keys of different types, such as a Key2 and a Key3, are never equal, so equality
            // stays symmetric and agrees with the hash codes.
            Key2<TFirst, TSecond> toCompare = obj as Key2<TFirst, TSecond>;
            if(object.ReferenceEquals(toCompare, null) || toCompare.GetType() != GetType())
                return base.Equals(obj);
            return StringComparer.OrdinalIgnoreCase.Equals(FirstName, toCompare.FirstName)
                   && EqualityComparer<TFirst>.Default.Equals(First, toCompare.First)
                   && StringComparer.OrdinalIgnoreCase.Equals(SecondName, toCompare.SecondName)
                   && EqualityComparer<TSecond>.Default.Equals(Second, toCompare.Second);
        }

        /// <summary>
        /// Get the object hash code.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // The sum may overflow, which wraps in an unchecked context. Equal keys still produce
            // equal hashes, because names are hashed case-insensitively, the same way Equals
            // compares them.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(FirstName)
                    + EqualityComparer<TFirst>.Default.GetHashCode(First)
                    + StringComparer.OrdinalIgnoreCase.GetHashCode(SecondName)
                    + EqualityComparer<TSecond>.Default.GetHashCode(Second);
        }

        /// <summary>
        /// Create the new Key2 Id.
        /// </summary>
        /// <param name="first">First value.</param>
        /// <param name="second">Second value.</param>
        /// <returns>The new key.</returns>
        public Key2<TFirst, TSecond> CreateCopy(TFirst first, TSecond second)
        {
            // Names are copied from this key and not rechecked; only the values change.
            return new Key2<TFirst, TSecond>
                       {
                           FirstName = FirstName, First = first, SecondName = SecondName, Second = second
                       };
        }
    }
}
