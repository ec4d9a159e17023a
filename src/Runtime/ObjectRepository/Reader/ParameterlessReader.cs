/*
 * Yields the instances produced by one fixed command that is given no parameters. Each ExecuteRead
 * call returns a new ResultSetEnumerable built from the stored command, storage, identifier
 * provider, logger, provider and construction flag, with an empty record as the command
 * parameters. ExecuteReader ignores its argument and does the same.
 */
using System;
using System.Collections.Generic;
using OverStore.Runtime.ObjectRepository.IdentifierProvider;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;
using OverStore.Runtime.Logger;

namespace OverStore.Runtime.ObjectRepository.Reader
{

  public sealed class ParameterlessReader<TInstance, TIdentifier> : IReader<TInstance, TIdentifier> where TInstance : class
  {
    private readonly IIdentifierProvider<TIdentifier> _IdentifierProvider;
    private readonly ICommand _ReadCommand;
    private readonly IDataStorage _Storage;
    private readonly bool _UseResultSetForObjectConstruction;
    private readonly IPersistenceServiceProvider _Provider;
    private readonly ILogger _Logger;

    public ParameterlessReader(IPersistenceServiceProvider provider, 
                     IDataStorage storage, 
                     ICommand readCommand,
                     IIdentifierProvider<TIdentifier> identifierProvider,
                     ILogger logger,
                     bool useResultSetForObjectConstruction
      )
    {
      if(object.ReferenceEquals(provider, null)) throw new ArgumentNullException("provider"); 
      _Provider = provider;
      if (object.ReferenceEquals(readCommand, null)) throw new ArgumentNullException("readCommand");
      _ReadCommand = readCommand;
      _UseResultSetForObjectConstruction = useResultSetForObjectConstruction;
      if (identifierProvider == null) throw new ArgumentNullException("identifierProvider");
      _IdentifierProvider = identifierProvider;
      if(storage == null) throw new ArgumentNullException("storage");
      _Storage = storage;
      // The logger is not checked, so null is accepted and passed on as is to each
      // ResultSetEnumerable.
      _Logger = logger;
    }

    public IEnumerable<TInstance> ExecuteRead()
    {
      return new ResultSetEnumerable<TInstance, TIdentifier>(_ReadCommand, _Storage, EmptyTypedRecord.Value, _IdentifierProvider, _Logger, _UseResultSetForObjectConstruction, _Provider);
    }

    /// <summary>
    /// Null here matches ExecuteReader, which discards whatever parameter object it receives.
    /// </summary>
    Type IReader<TInstance, TIdentifier>.ParameterType
    { 
      get { return null; }
    }

    IEnumerable<TInstance> IReader<TInstance,TIdentifier>.ExecuteReader(object parameter)
    {
      return ExecuteRead();
    }  
  }
}
