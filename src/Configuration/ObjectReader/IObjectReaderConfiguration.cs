/*
 * The non-generic base exposes CreateReader and the item Type, so configurations can be held
 * without knowing TItem. The generic interface adds CreateObjectReader, which returns a reader
 * typed for TItem.
 */
using System;
using OverStore.Configuration.Mapping;
using OverStore.Runtime.ObjectReader;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.ObjectReader
{
	public interface IObjectReaderConfigurationBase
	{
		IObjectReaderBase CreateReader(IOverStoreContext context);
		Type Type { get; }
	}
	
	public interface IObjectReaderConfiguration<TItem> : IObjectReaderConfigurationBase where TItem : class
	{
		IObjectReader<TItem> CreateObjectReader(IOverStoreContext currentContext);
	}
}
