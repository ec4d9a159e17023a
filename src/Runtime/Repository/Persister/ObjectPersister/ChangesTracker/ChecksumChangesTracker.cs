/*
 * Describes object state as an int checksum over the named columns, for change detection in
 * ChangesTrackerBase. GetObjectStateCore gets the object's record from a caller-supplied delegate,
 * computes the checksum with the base class's CalculateDumpChecksum over _Columns, and passes the
 * record back through instanceData. Errors are wrapped in ChangesTrackerException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.Repository.Persister.ObjectPersister.ChangesTracker
{
    /// <summary>
    /// This persist store stores object information as OdbId and checksum of
    /// object elements.
    /// </summary>
    /// <remarks>This class is not thread-safe.</remarks>
    /// 
    public sealed class ChecksumChangesTracker<TInstance, TIdentifier> : ChangesTrackerBase<TInstance, TIdentifier, int>
        where TInstance : class
    {
        /// <summary>
        /// Column names that take part in the checksum; the array is kept as given, so later
        /// changes to it affect later checksums.
        /// </summary>
        private readonly string[] _Columns;
        private readonly Dictionary<TInstance, int> _Changes = new Dictionary<TInstance, int>();
        private readonly Dictionary<TInstance, int> _DeletedInstances = new Dictionary<TInstance, int>();

        #region Constructors
        /// <summary>
        /// Creates new instance of changes tracker using persistence service provider and column names.
        /// </summary>
        public ChecksumChangesTracker(IPersistenceServiceProvider provider, string[] columns)
            : base(provider)
        {
            // Null columns are rejected; an empty array is accepted.
            if (columns == null)
                throw new ArgumentNullException("columns");

            _Columns = columns;
        }
        #endregion

        protected override int GetObjectStateCore(TInstance instance, Func<TInstance, IRecord> getInstanceData, 
            out IRecord instanceData)
        {
            Debug.Assert(instance != null, "Get state of null object.");
            Debug.Assert(getInstanceData != null, "Get state using null instance data.");

            // A failure in either the delegate or the checksum step is caught here.
            try
            {
                // The record is assigned before the checksum is computed, so the caller gets the
                // same record the checksum was built from.
                instanceData = getInstanceData(instance);
                return CalculateDumpChecksum(instanceData, _Columns);
            }
            catch (Exception ex)
            {
                // Rethrowing means instanceData is never observed after a failure.
                throw new ChangesTrackerException("Error occured during get changes state.", ex);
            }
        }
    }
}
