/*
 * Runs two commands as one, both with the same container factory and parameter record. ReadAll
 * concatenates the first command's records with the second's. Execute runs the first and then the
 * second, adds their affected-row counts and merges both result records in the order
 * ResultComposition selects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OverStore.Runtime.Storage
{
  public sealed class AdoNetScript : AdoNetCommandBase
  {
    private readonly AdoNetCommandBase _First;
    private readonly AdoNetCommandBase _Second;
    private readonly ResultComposition _ResultComposition;

    public AdoNetScript(AdoNetCommandBase first, AdoNetCommandBase second, ResultComposition resultComposition)
    {
      if (first == null) throw new ArgumentNullException("first");
      _First = first; 
      if (second == null) throw new ArgumentNullException("second");
      _Second = second;
      _ResultComposition = resultComposition;
    }

    public override IEnumerable<TypedRecord> ReadAll(Func<AdoNetCommandBase, DataCommandContainer> createCommand, IRecord parameters)
    {
      if (createCommand == null) throw new ArgumentNullException("createCommand");
      if (parameters == null) throw new ArgumentNullException("parameters");
      // Both ReadAll calls happen here, before Concat is enumerated, so either command's argument
      // checks run now.
      return _First.ReadAll(createCommand, parameters).Concat(_Second.ReadAll(createCommand, parameters));
    }

    public override TypedRecord Execute(Func<AdoNetCommandBase, DataCommandContainer> createCommand, IRecord parameters, out int rowsAffected)
    {
      if (createCommand == null) throw new ArgumentNullException("createCommand");
      if (parameters == null) throw new ArgumentNullException("parameters");
      try
      {
        int firstAffected;
        var firstResult = _First.Execute(createCommand, parameters, out firstAffected);
        int secondAffected;
        var secondResult = _Second.Execute(createCommand, parameters, out secondAffected);
        // Example: 1 row from the first command and 3 from the second report 4.
        rowsAffected = firstAffected + secondAffected;
        if(_ResultComposition == ResultComposition.MergePreferFirst)return new CompositeRecord(firstResult, secondResult);
        if(_ResultComposition == ResultComposition.MergePreferSecond)return new CompositeRecord(secondResult, firstResult);
        // An unknown ResultComposition throws only after both commands have run, and the handler
        // below wraps that NotSupportedException.
        throw new NotSupportedException("Unknown ResultComposition value.");
      }
      catch (PersistingRuntimeException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new PersistingRuntimeException("Ado.Net Script error: executing script failed.", ex);
      }
    }
  }
}
