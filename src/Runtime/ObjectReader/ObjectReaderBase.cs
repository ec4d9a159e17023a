using System;

namespace OverStore.Runtime.ObjectReader
{
    /// <summary>
    /// <see cref="ObjectReaderBase"/> provides interface for any <see cref="ObjectReader{TItem}"/> for query constructing.
    /// Each <see cref="ObjectReaderBase"/> is constructed for concrete class, taken from source type parameter of ObjectReader.
    /// </summary>
    public abstract class ObjectReaderBase : IRuntimeComponent
    {
        /// <summary>
        /// Gets type associated with this object reader. This type is persisting type, and can
        /// be used for identification of reader that reads instances of given persisting type.
        /// </summary>
        public abstract Type Type { get; }
    }
}
