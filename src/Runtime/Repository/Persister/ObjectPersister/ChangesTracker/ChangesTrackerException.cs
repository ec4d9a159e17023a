namespace OverStore.Runtime.Repository.Persister.ObjectPersister.ChangesTracker {
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// For Changes tracker internal errors/exceptions
    /// </summary>
    public class ChangesTrackerException : Exception {

        /// <summary>
        /// C'tor
        /// </summary>
        public ChangesTrackerException() {

        }

        /// <summary>
        /// C'tor
        /// </summary>
        public ChangesTrackerException(string message) : base(message) {

        }

        /// <summary>
        /// C'tor
        /// </summary>
        public ChangesTrackerException(string message, Exception inner) : base(message, inner) {
        
        }
    }
}
