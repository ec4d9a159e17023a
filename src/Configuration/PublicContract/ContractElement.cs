/*
 * Abstract base for a named, typed contract member that a subclass turns into mapper elements.
 */
using System;
using OverStore.Configuration;
using OverStore.Configuration.Mapping.Elements;

namespace OverStore.Configuration.PublicContract
{
    public abstract class ContractElement
    {
        /// <summary>
        /// Each subclass builds the mapper element for the given class instance type.
        /// </summary>
        public abstract MapperElement<TInstance> CreateMapperElement<TInstance>() where TInstance : class;
        public string Name { get; set; }
        public Type ValueType { get; set; }
    }
}
