/*
 * Holds a required default read variant and any number of parameterized read variants, and turns
 * them into a StorageObjectReader for a given context. Adding a parameterized variant records it
 * twice: once as a factory delegate used by CreateObjectReader, and once as the raw configuration
 * used by Validate. The two lists therefore grow together in step. Each CreateObjectReader call
 * asks every configuration for a read variant, in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OverStore.Configuration.ObjectReader;
using OverStore.Configuration.ObjectReader.ReadVariants;
using OverStore.Configuration.Validation;
using OverStore.Exceptions;
using OverStore.Runtime.ObjectReader;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration
{
	/// <summary>
	/// Represnets read scenarios for the storage object reader (configurated via fluent API).
	/// </summary>
	/// <remarks>
	/// Use fluent interfaces to configure this object. 
	/// </remarks>
	/// <example>
	/// var objectReader = objectReaderConfiguration
	///   .DefaultReadVariant.Configuration(...)
	///   .AddParameterizedReadVariantConfiguration(parameterizedReadVariant1.Configuration(...))
	///   .AddParameterizedReadVariantConfiguration(parameterizedReadVariant2.Configuration(...));
	/// </example>
	public sealed class StorageObjectReaderConfiguration<TItem, TItemIdentifier> : IObjectReaderConfiguration<TItem>, IObjectReaderConfigurationBase, ISupportValidation
		where TItem : class
	{
		#region Fields

		/// <summary>
		/// The factories wrap each variant's CreateReadVariant behind one non-generic signature, so
		/// variants with different parameter types can sit in one list.
		/// </summary>
		private readonly List<Func<IOverStoreContext, object>> _ParameterizedVariantFactoryMethods = new List<Func<IOverStoreContext, object>>(); 
		/// <summary>
		/// Holds the same variants as the factory list, in the same order; it is used only for
		/// validation.
		/// </summary>
		private readonly List<object> _ParameterizedVariansConfigurations = new List<object>(); 

		#endregion

		#region IObjectReaderConfiguration<TItem> Members

		/// <summary>
		/// Creates the object reader.
		/// </summary>
		/// <param name="currentContext">The current context.</param>
		public IObjectReader<TItem> CreateObjectReader(IOverStoreContext currentContext)
		{
			if (currentContext == null) throw new ArgumentNullException("currentContext");
			// A missing default variant is a configuration error and throws here; Validate reports
			// the same condition as an error instead of throwing.
			if (DefaultReadVariant == null) throw new ConfigurationException("DefaultReadVariant is missing.", this);

			var defaultReadVariantInstance = DefaultReadVariant.CreateReadVariant(currentContext);
			// ToList runs every factory now, so all parameterized variants are created before the
			// reader; with no variants added, the list is empty.
			var parameterizedReadVariantFactoriesInstances = _ParameterizedVariantFactoryMethods
				.Select(m => m(currentContext))
				.ToList();

			return new StorageObjectReader<TItem, TItemIdentifier>(currentContext.PersistentServiceProvider, defaultReadVariantInstance, parameterizedReadVariantFactoriesInstances);
		}

		#endregion

		/// <summary>
		/// This explicit implementation lets callers that see only the non-generic interface get
		/// the same reader.
		/// </summary>
		IObjectReaderBase IObjectReaderConfigurationBase.CreateReader(IOverStoreContext currentContext)
		{
			return CreateObjectReader(currentContext);
		}

		Type IObjectReaderConfigurationBase.Type
		{
			get { return typeof (TItem); }
		}

		#region ISupportValidation Members

		ValidationResult ISupportValidation.Validate()
		{
			var vr = new ValidationResult(this)
				.AddError(DefaultReadVariant == null, "DefaultReadVariant is missing");

			// Each parameterized configuration is validated into a nested result of this one; with
			// none added, only the default-variant check applies.
			foreach (object rvConfig in _ParameterizedVariansConfigurations)
			{
				vr.ValidateToNestedResult(rvConfig);
			}

			return vr;
		}

		#endregion



		#region Read variants

		/// <summary>
		/// Gets or sets the default read variant configurator.
		/// </summary>
		public IDefaultReadVariantConfiguration<TItem> DefaultReadVariant { get; set; }


		/// <summary>
		/// Adds the parameterized read variant.
		/// </summary>
		/// <typeparam name="TParameter">Type of the parameter.</typeparam>
		/// <param name="variant">The variant.</param>
		public StorageObjectReaderConfiguration<TItem, TItemIdentifier> AddParameterizedReadVariantConfiguration<TParameter>(IParameterizedReadVariantConfiguration<TItem, TParameter> variant)
			where TParameter : class
		{
			if (variant == null) throw new ArgumentNullException("variant");

			// The activator keeps TParameter closed over the stored configuration, so its Create
			// method fits Func<IOverStoreContext, object>.
			var activator = new ParameterizedRvActivator<TParameter>(variant);
			_ParameterizedVariantFactoryMethods.Add(activator.Create);
			_ParameterizedVariansConfigurations.Add(variant);

			return this;
		}


		#endregion




		#region ParameterizedRvActivator Structure

		private class ParameterizedRvActivator<TParameterType>
			where TParameterType : class
		{
			private readonly IParameterizedReadVariantConfiguration<TItem, TParameterType> _ReadVariantConfig;

			public ParameterizedRvActivator(
				IParameterizedReadVariantConfiguration<TItem, TParameterType> rvconfig)
			{
				_ReadVariantConfig = rvconfig;
			}


			/// <summary>
			/// Defers CreateReadVariant until a reader is built, passing that reader's context.
			/// </summary>
			public object Create(IOverStoreContext context)
			{
				return _ReadVariantConfig.CreateReadVariant(context);
			}
		}

		#endregion
	}
}
