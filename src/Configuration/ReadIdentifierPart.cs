using System;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Repository;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration
{
    /// <summary>
    /// Extract a part from an identifier.
    /// Requires a multipart identifier.
    /// </summary>
    /// <typeparam name="TInstance">Instance type.</typeparam>
    /// <typeparam name="TIdentifier">Identifier type.</typeparam>
    public class ReadIdentifierPart<TInstance, TIdentifier>:MapperElement<TInstance>
        where TInstance:class
    {
        private string _KeyPartName;
        /// <summary>
        /// Key part name.
        /// </summary>
        public string KeyPartName
        {
            get { return _KeyPartName; }
            private set { _KeyPartName = value; }
        }

        /// <summary>
        /// Extract a part from an identifier.
        /// </summary>
        /// <param name="name">Mapper element name.</param>
        /// <param name="keyPartName">Identifier key part name. The identifier must have a key part with this name.</param>
        /// <exception cref="ArgumentNullException">name or keyPartName is null reference.</exception>
        public ReadIdentifierPart(string name, string keyPartName): base(name)
        {
            // Only null is rejected here; an empty part name passes and simply never matches a
            // part in the key.
            if (keyPartName == null)
                throw new ArgumentNullException("keyPartName");
            KeyPartName = keyPartName;
        }

        #region MapperElement<TInstance> Members

        /// <summary>
        /// Element usage. ExtractData.
        /// </summary>
        public override MapperElementUsage ElementUsage
        {
            get
            {
                return MapperElementUsage.ExtractData;
            }
        }

        /// <summary>
        /// Get value.
        /// </summary>
        /// <param name="instance">Instance.</param>
        /// <param name="provider">Service provider. 
        /// The service of type IRegistry for TInstance parameter must be present. Else exception.</param>
        /// <returns>Value.</returns>
        public override object GetValue(TInstance instance, IPersistenceServiceProvider provider)
        {
            // The provider must supply a registry for this TInstance and TIdentifier pair; the
            // behaviour when it cannot is up to the provider.
            IRegistry<TInstance, TIdentifier> registry = provider.GetRegistry<TInstance, TIdentifier>();
            TIdentifier instanceId = registry.GetIdentifier(instance);
            // An instance that has no identifier yet yields null instead of an exception.
            if (object.ReferenceEquals(instanceId, null))
                return null;
            object retVal;
            // Both an identifier that is not an IRecord and one that lacks the named part end in
            // the same exception.
            if(!(instanceId is IRecord && ((IRecord)instanceId).TryGetValue(KeyPartName, out retVal)))
                throw new InvalidOperationException(string.Format("Key does not contain part with name {0}", KeyPartName));
            return retVal;
        }

        /// <summary>
        /// Attribute cannot applied. Exception.
        /// </summary>
        /// <param name="instance">Instance.</param>
        /// <param name="data">Attribute data.</param>
        /// <param name="provider">Services provider.</param>
        /// <exception cref="NotSupportedException">Cannot apply attribute.</exception>
        public override void ApplyValue(TInstance instance, IRecord data, IPersistenceServiceProvider provider)
        {
            // This element only reads from the identifier, so writing a value back is always
            // refused.
            throw new NotSupportedException();
        }

        #endregion
    }
}
