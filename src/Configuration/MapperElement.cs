using System;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration
{
    /// <summary>
    /// Base class for mapper elements.
    /// </summary>
    /// <typeparam name="TInstance">Instance type.</typeparam>
    public abstract class MapperElement<TInstance>
        where TInstance:class
    {
        /// <summary>
        /// The name stays null when the parameterless constructor is used, and the public setter
        /// can later give it any value, empty included.
        /// </summary>
        private string _Name;
        /// <summary>
        /// Attribute element name. Used instead of attribute name.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Element usage.
        /// </summary>
        public abstract MapperElementUsage ElementUsage { get; }

        /// <summary>
        /// Get attribute value from instance.
        /// </summary>
        /// <param name="instance">Instance.</param>
        /// <param name="provider">Services provider.</param>
        /// <returns>Attribute value.</returns>
        public abstract object GetValue(TInstance instance, IPersistenceServiceProvider provider);

        /// <summary>
        /// Apply attribute value to instance.
        /// </summary>
        /// <param name="instance">Instance to apply values.</param>
        /// <param name="data">Values to apply.</param>
        /// <param name="provider">Services provider.</param>
        public abstract void ApplyValue(TInstance instance, IRecord data, IPersistenceServiceProvider provider);

        /// <summary>
        /// Initialize the MapperElement.
        /// </summary>
        protected MapperElement()
        {}

        /// <summary>
        /// Initialize the MapperElement.Name is set.
        /// </summary>
        /// <param name="name">Mapper element name.</param>
        protected MapperElement(string name) : this()
        {
            // An empty name is rejected too, but the exception type is ArgumentNullException in
            // both cases.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            // This goes through the public setter, so a derived class sees the same assignment
            // path as outside code.
            Name = name;
        }
    }
}
