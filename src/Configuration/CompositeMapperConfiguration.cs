/*
 * Builds a mapper for TInstance from a list of mapper elements, each of which can read a named
 * value from an instance, write record data into an instance, or both. CreateMapper hands two
 * delegates to DelegateMapper. The reading delegate looks the element up by name, and the writing
 * delegate runs every apply-capable element over the record in list order. Both filtered views of
 * Elements are built on first use by any mapper and then kept on this configuration, so every
 * mapper it creates shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OverStore.Configuration.Mapping;
using OverStore.Exceptions;
using OverStore.Runtime.Mapping;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration
{
    public sealed class CompositeMapperConfiguration<TInstance> : IMapperConfiguration<TInstance>
        where TInstance : class
    {
        private Dictionary<string, MapperElement<TInstance>> _GetDataElements;
        private IEnumerable<MapperElement<TInstance>> _ApplyDataElements;

        public CompositeMapperConfiguration()
        {
            Elements = new List<MapperElement<TInstance>>();
        }

        public IEnumerable<MapperElement<TInstance>> Elements { get; set; }

        /// <summary>
        /// Built once, on first read, and kept. Names are compared ignoring case, so two extracting
        /// elements named "Id" and "id" collide and ToDictionary throws ArgumentException.
        /// </summary>
        private IDictionary<string, MapperElement<TInstance>> GetDataElements
        {
            get
            {
                if (_GetDataElements == null)
                    _GetDataElements = Elements
                        .Where(e => (e.ElementUsage & MapperElementUsage.ExtractData) != 0)
                        .ToDictionary( e=> e.Name, StringComparer.OrdinalIgnoreCase);

                return _GetDataElements;
            }
        }

        /// <summary>
        /// Also built once on first use, keeping the order of Elements, which is the order values
        /// are applied in.
        /// </summary>
        private IEnumerable<MapperElement<TInstance>> ApplyDataElements
        {
            get
            {
                if (_ApplyDataElements == null)
                    _ApplyDataElements = Elements
                        .Where(e => (e.ElementUsage & MapperElementUsage.ApplyData) != 0)
                        .ToList();

                return _ApplyDataElements;
            }
        }

        public IMapper<TInstance> CreateMapper(IOverStoreContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (Elements == null) throw new ConfigurationException("Elements is null", this);

            return
                new DelegateMapper<TInstance>(
                    context.PersistentServiceProvider,
                    (instance, name, registryLocator) => GetDataElements[name].GetValue(instance, registryLocator),
                    delegate(IRecord data, TInstance instance, IPersistenceServiceProvider registryLocator)
                    {
                        foreach (var e in ApplyDataElements)
                            e.ApplyValue(instance, data, registryLocator);
                    }
                    );
        }
    }
}
