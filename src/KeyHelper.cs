using System.Collections.Generic;

namespace OverStore
{
    /// <summary>
    /// Additional methods to create the Key2, Key3.
    /// </summary>
    public static class KeyHelper
    {
        /// <summary>
        /// Create the part for for Key2/Key3 constructor.
        /// </summary>
        /// <typeparam name="TValue">Value part type.</typeparam>
        /// <param name="value">Value.</param>
        /// <param name="name">Name.</param>
        /// <returns>The Key2/Key3 part.</returns>
        public static KeyValuePair<string, TValue> As<TValue>(this TValue value, string name)
        {
            // The name is not checked here; the key constructor validates it.
            return new KeyValuePair<string, TValue>(name, value);
        }
        
        /// <summary>
        /// Create the Key2 instance.
        /// </summary>
        /// <typeparam name="TFirst">First part type.</typeparam>
        /// <typeparam name="TSecond">Second part type.</typeparam>
        /// <param name="first">First key part.</param>
        /// <param name="second">Second key part.</param>
        /// <returns>The Key2.</returns>
        public static Key2<TFirst, TSecond> MultipartKey<TFirst, TSecond>(KeyValuePair<string, TFirst> first,
                                                                         KeyValuePair<string, TSecond> second)
        {
            // This goes through the checking constructor, so empty or case-insensitively duplicate
            // names throw.
            return new Key2<TFirst, TSecond>(first, second);
        }

        /// <summary>
        /// Create the Key3 instance.
        /// </summary>
        /// <typeparam name="TFirst">First part type.</typeparam>
        /// <typeparam name="TSecond">Second part type.</typeparam>
        /// <typeparam name="TThird">Third part type.</typeparam>
        /// <param name="first">First key part.</param>
        /// <param name="second">Second key part.</param>
        /// <param name="third">Third key part.</param>
        /// <returns>The Key3.</returns>
        public static Key3<TFirst, TSecond, TThird> MultipartKey<TFirst, TSecond, TThird>(KeyValuePair<string, TFirst> first,
                                                                                         KeyValuePair<string, TSecond> second,
                                                                                         KeyValuePair<string, TThird> third)
        {
            // All three names are checked together, so a duplicate between any two of them throws
            // ArgumentException.
            return new Key3<TFirst, TSecond, TThird>(first, second, third);
        }
    }
}
