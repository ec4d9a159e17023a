/*
 * Gathers the settings for a storage-backed object reader: one required default read variant and
 * any number of parameterized read variants. Parameterized variants are kept as factory delegates
 * that take the context. Those added through a typed configuration are also remembered, so that
 * validation can descend into them. CreateComponent first checks the context and the default
 * variant. It then builds the default variant, calls every factory in the order it was added, and
 * hands the results and the context's logger to StorageObjectReader. The ObjectReaderBase route
 * forwards to the typed route, so both build the same kind of reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OverStore.Configuration.Internal;
using OverStore.Configuration.Validation;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.ObjectReader;
using OverStore.Runtime.ObjectReader.ReadVariants;
using OverStore.Runtime.Repository;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.ObjectReader
{
	/// <summary>
	/// Configuration of StorageReader
	/// </summary>
	public sealed class StorageObjectReaderConfiguration<TItem, TItemIdentifier> : IComponentConfiguration<ObjectReader<TItem>>, IComponentConfiguration<ObjectReaderBase>, ISupportValidation
		where TItem : class
	{
		/// <summary>
		/// Stays null until it is set; while it is null, CreateComponent throws a configuration
		/// exception and Validate reports an error.
		/// </summary>
		private IComponentConfiguration<DefaultReadVariantBase<TItem>> _DefaultReadVariant;
		/// <summary>
		/// Every factory here is called once per CreateComponent call, in the order of
		/// registration, always with the context passed to that call.
		/// </summary>
		private readonly List<Func<IOverStoreContext, object>> _ParameterizedVariantFactoryMethods = new List<Func<IOverStoreContext, object>>();
		/// <summary>
		/// Only variants added through the generic overload land here; a bare delegate has no
		/// configuration, so Validate cannot check it.
		/// </summary>
		private readonly List<object> _ParameterizedVariansConfigurations = new List<object>();
		/// <summary>
		/// Default read variant
		/// </summary>
		public IComponentConfiguration<DefaultReadVariantBase<TItem>> DefaultReadVariant
		{
			get { return _DefaultReadVariant; }
			set { _DefaultReadVariant = value; }
		}
		/// <summary>
		/// Prepares parameterized read variant for further use, by factoring object of variant.
		/// </summary>
		public StorageObjectReaderConfiguration<TItem, TItemIdentifier> AddParameterizedReadVariant<TParameter>(IComponentConfiguration<ParameterizedReadVariantBase<TItem, TParameter>> variant) where TParameter : class
		{
			if (variant == null) throw new ArgumentNullException("variant");
			// The activator turns the typed configuration into an object-returning delegate, so
			// typed and bare variants share one factory list.
			var activator = new ParameterizedRvActivator<TParameter>(variant);
			AddParameterizedReadVariant(activator.Create);
			// Stored after the delegate, so a null variant never reaches the validation list.
			_ParameterizedVariansConfigurations.Add(variant);
			return this;
		}
		/// <summary>
		/// Prepares parameterized read variant for further use, by configuration
		/// </summary>
		/// <param name="createReadVariantDelegate"></param>
		public StorageObjectReaderConfiguration<TItem, TItemIdentifier> AddParameterizedReadVariant(Func<IOverStoreContext, object> createReadVariantDelegate)
		{
			if (Object.ReferenceEquals(createReadVariantDelegate, null)) throw new ArgumentNullException("createReadVariantDelegate");
			_ParameterizedVariantFactoryMethods.Add(createReadVariantDelegate);
			return this;
		}
		ObjectReader<TItem> IComponentConfiguration<ObjectReader<TItem>>.CreateComponent(IOverStoreContext currentContext)
		{
			if (currentContext == null) throw new ArgumentNullException("currentContext");
			if (DefaultReadVariant == null) throw this.ConfigurationException("DefaultReadVariant is missing.");
			// ToList runs all factories now, before the reader is built, so an exception from any
			// factory stops creation of the reader.
			return new StorageObjectReader<TItem, TItemIdentifier>(DefaultReadVariant.CreateComponent(currentContext),
				_ParameterizedVariantFactoryMethods.Select(m => m(currentContext)).ToList(),
				currentContext.Logger);
		}
		ObjectReaderBase IComponentConfiguration<ObjectReaderBase>.CreateComponent(IOverStoreContext currentContext)
		{
			// Casting to the typed interface reuses its null checks and construction.
			return (this as IComponentConfiguration<ObjectReader<TItem>>).CreateComponent(currentContext);
		}
		ValidationResult ISupportValidation.Validate()
		{
			// Passes DefaultReadVariant == null as the error condition, then appends nested
			// results for each stored typed variant configuration.
			var result = new ValidationResult(this).AddError(DefaultReadVariant == null, "DefaultReadVariant is missing");
			foreach (var subConf in _ParameterizedVariansConfigurations)
			{
				result.ValidateToNestedResult(subConf);
			}
			return result;
		}

		/// <summary>
		/// Holds one typed variant configuration and exposes Create as an
		/// IOverStoreContext-to-object function for the factory list.
		/// </summary>
		private class ParameterizedRvActivator<TParameterType> where TParameterType : class
		{
			private readonly IComponentConfiguration<ParameterizedReadVariantBase<TItem, TParameterType>> _ReadVariantConfig;
			public ParameterizedRvActivator(IComponentConfiguration<ParameterizedReadVariantBase<TItem, TParameterType>> rvconfig)
			{
				if (object.ReferenceEquals(rvconfig, null)) throw new ArgumentNullException("rvconfig");
				_ReadVariantConfig = rvconfig;
			}
			public object Create(IOverStoreContext context)
			{
				return _ReadVariantConfig.CreateComponent(context);
			}
		}
	}
}
