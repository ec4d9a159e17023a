/*
 * Builds one aggregate set out of several child aggregate set configurations. CreateAggregateSet
 * asks each configured child to create its own set with the same context and passes the resulting
 * list to CompositeAggregate. Validate reports a missing Aggregates collection and then folds the
 * validation of each child into the same result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OverStore.Configuration.Repository.AggregateSet;
using OverStore.Configuration.Validation;
using OverStore.Exceptions;
using OverStore.Runtime.Repository.AggregateSet;

namespace OverStore.Configuration
{
    /// <summary>
    /// Exposes composite aggregate set configuration.
    /// </summary>
    /// <typeparam name="TInstance">Type of persistent object.</typeparam>
    public sealed class CompositeAggregateSetConfiguration<TInstance>
        : IAggregateSetConfiguration<TInstance>, ISupportValidation
        where TInstance : class
    {
        #region Constructors
        /// <summary>
        /// Creates new type of aggregate set configuration.
        /// </summary>
        public CompositeAggregateSetConfiguration()
        {
            // Starts with an empty list, so a new configuration passes both checks and yields a
            // composite with no children.
            Aggregates = new List<IAggregateSetConfiguration<TInstance>>();
        }
        #endregion

        #region Other properties
        /// <summary>
        /// Gets or sets collection of aggregate sets that build composite set.
        /// </summary>
        public IEnumerable<IAggregateSetConfiguration<TInstance>> Aggregates
        { get; set; }

        #endregion

        #region IAggregateSetConfiguration<TInstance> Members
        /// <summary>
        /// Creates composite aggregate set.
        /// </summary>
        public IAggregateSet<TInstance> CreateAggregateSet(Runtime.OverStoreContext.IOverStoreContext currentContext)
        {
            // Null context is rejected here, before any child is asked to create its set.
            if (currentContext == null)
                throw new ArgumentNullException("currentContext");
            // Aggregates is a settable property, so null is possible; an empty collection is
            // accepted.
            if (Aggregates == null)
                throw new ConfigurationException("Aggregates are missing.", this);

            // ToList runs every child's CreateAggregateSet once, now, so the composite holds
            // finished sets and a failing child throws during this call; a null element fails
            // inside the lambda.
            return new CompositeAggregate<TInstance>(
                Aggregates
                .Select(a => a.CreateAggregateSet(currentContext))
                .ToList());
        }
        #endregion

        #region ISupportValidation Members

        /// <summary>
        /// Collects problems instead of throwing, covering the same null check that
        /// CreateAggregateSet throws on.
        /// </summary>
        public ValidationResult Validate()
        {
            var result = new ValidationResult(this)
                .AddError(Aggregates == null, "Aggregates are missing.");
            // Skipped when Aggregates is null, because the error has already been recorded and
            // enumerating null would throw.
            if (Aggregates != null)
            {
                // Each child's own validation is nested under this result, so errors are reported
                // for the whole tree.
                foreach (var aggregate in Aggregates)
                    result.ValidateToNestedResult(aggregate);
            }
            return result;
        }

        #endregion
    }
}
