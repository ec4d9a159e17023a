/*
 * Top-level configuration holding a data storage configuration and a list of repository
 * configurations; the Logger assigned by the builder comes from CommonRuntimeConfiguration. The
 * two protected overrides give the base class the storage component and the repository list, so
 * both accept a configuration built with plain property setters.
 */
namespace OverStore.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Exceptions.Configuration;
    using ObjectRepository;
    using ObjectRepository.Accessors;
    using Runtime.Configuration;
    using Runtime.Logger;
    using Runtime.ObjectRepository;
    using Runtime.OverStoreContext;
    using Runtime.Storage;

    public sealed class OverStoreConfiguration : CommonRuntimeConfiguration
    {
        
        public IComponentConfiguration<IDataStorage> DataStorage { get; set; }

        public List<IComponentConfiguration<IRepositoryBase>> Repositories { get; set; }

        public OverStoreConfiguration AddRepository(IComponentConfiguration<IRepositoryBase> repository)
        {
            if (repository == null) throw new ArgumentNullException("repository");
            // The list is created on first use, so a configuration built without the fluent
            // builder can still have repositories added.
            if (this.Repositories == null) this.Repositories = new List<IComponentConfiguration<IRepositoryBase>>();
            this.Repositories.Add(repository);
            return this;
        }

        protected override IDataStorage CreateDataStorage(IOverStoreContext context)
        {
            // Unlike repositories, storage has no default, so a missing one raises a configuration
            // exception here instead of a null reference later.
            if (this.DataStorage == null) throw this.ConfigurationException("Data storage is missing.");
            return this.DataStorage.CreateComponent(context);
        }

        /// <summary>
        /// A missing list means no repositories.
        /// </summary>
        protected override IEnumerable<IComponentConfiguration<IRepositoryBase>> GetRepositories()
        {
            return this.Repositories ?? Enumerable.Empty<IComponentConfiguration<IRepositoryBase>>();
        }
    }
}
