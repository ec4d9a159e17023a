namespace OverStore.Runtime.Storage
{
    /// <summary>
    /// Base class for records that find their values by name.
    /// </summary>
    public abstract class Record : IRecord
    {
        protected Record()
        {
        }

        /// <summary>
        /// Follows the Try pattern: it returns false when the name is absent.
        /// </summary>
        public abstract bool TryGetValue(string name, out object result);
    }
}
