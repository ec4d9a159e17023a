/*
 * Factory helpers that build aggregate-set configurations for an instance type. The result is
 * either a composite that groups several aggregate configurations, or a single aggregate reached
 * through an accessor or a property name, together with a work mode.
 */
namespace OverStore.Configuration.Primitives
{
	using System;
	using OverStore.Configuration.Repository.AggregateSet;
	using OverStore.Runtime.Accessors;
	using OverStore.Runtime.Repository.AggregateSet;

	public static partial class New
	{
		public static class Aggregate
		{
			public static IAggregateSetConfiguration<TInstance> Composite<TInstance>(params IAggregateSetConfiguration<TInstance>[] aggregates) where TInstance : class
			{
				// A null array and an empty array both throw ArgumentNullException; the caller's
				// array is stored as it is, not copied.
				if (aggregates == null || aggregates.Length == 0) throw new ArgumentNullException("aggregates");
				return new CompositeAggregateSetConfiguration<TInstance> { Aggregates = aggregates };
			}

			public static IAggregateSetConfiguration<TInstance> Create<TInstance, TAggregate>(ITypedAccessor<TInstance, TAggregate> accessor, AggregateWorkMode mode)
				where TInstance : class
				where TAggregate : class
			{
				if (accessor == null) throw new ArgumentNullException("accessor");

				return new AggregateConfiguration<TInstance, TAggregate>
				       	{
				       		WorkMode = mode,
				       		AggregateAccessor = accessor,
				       	};
			}

			/// <summary>
			/// Same as the accessor overload, but wraps propertyName in a PropertyAccessor; a null
			/// or empty name is rejected before the accessor is built.
			/// </summary>
			public static IAggregateSetConfiguration<TInstance> Create<TInstance, TAggregate>(string propertyName, AggregateWorkMode mode)
				where TInstance : class
				where TAggregate : class
			{
				if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");

				return new AggregateConfiguration<TInstance, TAggregate>
				       	{
				       		WorkMode = mode,
				       		AggregateAccessor = new PropertyAccessor<TInstance, TAggregate>(propertyName),
				       	};
			}
		}
	}
}
