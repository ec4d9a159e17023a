/*
 * Builds a ParameterlessReader from configured parts. CreateComponent checks the context and both
 * required nested configurations, has each create its component with the same context, and adds
 * the context's persistence service provider, data storage and logger. Validate reports the same
 * two missing parts without throwing and nests the read command's own validation result.
 */
using System;
using OverStore.Runtime.ObjectRepository.IdentifierProvider;
using OverStore.Runtime.ObjectRepository.Reader;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Storage;
using OverStore.Configuration.Validation;
using OverStore.Exceptions.Configuration;

namespace OverStore.Configuration.ObjectRepository.Reader
{
  public class ParameterlessReaderConfiguration<TInstance, TIdentifier> : IComponentConfiguration<IReader<TInstance, TIdentifier>> where TInstance : class
  {
    /// <summary>
    /// Defaults to true, so result-set construction stays on unless the property is set to false
    /// before CreateComponent runs.
    /// </summary>
    public ParameterlessReaderConfiguration()
    {
      UseResultSetForObjectConstruction = true;
    }

    public bool UseResultSetForObjectConstruction { get; set; }

    public IComponentConfiguration<ICommand> ReadCommand { get; set; }

    public IComponentConfiguration<IIdentifierProvider<TIdentifier>> IdentifierProvider { get; set; }

    public IReader<TInstance, TIdentifier> CreateComponent(IOverStoreContext context)
    {
      if(context == null) throw new ArgumentNullException("context"); 
      // Both nested configurations are checked before either creates its component, so a missing
      // one fails before anything is built.
      if (ReadCommand == null) throw this.ConfigurationException("ReadCommand is missing.");
      if (IdentifierProvider == null) throw this.ConfigurationException("Identifier Provider is missing.");

      return new ParameterlessReader<TInstance, TIdentifier>(context.PersistenceServiceProvider,
                                                context.DataStorage,
                                                ReadCommand.CreateComponent(context),
                                                IdentifierProvider.CreateComponent(context),
                                                context.Logger,
                                                UseResultSetForObjectConstruction);
    }

    public ValidationResult Validate()
    {
      return new ValidationResult(this)
         .AddError(ReadCommand == null, "Read Command is missing")
         .AddError(IdentifierProvider == null, "Identifier Provider is missing.")
         .ValidateToNestedResult(ReadCommand);
    }
  }
}
