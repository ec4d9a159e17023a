/*
 * Builds a mapper for TInstance from a list of mapper elements. Elements flagged ExtractData serve
 * lookups by name when a value is read from an instance. Elements flagged ApplyData are run in
 * sequence to write a record into an instance. Each subset is computed on first use and cached in
 * a field, and the cache is never reset, so changes to Elements after that point are not seen.
 * CreateComponent checks its inputs and wraps both lookups in a DelegateMapper over the context's
 * persistence service provider.
 */
using OverStore.Configuration.Mapping.Elements;
using OverStore.Exceptions;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.Mapping;
using OverStore.Runtime.OverStoreContext;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OverStore.Configuration.Mapping
{
    public sealed class CompositeMapperConfiguration<TInstance>: IComponentConfiguration<IMapper<TInstance>>
        where TInstance : class
    {
        #region Elements ( Cache )

        private Dictionary<string, MapperElement<TInstance>> _GetDataElements;
        private IEnumerable<MapperElement<TInstance>> _ApplyDataElements;

        #endregion

        public CompositeMapperConfiguration()
        {
            Elements = new List<MapperElement<TInstance>>();
        }

        public IEnumerable<MapperElement<TInstance>> Elements { get; set; }

        private IDictionary<string, MapperElement<TInstance>> GetDataElements
        {
            get
            {
                // Names are compared ignoring case. ToDictionary throws if two extract elements
                // share a name, so "Id" and "ID" cannot both be present.
                if (_GetDataElements == null)
                    _GetDataElements = Elements
                        .Where(e => ((e.ElementUsage & MapperElementUsage.ExtractData) != MapperElementUsage.None))
                        .ToDictionary(e => e.Name, e=>e, StringComparer.OrdinalIgnoreCase);

                return _GetDataElements;
            }
        }

        private IEnumerable<MapperElement<TInstance>> ApplyDataElements
        {
            get
            {
                if (_ApplyDataElements == null)
                    _ApplyDataElements = Elements
                        .Where(e => (e.ElementUsage & MapperElementUsage.ApplyData) != MapperElementUsage.None)
                        .ToList();

                return _ApplyDataElements;
            }
        }

        public IMapper<TInstance> CreateComponent(IOverStoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // The setter accepts null, so this is checked before any mapping delegate can be
            // built.
            if (Elements == null)
                throw this.ConfigurationException("Elements is null");

            return new DelegateMapper<TInstance>(context.PersistenceServiceProvider, (instance, name, registryLocator) =>
                {
                    // The Dictionary indexer throws KeyNotFoundException when no extract element
                    // has this name.
                    return GetDataElements[name].GetValue(instance, registryLocator);
                },
                (data, instance, registryLocator) =>
                {
                    // Elements are applied in their order in Elements, so a later element sees the
                    // instance as earlier ones left it.
                    foreach (MapperElement<TInstance> element in ApplyDataElements)
                        element.ApplyValue(instance, data, registryLocator);
                });
        }
    }
}
