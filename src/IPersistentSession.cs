/*
 * Declares the operations of a disposable session over persistent instances: reloading, saving one
 * instance or all, marking as deleted, adding, attaching, fetching by identifier, and enumerating
 * readers with or without a parameter.
 */
using System;
using System.Collections.Generic;

namespace OverStore
{
	public interface IPersistentSession : IDisposable
	{
		void Reload<TInstance>(TInstance instance) where TInstance : class;
		void Reload<TInstance, TParameter>(TInstance instance, TParameter parameter) where TInstance : class where TParameter : class;
		void Save<TInstance>(TInstance instance) where TInstance : class;
		void SaveAll();
		void MarkAsDeleted<TInstance>(TInstance instance) where TInstance : class;
		void Add<TInstance>(TInstance instance) where TInstance : class;
		TInstance Attach<TInstance>(TInstance instance, AttachOptions options) where TInstance : class;
		/// <summary>
		/// Neither type argument can be inferred from the identifier alone, so both must be given,
		/// for example Get&lt;Order, int&gt;(5).
		/// </summary>
		TInstance Get<TInstance, TIdentifier>(TIdentifier objectIdentifier) where TInstance : class;
		IEnumerable<TItem> CreateReader<TItem, TParameter>(TParameter parameter) where TItem : class where TParameter : class;
		IEnumerable<TItem> CreateReader<TItem>() where TItem : class;
	}
}
