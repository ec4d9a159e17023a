/*
 * Holds the settings for a read variant that runs a command with a parameter object, and checks
 * them before the runtime ParameterizedReadVariant is built. CreateComponent builds each
 * sub-component from the same context and also passes on the context's persistence service
 * provider, data storage and logger. Validate reports the same missing parts as a result object
 * instead of throwing.
 */
using System;
using OverStore.Configuration.Components;
using OverStore.Configuration.Validation;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.ObjectReader.ReadVariants;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.ObjectReader.ReadVariants
{
  public class ParameterizedReadVariantConfiguration<TItem, TIdentifier, TParameter> :
    IComponentConfiguration<ParameterizedReadVariantBase<TItem, TParameter>>, ISupportValidation
    where TItem : class
    where TParameter : class
  {
    public ParameterizedReadVariantConfiguration()
    {
      // Defaults to true; the flag is passed unchanged to ParameterizedReadVariant.
      UseResultSetForObjectConstruction = true;
    }

    public IComponentConfiguration<OverStore.Runtime.Mapping.Mapper<TParameter>> ParameterMapper
    {
      get;
      set;
    }

    public bool UseResultSetForObjectConstruction
    {
      get;
      set;
    }

    public IComponentConfiguration<OverStore.Runtime.Storage.ICommand> ReadCommand
    {
      get;
      set;
    }

    public IComponentConfiguration<OverStore.Runtime.IdentifierProvider.IIdentifierProvider<TIdentifier>>
      IdentifierProvider
    {
      get;
      set;
    }

    #region IComponentConfiguration Members

    public ParameterizedReadVariantBase<TItem, TParameter> CreateComponent(
      IOverStoreContext context)
    {
      // A null context throws ArgumentNullException before any other check; after that, the first
      // missing part among ParameterMapper, ReadCommand and IdentifierProvider throws a
      // configuration exception, so only that one part is reported.
      if (context == null)
        throw new ArgumentNullException("context");
      if (ParameterMapper == null)
        throw this.ConfigurationException("ParameterMapper is missing.");
      if (ReadCommand == null)
        throw this.ConfigurationException("ReadCommand is missing.");
      if (IdentifierProvider == null)
        throw this.ConfigurationException("Identifier Provider is missing.");
      return new ParameterizedReadVariant<TItem, TIdentifier, TParameter>(
        IdentifierProvider.CreateComponent(context), context.PersistenceServiceProvider,
        ParameterMapper.CreateComponent(context), ReadCommand.CreateComponent(context),
        context.DataStorage, context.Logger, UseResultSetForObjectConstruction);
    }

    #endregion

    #region ISupportValidation Members

    public ValidationResult Validate()
    {
      // Checks all three parts in one chain instead of stopping at the first, then validates the
      // parameter mapper and the read command as nested results.
      return new ValidationResult(this)
        .AddError(ParameterMapper == null, "Parameter mapper is missing.")
        .AddError(ReadCommand == null, "Read command is missing")
        .AddError(IdentifierProvider == null, "Identifier provider is required")
        .ValidateToNestedResult(ParameterMapper)
        .ValidateToNestedResult(ReadCommand);
    }

    #endregion
  }
}
