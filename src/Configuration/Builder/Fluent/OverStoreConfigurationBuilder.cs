/*
 * Builds an OverStoreConfiguration through a fixed chain of steps: a logger, then a data storage,
 * then any number of repositories, then End. Every step object wraps the same BuilderParameters
 * instance. Each step writes its value into that instance and passes it to the next step's
 * constructor. Because each step's return type only offers the next call, the order is enforced at
 * compile time rather than by runtime checks. End turns the collected values into the
 * configuration.
 */
namespace OverStore.Configuration.Builder.Fluent
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Runtime.Logger;
    using Runtime.ObjectRepository;
    using Runtime.Storage;

    public static class OverStoreConfigurationBuilder
    {
        /// <summary>
        /// Mutable holder shared by every step of one chain; Configure creates one for each chain
        /// it starts.
        /// </summary>
        public class BuilderParameters
        {
            public IComponentConfiguration<IDataStorage> DataStorage { get; set; }
            public IComponentConfiguration<ILogger> Logger { get; set; }

            public List<IComponentConfiguration<IRepositoryBase>> Repositories
            {
                get { return this._Repositories; }
            }

            /// <summary>
            /// Created once and exposed without a setter, so steps append to this list rather than
            /// replace it.
            /// </summary>
            private readonly List<IComponentConfiguration<IRepositoryBase>> _Repositories = new List<IComponentConfiguration<IRepositoryBase>>();

            public OverStoreConfiguration CreateConfiguration()
            {
                // The configuration receives this same list object, not a copy, so it and these
                // parameters share one repository list.
                return new OverStoreConfiguration()
                {
                    Logger = this.Logger,
                    DataStorage = this.DataStorage,
                    Repositories = this.Repositories
                };
            }
        }

        public class LoggerStep
        {
            private readonly BuilderParameters _Params;
            public LoggerStep(BuilderParameters parameters)
            {
                Debug.Assert(parameters != null, "parameters != null");
                this._Params = parameters;
            }

            /// <summary>
            /// Stores the logger and moves to the storage step, which wraps the same parameters
            /// object.
            /// </summary>
            public DataStorageStep WithLogger(IComponentConfiguration<ILogger> logger)
            {
                this._Params.Logger = logger;
                return new DataStorageStep(this._Params);
            }
        }

        public class DataStorageStep
        {
            private readonly BuilderParameters _Params;
            public DataStorageStep(BuilderParameters parameters)
            {
                Debug.Assert(parameters != null, "parameters != null");
                this._Params = parameters;
            }

            /// <summary>
            /// Storage is required, so null is rejected here, before the chain can reach End.
            /// </summary>
            public RepositoryStep WithDataStorage(IComponentConfiguration<IDataStorage> dataStorage)
            {
                if (ReferenceEquals(dataStorage, null)) throw new ArgumentNullException("dataStorage");
                this._Params.DataStorage = dataStorage;
                return new RepositoryStep(this._Params);
            }
        }

        public class RepositoryStep
        {
            private readonly BuilderParameters _Params;
            public RepositoryStep(BuilderParameters parameters)
            {
                Debug.Assert(parameters != null, "parameters != null");
                this._Params = parameters;
            }

            /// <summary>
            /// Returns this same step so repositories can be chained; each call appends, so adding
            /// one configuration twice stores it twice.
            /// </summary>
            public RepositoryStep AddRepository(Configuration.IComponentConfiguration<IRepositoryBase> repository)
            {
                if (ReferenceEquals(repository, null)) throw new ArgumentNullException("repository");
                this._Params.Repositories.Add(repository);
                return this;
            }

            /// <summary>
            /// May be called with no repositories added; the configuration then gets the empty
            /// list.
            /// </summary>
            public OverStoreConfiguration End()
            {
                return this._Params.CreateConfiguration();
            }
        }
    }
}
