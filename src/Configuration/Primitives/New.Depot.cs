/*
 * Builds functional depot configurations that say how an instance is created for a given
 * identifier, how identifiers are applied, and which generator yields new identifiers. Identifiers
 * come either from a key read off the instance (through a delegate or a named property) or from an
 * integer sequence.
 */
namespace OverStore.Configuration.Primitives
{
	using System;
	using OverStore.Configuration.Repository.Depot;
	using OverStore.Configuration.Repository.Depot.IdentifierGenerator;
	using OverStore.Runtime.Accessors;
	using Exceptions;
	using OverStore.Runtime.OverStoreContext;

	public static partial class New
	{
		public static class Depot
		{
			public static IDepotConfiguration<TInstance, TIdentifier> WithInternalKey<TInstance, TIdentifier>
				(Func<TInstance, TIdentifier> getKeyFunc, Func<TIdentifier, TInstance> createWithIdentifierFunc) where TInstance : class
			{
				if (getKeyFunc == null) throw new ArgumentNullException("getKeyFunc");
				if (createWithIdentifierFunc == null) throw new ArgumentNullException("createWithIdentifierFunc");

				// The accessor given to the generator reads through getKeyFunc, and its setter
				// ignores every write; ApplyIdentifierAction is left unset.
				return new FunctionalDepotConfiguration<TInstance, TIdentifier>
				       	{
				       		CreateWithIdentifierFunction = createWithIdentifierFunc,
				       		IdentifierGenerator = IdGenerator.InstanceGeneratedIdentifiers<TInstance,TIdentifier>(new ExpressionAccessor<TInstance,TIdentifier>(getKeyFunc,(_inst,_val)=>{}))
				       	};
			}

			public static IDepotConfiguration<TInstance, TIdentifier> WithInternalKey<TInstance, TIdentifier>(string propertyName) where TInstance : class
			{
				if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");

				// One accessor is used to apply identifiers, build instances and generate
				// identifiers, so all three work on the same property.
				var accessor = new PropertyAccessor<TInstance, TIdentifier>(propertyName);
				return new FunctionalDepotConfiguration<TInstance, TIdentifier>
				       	{
				       		ApplyIdentifierAction = accessor.SetValue,
				       		CreateWithIdentifierFunction = id =>
				       		                               	{
				       		                               		// Activator.CreateInstance<TInstance> needs a public
				       		                               		// parameterless constructor and throws
				       		                               		// MissingMethodException without one.
				       		                               		TInstance instance = Activator.CreateInstance<TInstance>();
				       		                               		accessor.SetValue(instance, id);
				       		                               		return instance;
				       		                               	},
				       		IdentifierGenerator = IdGenerator.InstanceGeneratedIdentifiers<TInstance, TIdentifier>(accessor)
				       	};
			}
			
			public static IDepotConfiguration<TInstance, int> Auto<TInstance>() where TInstance : class
			{
				// No identifier is applied to instances, and new instances are created without
				// using id. Identifiers come from a SequentialGeneratorConfiguration whose
				// StartingValue and Increment are left unset.
				return new FunctionalDepotConfiguration<TInstance, int>
				{
					ApplyIdentifierAction = (o,i)=>{},
					CreateWithIdentifierFunction = id => Activator.CreateInstance<TInstance>(),
					IdentifierGenerator = new SequentialGeneratorConfiguration<TInstance>()
				};
			}
		}
	}
}
