/*
 * Runs one read command for a parameter object. The parameter mapper turns the parameter into
 * command values, which are handed with the command, storage, identifier provider and logger to a
 * ResultSetEnumerable that yields the instances. ParameterType reports TParameter, which is what
 * the repository's reader search matches against.
 */
using System;
using System.Collections.Generic;
using OverStore.Runtime.ObjectRepository.IdentifierProvider;
using OverStore.Runtime.ObjectRepository.Mapping;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;
using OverStore.Runtime.Logger;

namespace OverStore.Runtime.ObjectRepository.Reader
{

  /// <summary>
  /// Reader that runs its command with the values the parameter mapper gives for the parameter.
  /// </summary>
  public sealed class ParameterizedReader<TInstance, TIdentifier, TParameter> : IReader<TInstance, TIdentifier>
    where TInstance : class
    where TParameter : class
  {
    /// <summary>
    /// Passed on unchanged to every result set this reader builds.
    /// </summary>
    private readonly IIdentifierProvider<TIdentifier> _IdentifierProvider;
    private readonly IPersistenceServiceProvider _Provider;
    private readonly IMapper<TParameter> _ParameterMapper;
    private readonly ICommand _ReadCommand;
    private readonly IDataStorage _Storage;
    private readonly ILogger _Logger;
    /// <summary>
    /// Passed through to ResultSetEnumerable, which is the only place that interprets it.
    /// </summary>
    private readonly bool _UseResultSetForObjectConstruction;

    public ParameterizedReader(IIdentifierProvider<TIdentifier> identifierProvider,
                               IPersistenceServiceProvider provider,
                               IMapper<TParameter> parameterMapper,
                               ICommand readCommand,
                               IDataStorage storage,
                               ILogger logger,
                               bool useResultSetForObjectConstruction)
    {
      if (identifierProvider == null) throw new ArgumentNullException("identifierProvider");
      _IdentifierProvider = identifierProvider;
      if (object.ReferenceEquals(provider, null)) throw new ArgumentNullException("provider");
      _Provider = provider;
      if (parameterMapper == null) throw new ArgumentNullException("parameterMapper");
      _ParameterMapper = parameterMapper;
      if (object.ReferenceEquals(readCommand, null)) throw new ArgumentNullException("readCommand");
      _ReadCommand = readCommand;
      if (storage == null) throw new ArgumentNullException("storage");
      _Storage = storage;
      // The logger is optional and may be null.
      _Logger = logger;
      _UseResultSetForObjectConstruction = useResultSetForObjectConstruction;
    }

    /// <summary>
    /// Implemented explicitly, so these members are reachable only through IReader.
    /// </summary>
    Type IReader<TInstance, TIdentifier>.ParameterType
    {
      get { return typeof(TParameter); }
    }

    IEnumerable<TInstance> IReader<TInstance, TIdentifier>.ExecuteReader(object parameter)
    {
      // A null parameter is rejected; a parameter of another type fails the cast below with an
      // InvalidCastException.
      if (parameter == null) throw new ArgumentNullException("parameter");
      var parameters = _ParameterMapper.GetObjectData((TParameter)parameter, _Provider);
      // A new enumerable is built on every call and carries the values mapped from this parameter.
      return new ResultSetEnumerable<TInstance, TIdentifier>(_ReadCommand, _Storage, parameters, _IdentifierProvider, _Logger, _UseResultSetForObjectConstruction, _Provider);
    }
  }
}
