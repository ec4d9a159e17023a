/*
 * Maps instances through a list of column mappings. The constructor indexes each mapping by its
 * column's result set name, and a key column is also indexed by its original identifier name.
 * Applying data runs every mapping, while reading a named value uses the index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;
using OverStore.Sql.TableSchema;

namespace OverStore.Configuration.ObjectRepository.Mapping
{
  /// <summary>
  /// Mapper over column mappings: a name is answered by the mapping of the column with that result
  /// set name, and a key's original identifier name by the key mapping.
  /// </summary>
  internal sealed class TableMapper<TInstance> : MapperBase<TInstance>
    where TInstance : class
  {
    private readonly IEnumerable<IMapping<TInstance>> _Mappings;
    /// <summary>
    /// Keys ignore case, so a lookup for "title" finds the mapping of column "Title".
    /// </summary>
    private readonly Dictionary<string, IMapping<TInstance>> _MappingsByName = new Dictionary<string, IMapping<TInstance>>(StringComparer.OrdinalIgnoreCase);

    public TableMapper(IEnumerable<IMapping<TInstance>> mappings)
    {
      if (mappings == null) throw new ArgumentNullException("mappings");
      // The mappings are copied into a list, so later changes to the passed sequence do not affect
      // this mapper.
      _Mappings = mappings.ToList();
      foreach (var mapping in _Mappings)
      {
        // Each column is created once here, only to learn its names.
        var column = mapping.CreateColumn();
        // When two mappings share a name, the later one overwrites the earlier one in the index.
        _MappingsByName[column.ResultSetName] = mapping;
        var key = column as KeyBase;
        if (key != null)
          _MappingsByName[key.OriginalIdentifierName] = mapping;
      }
    }

    protected override void ApplyObjectDataCore(TypedRecord data, TInstance result, IRegistry registry)
    {
      // Every mapping writes its value in list order, whatever names the record holds.
      foreach (var mapping in _Mappings)
        mapping.SetInstanceValue(data, result, registry);
    }

    protected override object GetObjectDataCore(TInstance instance, string name, IRegistry registry)
    {
      IMapping<TInstance> mapping;
      // An unknown name returns Missing.Value rather than throwing.
      return _MappingsByName.TryGetValue(name, out mapping) ? mapping.GetInstanceValue(instance, registry) : Missing.Value;
    }
  }
}
