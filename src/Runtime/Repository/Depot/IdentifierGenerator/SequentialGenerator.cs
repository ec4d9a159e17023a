using System;
using System.Diagnostics;

namespace OverStore.Runtime.Repository.Depot.IdentifierGenerator
{
    /// <summary>
    /// Identifier generator for Int32 identifiers.
    /// Returns the sequential values.
    /// </summary>
    /// <typeparam name="TInstance">Instance type.</typeparam>
    public sealed class SequentialGenerator<TInstance> : IIdentifierGenerator<TInstance, int>
        where TInstance : class
    {
        private int _CurrentValue;
        private readonly int _Increment;

        /// <summary>
        /// Initialize the generator.
        /// </summary>
        /// <param name="startingValue">Starting identifier value.</param>
        /// <param name="increment">Identifier increment value.</param>
        /// <exception cref="ArgumentOutOfRangeException">increment=0</exception>
        public SequentialGenerator(int startingValue, int increment)
        {
            // Zero is rejected because every identifier would then be the same. A negative
            // increment is allowed and counts down.
            if (increment == 0)
                throw new ArgumentOutOfRangeException("increment", "Increment can't be zero.");
            _CurrentValue = startingValue;
            _Increment = increment;
        }
        
        /// <summary>
        /// Get the next identifier.
        /// </summary>
        /// <param name="instance">Instance to get the identifier for.</param>
        /// <returns>The next identifier.</returns>
        public int NextIdentifier(TInstance instance)
        {
            Debug.Assert(instance != null, "Generates identifier for null instance.");
            // The starting value is never returned. With start 0 and increment 1, the first call
            // returns 1. Past int.MaxValue the value wraps in an unchecked context. The update is
            // not synchronised.
            _CurrentValue += _Increment;
            return _CurrentValue;
        }
    }
}
