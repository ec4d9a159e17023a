/*
 * Factory helpers for identifier generators: a shared Guid generator, an integer sequence, a
 * delegate that derives each identifier, and generators that read the identifier off the instance
 * itself. The instance-based generators wrap an accessor in NextIdAccessor, whose GetIdentifier
 * matches the two-argument delegate shape that FunctionalGeneratorConfiguration stores.
 */
namespace OverStore.Configuration.Primitives
{
	using System;
	using OverStore.Configuration.Repository.Depot.IdentifierGenerator;
	using OverStore.Runtime.Accessors;

	public static partial class New
	{
		public static class IdGenerator
		{
			public static IIdentifierGeneratorConfiguration<TInstance, Guid> Guid<TInstance>() where TInstance : class
			{
				// Returns the shared Value instance, not a new configuration per call.
				return GuidGeneratorConfiguration<TInstance>.Value;
			}

			public static IIdentifierGeneratorConfiguration<TInstance, int> Seq<TInstance>(int startingValue, int increment) where TInstance : class
			{
				// Only zero is rejected; negative increments are accepted, and startingValue is
				// not checked at all.
				if (increment == 0) throw new ArgumentException("Increment should be different than zero.");

				return new SequentialGeneratorConfiguration<TInstance>
				       	{
				       		StartingValue = startingValue,
				       		Increment = increment,
				       	};
			}

			/// <summary>
			/// Stores nextIdentifier and startingValue on the configuration; the overload below
			/// leaves StartingValue unset.
			/// </summary>
			public static IIdentifierGeneratorConfiguration<TInstance, TIdentifier> Functional<TInstance, TIdentifier>
				(Func<TInstance, TIdentifier, TIdentifier> nextIdentifier,
				 TIdentifier startingValue)
				where TInstance : class
			{
				if (nextIdentifier == null) throw new ArgumentNullException("nextIdentifier");
				return new FunctionalGeneratorConfiguration<TInstance, TIdentifier>
				       	{
				       		NextIdentifierFunc = nextIdentifier,
				       		StartingValue = startingValue
				       	};
			}

			public static IIdentifierGeneratorConfiguration<TInstance, TIdentifier> Functional<TInstance, TIdentifier>
				(Func<TInstance, TIdentifier, TIdentifier> nextIdentifier)
				where TInstance : class
			{
				if (nextIdentifier == null) throw new ArgumentNullException("nextIdentifier");
				return new FunctionalGeneratorConfiguration<TInstance, TIdentifier>
				       	{
				       		NextIdentifierFunc = nextIdentifier
				       	};
			}

			/// <summary>
			/// Wraps a PropertyAccessor for propertyName, so each generated identifier is whatever
			/// that property holds on the instance.
			/// </summary>
			public static IIdentifierGeneratorConfiguration<TInstance, TIdentifier> InstanceGeneratedIdentifiers<TInstance, TIdentifier>(string propertyName) where TInstance : class
			{
				if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");

				var idAccessor = new NextIdAccessor<TInstance, TIdentifier>(new PropertyAccessor<TInstance, TIdentifier>(propertyName));

				return new FunctionalGeneratorConfiguration<TInstance, TIdentifier>
				       	{
				       		NextIdentifierFunc = idAccessor.GetIdentifier
				       	};
			}

			public static IIdentifierGeneratorConfiguration<TInstance, TIdentifier> InstanceGeneratedIdentifiers<TInstance, TIdentifier>(ITypedAccessor<TInstance, TIdentifier> identifierAccessor) where TInstance : class
			{
				// Same as the property-name overload, but takes a caller-supplied accessor;
				// Depot.WithInternalKey uses both overloads.
				if (identifierAccessor == null) throw new ArgumentNullException("identifierAccessor");

				var idAccessor = new NextIdAccessor<TInstance, TIdentifier>(identifierAccessor);

				return new FunctionalGeneratorConfiguration<TInstance, TIdentifier>
				       	{
				       		NextIdentifierFunc = idAccessor.GetIdentifier
				       	};
			}

			/// <summary>
			/// Adapts a one-argument accessor to the two-argument NextIdentifierFunc shape by
			/// discarding the second argument.
			/// </summary>
			private sealed class NextIdAccessor<TInstance, TIdentifier> where TInstance : class
			{
				private readonly ITypedAccessor<TInstance, TIdentifier> _IdentifierAccessor;

				public NextIdAccessor(ITypedAccessor<TInstance, TIdentifier> identifierAccessor)
				{
					_IdentifierAccessor = identifierAccessor;
				}

				/// <summary>
				/// Returns the accessor's current value for the instance. unused is ignored, so the
				/// result depends only on what the instance holds at call time.
				/// </summary>
				public TIdentifier GetIdentifier(TInstance instance, TIdentifier unused)
				{
					return _IdentifierAccessor.GetValue(instance);
				}
			}
		}
	}
}
