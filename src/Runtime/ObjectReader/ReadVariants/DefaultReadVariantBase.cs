/*
 * Abstract base for read variants that take no parameter; subclasses such as DefaultReadVariant
 * implement ExecuteRead to return the items read.
 */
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
  public abstract class DefaultReadVariantBase<TItem> : IRuntimeComponent
    where TItem : class
  {
    public abstract IEnumerable<TItem> ExecuteRead();
  }
}
