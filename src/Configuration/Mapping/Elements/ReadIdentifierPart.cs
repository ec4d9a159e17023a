/*
 * Mapper element that reads one named part of an instance's composite identifier, which it finds
 * through the provider's registry; it only extracts data.
 */
using System;

using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Repository;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration.Mapping.Elements
{
    public class ReadIdentifierPart<TInstance, TIdentifier> : MapperElement<TInstance>
        where TInstance : class
    {
        public ReadIdentifierPart(string name, string keyPartName)
            : base(name)
        {
            if (keyPartName == null) 
                throw new ArgumentNullException("keyPartName");

            this.KeyPartName = keyPartName;
        }

        public string KeyPartName
        {
            get { return this._KeyPartName; }
            private set { this._KeyPartName = value; }
        }

        public override MapperElementUsage ElementUsage
        {
            get { return MapperElementUsage.ExtractData; }
        }

        public override object GetValue(TInstance instance, IPersistenceServiceProvider provider)
        {
            IRegistry<TInstance, TIdentifier> reg = provider.GetRegistry<TInstance, TIdentifier>();

            TIdentifier key = reg.GetIdentifier(instance);
            // An instance with no identifier yields null instead of an error.
            if (ReferenceEquals(key, null))
                return null;

            IRecord record = key as IRecord;
            object value;
            // The key must be an IRecord holding KeyPartName. A plain int identifier fails the as
            // cast and throws InvalidOperationException.
            if (record == null || !record.TryGetValue(this.KeyPartName, out value))
                throw new InvalidOperationException(string.Format("Key does not contain part with name {0}", this.KeyPartName));

            return value;
        }

        public override void ApplyValue(TInstance instance, IRecord data, IPersistenceServiceProvider provider)
        {
            // Writing back is not supported, which matches ElementUsage reporting ExtractData
            // only.
            throw new NotSupportedException();
        }

        private string _KeyPartName;
    }
}
