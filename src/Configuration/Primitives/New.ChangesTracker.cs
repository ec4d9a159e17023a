/*
 * Factory helpers for changes-tracker configurations: checksum trackers over named columns, a dump
 * tracker for collections, and a functional tracker driven by a delegate that takes a state
 * snapshot.
 */
namespace OverStore.Configuration.Primitives
{
	using System;
	using System.Linq;
	using OverStore.Configuration.PublicContract;
	using OverStore.Configuration.Repository.Persister.ObjectPersister.ChangesTracker;

	public static partial class New
	{
		public static class ChangesTracker
		{
			public static IChangesTrackerConfiguration<TInstance> Checksum<TInstance, TIdentifier>() where TInstance : class
			{
				// Every element name in TInstance's public contract becomes a checksum column, in
				// the order the elements enumerate.
				Contract publicContract = TypeContract.GetPublicContract(typeof (TInstance));
				return new ChecksumObjectChangesTrackerConfiguration<TInstance, TIdentifier>
				       	{
				       		Columns = (from e in publicContract.Elements select e.Name).ToArray()
				       	};
			}

			public static IChangesTrackerConfiguration<TInstance> Checksum<TInstance, TIdentifier>(params string[] columns) where TInstance : class
			{
				// A null or empty list, or any null entry, throws ArgumentNullException; empty
				// strings are accepted.
				if (columns == null || columns.Length == 0 || columns.Any(c => c == null)) throw new ArgumentNullException("columns");
				return new ChecksumObjectChangesTrackerConfiguration<TInstance, TIdentifier>
				       	{
				       		Columns = columns
				       	};
			}

			/// <summary>
			/// Returns the concrete type rather than the interface, so callers keep access to its
			/// concrete members.
			/// </summary>
			public static DumpCollectionChangesTrackerConfiguration<TCollection, TItem> Dump<TCollection, TItem>() where TCollection : class where TItem : class
			{
				return new DumpCollectionChangesTrackerConfiguration<TCollection, TItem>();
			}

			/// <summary>
			/// The IEquatable constraint guarantees that TState values can be compared with
			/// Equals(TState); getStateFunc must not be null.
			/// </summary>
			public static IChangesTrackerConfiguration<TInstance> Functional<TInstance, TIdentifier, TState>(Func<TInstance, TState> getStateFunc) where TInstance : class where TState : IEquatable<TState>
			{
				if (getStateFunc == null) throw new ArgumentNullException("getStateFunc");
				return new FunctionalChangesTrackerConfiguration<TInstance, TIdentifier, TState>
				       	{
				       		GetStateFunc = getStateFunc
				       	};
			}
		}
	}
}
