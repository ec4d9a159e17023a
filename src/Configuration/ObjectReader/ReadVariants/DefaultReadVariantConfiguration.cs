using System;
using OverStore.Configuration.Components;
using OverStore.Configuration.Validation;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.IdentifierProvider;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.ObjectReader.ReadVariants;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration.ObjectReader.ReadVariants;

/// <summary>
///   Configuration class that is used to define default read variant.
/// </summary>
/// <typeparam name = "TItem">Type of read object.</typeparam>
/// <typeparam name = "TItemIdentifier">Type of <typeparamref name = "TItem" /> identifier.</typeparam>
public class DefaultReadVariantConfiguration<TItem, TItemIdentifier>
	: IComponentConfiguration<DefaultReadVariantBase<TItem>>
	, ISupportValidation
	where TItem : class
{
	/// <summary>
	///   Initializes a new instance of the DefaultReadVariantConfiguration class.
	/// </summary>
	public DefaultReadVariantConfiguration()
	{
		// Objects are built from the result set by default instead of being reread.
		UseResultSetForObjectConstruction = true;

		// By default the identifier is read as a scalar from the column named "Id"; replace this
		// when the key column is named differently.
		IdentifierProvider = Component.IdentifierProvider.Scalar<TItemIdentifier>("Id");
	}

	/// <summary>
	///   Gets or sets a value indicating whether object should be constructed from result set or should it reread by row session identifier.
	/// </summary>
	/// <value>
	///   If <see langword = "true" /> object would be constructed from result set.
	/// </value>
	public bool UseResultSetForObjectConstruction { get; set; }

	/// <summary>
	///   Gets or sets component configuration for read command that will be used to retrieve persistence from the database.
	/// </summary>
	/// <value>
	///   Configuration instance for default read variant read command.
	/// </value>
	public IComponentConfiguration<ICommand> ReadCommand { get; set; }

	/// <summary>
	///   Gets or sets identifier provider configuration.
	/// </summary>
	/// <value>
	///   The configuration instance.
	/// </value>
	public IComponentConfiguration<IIdentifierProvider<TItemIdentifier>> IdentifierProvider { get; set; }

	/// <summary>
	///   Creates a new instance of the default read variant.
	/// </summary>
	/// <param name = "context">Configuration context.</param>
	/// <returns>New default read variant instance.</returns>
	public DefaultReadVariantBase<TItem> CreateComponent(IOverStoreContext context)
	{
		// The context supplies the provider, storage and logger that the read variant needs.
		if (context == null) throw new ArgumentNullException(nameof(context));
		// Checked again here because creation can happen without validation; the read command has
		// no default, so it must always be set.
		if (ReadCommand == null) throw this.ConfigurationException("ReadCommand is missing.");
		// The identifier provider has a default but can be set to null after construction.
		if (IdentifierProvider == null) throw this.ConfigurationException("Identifier Provider is missing.");

		return new DefaultReadVariant<TItem, TItemIdentifier>(
			context.PersistenceServiceProvider,
			context.DataStorage,
			ReadCommand.CreateComponent(context),
			IdentifierProvider.CreateComponent(context),
			context.Logger,
			UseResultSetForObjectConstruction);
	}

	/// <summary>
	///   Validates the instance.
	/// </summary>
	/// <returns>The information about the validation.</returns>
	public ValidationResult Validate()
	{
		// Nested validation of the read command is included so its own errors show up under this
		// configuration.
		return new ValidationResult(this)
			.AddError(ReadCommand == null, "Read Command for default read variant is missing")
			.AddError(IdentifierProvider == null, "Identifier Provider is missing for default read variant.")
			.ValidateToNestedResult(ReadCommand);
	}
}
