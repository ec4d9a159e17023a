/*
 * Runs the configured read command with no parameters and returns the results as an enumerable of
 * items. The constructor checks provider, readCommand, identifierProvider and storage for null and
 * stores logger without a check. ExecuteRead passes all of them to a new ResultSetEnumerable,
 * using EmptyTypedRecord.Value as the parameter record.
 */
using System;
using System.Collections.Generic;
using OverStore.Runtime.IdentifierProvider;
using OverStore.Runtime.Identity;
using OverStore.Runtime.Logger;
using OverStore.Runtime.Mapping;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Repository.ObjectRepository;
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.ObjectReader.ReadVariants
{
  public sealed class DefaultReadVariant<TItem, TItemIdentifier> :
    DefaultReadVariantBase<TItem>
    where TItem : class
  {
    private readonly IIdentifierProvider<TItemIdentifier> _IdentifierProvider;
    private readonly ICommand _ReadCommand;
    private readonly IDataStorage _Storage;
    private readonly bool _UseResultSetForObjectConstruction;
    private readonly IPersistenceServiceProvider _Provider;
    private readonly ILogger _Logger;

    public DefaultReadVariant(IPersistenceServiceProvider provider, IDataStorage storage,
      ICommand readCommand, IIdentifierProvider<TItemIdentifier> identifierProvider,
      ILogger logger, bool useResultSetForObjectConstruction)
    {
      if (ReferenceEquals(provider, null))
        throw new ArgumentNullException("provider");
      _Provider = provider;
      if (ReferenceEquals(readCommand, null))
        throw new ArgumentNullException("readCommand");
      _ReadCommand = readCommand;
      _UseResultSetForObjectConstruction = useResultSetForObjectConstruction;
      if (identifierProvider == null)
        throw new ArgumentNullException("identifierProvider");
      _IdentifierProvider = identifierProvider;
      if (storage == null)
        throw new ArgumentNullException("storage");
      _Storage = storage;
      // Logger has no null check, so a null logger is passed on to every ResultSetEnumerable.
      _Logger = logger;
    }

    public override IEnumerable<TItem> ExecuteRead()
    {
      // A new enumerable is created on each call, built from the same command and storage each
      // time.
      return new ResultSetEnumerable<TItem, TItemIdentifier>(_ReadCommand, _Storage,
        EmptyTypedRecord.Value, _IdentifierProvider, _Logger,
        _UseResultSetForObjectConstruction, _Provider);
    }
  }
}
