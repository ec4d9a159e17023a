using System;

namespace OverStore.Runtime.Repository.AggregateSet
{
    /// <summary>
    /// Specifies an states of the loaded aggregate
    /// </summary>
    [Flags]
    public enum AggregateWorkMode
    {
        /// <summary>
        /// Indicates that the aggregate loading process is executed at the moment.
        /// </summary>
        Loading = 1,

        /// <summary>
        /// Indicates that the aggregate was loaded.
        /// </summary>
        Loaded = 2,

        /// <summary>
        /// Indicates that the saving process is executed at the moment.
        /// </summary>
        Saving = 4,

        /// <summary>
        /// Indicates that the aggregate was saved.
        /// </summary>
        Saved = 8,
        
        /// <summary>
        /// Indicates that the delete mark on the object should be placed.
        /// </summary>
        MarkAsDeleted = 16,

        /// <summary>
        /// Indicates that the object should be prepared for being added to repository next time it will be called SaveChanges.
        /// </summary>
        Add = 32,

        /// <summary>
        /// Indicates that the object should be attached to the storage.
        /// </summary>
        Attach = 64,

        /// <summary>
        /// The default combination of modes.
        /// </summary>
        Default = Loaded | Saved | MarkAsDeleted | Add | Attach
    }
}
