using System;
using System.Diagnostics;

namespace OverStore.Runtime.ObjectRepository.Depot.IdentifierGenerator
{
    ///<summary>
    /// Identifier generator that uses a function to determine successive identifier value for the given instance.
    ///</summary>
    ///<remarks>
    /// <para>Be aware of that if this generator instance is associated with a <c>depot</c> and used in a multiple threaded program, you should ensure that when one thread
    /// associated with the <c>this</c> instance for a depot is running, the other does not, since it isn't thread safe.</para>
    /// <para>You shouldn't use <c>closures</c> within <c>NextIdentifierFunc</c> given as constructor parameter, because its also subject to <c>thread safe</c> concerns.</para>
    ///</remarks>
    ///<typeparam name="TInstance">The instance type of identification - identifier pairs.</typeparam>
    ///<typeparam name="TIdentifier">The identifier type of identification - identifier pairs.</typeparam>
    public sealed class DelegateIdentifierGenerator<TInstance, TIdentifier> : IIdentifierGenerator<TInstance, TIdentifier>
        where TInstance : class
    {
        /// <summary>
        /// Holds the last identifier handed out and is the input to the next call; it is mutated
        /// without locking.
        /// </summary>
        private TIdentifier _CurrentIdentifier;
        private readonly Func<TInstance, TIdentifier, TIdentifier> _NextIdentifier;

        ///<summary>
        /// Initializes a new instance of the <see cref="DelegateIdentifierGenerator{TInstance,TIdentifier}" /> class.
        ///</summary>
        ///<param name="nextIdentifierFunc">The predicate, which generates a next identifier from the passed argument.</param>
        ///<param name="startingValue">The value of the current identifier to be used as the input for <c>NextIdentifierFunc</c> generation function.</param>
        public DelegateIdentifierGenerator(Func<TInstance, TIdentifier, TIdentifier> nextIdentifierFunc, TIdentifier startingValue)
        {
            if (nextIdentifierFunc == null) throw new ArgumentNullException("nextIdentifierFunc");
            _NextIdentifier = nextIdentifierFunc;
            // The starting value is never returned itself; the first call returns the function
            // applied to it.
            _CurrentIdentifier = startingValue;
        }

        ///<summary>
        /// Gets the next identifier for the repository.
        ///</summary>
        ///<param name="instance">The instance to construct the new identifier for.</param>
        ///<returns>The identifier being identifiable as <c>instance</c>.</returns>
        public TIdentifier NextIdentifier(TInstance instance)
        {
            // Only checked in debug builds; in release a null instance reaches the function.
            Debug.Assert(!((object)instance == null), "Generating identifier for null instance.");
            // Each call moves the state forward, even when the caller discards the result, so
            // skipped values are never reused.
            _CurrentIdentifier = _NextIdentifier(instance, _CurrentIdentifier);
            return _CurrentIdentifier;
        }
    }
}
