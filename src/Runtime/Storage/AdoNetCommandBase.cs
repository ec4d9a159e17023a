/*
 * Common base that lets AdoNetScript chain any two commands run through the same caller-supplied
 * container factory.
 */
using System;
using System.Collections.Generic;

namespace OverStore.Runtime.Storage
{
  public abstract class AdoNetCommandBase : ICommand
  {
    public abstract IEnumerable<TypedRecord> ReadAll(Func<AdoNetCommandBase, DataCommandContainer> createCommand, IRecord parameters);

    public abstract TypedRecord Execute(Func<AdoNetCommandBase, DataCommandContainer> createCommand, IRecord parameters, out int rowsAffected);
  }
}
