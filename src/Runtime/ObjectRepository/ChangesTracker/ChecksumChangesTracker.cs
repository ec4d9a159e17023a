using System;
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Runtime.ObjectRepository.ChangesTracker
{
    /// <summary>
    /// Change tracker whose snapshot of an instance is the checksum of the named properties.
    /// </summary>
    public sealed class ChecksumChangesTracker<TInstance, TIdentifier> : ChangesTrackerBase<TInstance, TIdentifier, int> where TInstance : class
    {
        private readonly string[] _Columns;

        public ChecksumChangesTracker(IPersistenceServiceProvider provider, string[] columns)
            : base(provider)
        {
            if (columns == null)
                throw new ArgumentNullException("columns");

            _Columns = columns;
        }

        protected override int GetObjectStateCore(TInstance instance)
        {
            return CalculateDumpChecksum(instance, _Columns);
        }
    }
}
