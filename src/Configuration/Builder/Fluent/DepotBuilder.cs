/*
 * Collects the delegates of a DelegateDepotConfiguration through a fixed chain of steps:
 * create-instance function, then optional identifier storage, then identifier generator, then
 * EndDepot. Every step holds the same depot object and the same repository DepotStep. Each call
 * writes into that shared depot before returning the next step, so the return types force the
 * order of calls. EndDepot passes the filled depot to DepotStep.WithDepot, which returns the
 * repository builder's MapperStep.
 */
using System;
using OverStore.Configuration.ObjectRepository.Depot;
using OverStore.Runtime.ObjectRepository.Depot.IdentifierGenerator;

namespace OverStore.Configuration.Builder.Fluent
{
    public static class DepotBuilder<TInstance, TIdentifier>
        where TInstance : class
    {
        public class DepotCreateInstanceStep
        {
            readonly DelegateDepotConfiguration<TInstance, TIdentifier> _Depot;
            readonly ObjectRepositoryBuilder<TInstance, TIdentifier>.DepotStep _Step;


            public DepotCreateInstanceStep(DelegateDepotConfiguration<TInstance, TIdentifier> depot,
                ObjectRepositoryBuilder<TInstance, TIdentifier>.DepotStep step)
            {
                // Both references are carried unchanged into every later step, so a null is
                // rejected here rather than surfacing only when EndDepot finally uses them.
                if (ReferenceEquals(depot, null))
                {
                    throw new ArgumentNullException("depot");
                }
                if (ReferenceEquals(step, null))
                {
                    throw new ArgumentNullException("step");
                }
                this._Step = step;
                this._Depot = depot;
            }

            public DepotStoreIdentifierStep CreateInstance(Func<TInstance> createInstance)
            {
                if (ReferenceEquals(createInstance, null))
                    throw new ArgumentNullException("createInstance");

                // This overwrites any earlier factory on the shared depot, so calling
                // CreateInstance twice on the same step keeps only the last delegate.
                this._Depot.CreateInstanceFunction = createInstance;

                return new DepotStoreIdentifierStep(this._Depot, this._Step);
            }
        }

        public class DepotStoreIdentifierStep
        {
            readonly DelegateDepotConfiguration<TInstance, TIdentifier> _Depot;
            readonly ObjectRepositoryBuilder<TInstance, TIdentifier>.DepotStep _Step;

            public DepotStoreIdentifierStep(DelegateDepotConfiguration<TInstance, TIdentifier> depot,
                ObjectRepositoryBuilder<TInstance, TIdentifier>.DepotStep step)
            {
                if (ReferenceEquals(depot, null))
                    throw new ArgumentNullException("depot");

                if (ReferenceEquals(step, null))
                    throw new ArgumentNullException("step");

                this._Depot = depot;
                this._Step = step;
            }

            /// <summary>
            /// getStoredIdentifier may be null, since the single-argument overload forwards null
            /// for it; only storeIdentifierCopy is required.
            /// </summary>
            public DepotIdentifierGeneratorStep StoreIdentifier(Func<TInstance, TIdentifier> getStoredIdentifier, Action<TInstance, TIdentifier> storeIdentifierCopy)
            {
                if (ReferenceEquals(storeIdentifierCopy, null))
                    throw new ArgumentNullException("storeIdentifierCopy");

                // Both delegates are written even when getStoredIdentifier is null, so a null
                // replaces any getter set earlier on the same depot.
                this._Depot.StoreIdentifierCopy = storeIdentifierCopy;
                this._Depot.GetStoredIdentifier = getStoredIdentifier;

                return new DepotIdentifierGeneratorStep(this._Depot, this._Step);
            }

            public DepotIdentifierGeneratorStep StoreIdentifier(Action<TInstance, TIdentifier> storeIdentifierCopy)
            {
                return this.StoreIdentifier(null, storeIdentifierCopy);
            }

            /// <summary>
            /// Skips identifier storage: neither StoreIdentifierCopy nor GetStoredIdentifier is
            /// touched, so they keep whatever the depot already held.
            /// </summary>
            public DepotIdentifierGeneratorStep DontStoreIdentifier()
            {
                return new DepotIdentifierGeneratorStep(this._Depot, this._Step);
            }
        }

        public class DepotIdentifierGeneratorStep
        {
            readonly DelegateDepotConfiguration<TInstance, TIdentifier> _Depot;
            readonly ObjectRepositoryBuilder<TInstance, TIdentifier>.DepotStep _Step;


            public DepotIdentifierGeneratorStep(DelegateDepotConfiguration<TInstance, TIdentifier> depot, ObjectRepositoryBuilder<TInstance, TIdentifier>.DepotStep step)
            {
                if (ReferenceEquals(depot, null))
                    throw new ArgumentNullException("depot");

                if (ReferenceEquals(step, null))
                    throw new ArgumentNullException("step");

                this._Depot = depot;
                this._Step = step;
            }

            /// <summary>
            /// Sets identifier generator.
            /// </summary>
            public EndStep WithIdentifierGenerator(IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> identifierGenerator)
            {
                if (ReferenceEquals(identifierGenerator, null))
                    throw new ArgumentNullException("identifierGenerator");

                // The depot stores the configuration object itself; no generator component is
                // created at this point.
                this._Depot.IdentifierGenerator = identifierGenerator;

                return new EndStep(this._Depot, this._Step);
            }

        }

        public class EndStep
        {
            readonly DelegateDepotConfiguration<TInstance, TIdentifier> _Depot;
            readonly ObjectRepositoryBuilder<TInstance, TIdentifier>.DepotStep _Step;

            public EndStep(DelegateDepotConfiguration<TInstance, TIdentifier> depot, ObjectRepositoryBuilder<TInstance, TIdentifier>.DepotStep step)
            {
                if (ReferenceEquals(depot, null)) throw new ArgumentNullException("depot");
                if (ReferenceEquals(step, null)) throw new ArgumentNullException("step");

                this._Depot = depot;
                this._Step = step;
            }

            /// <summary>
            /// Hands WithDepot the same depot instance that every earlier step modified, and
            /// returns the MapperStep it produces so the outer builder moves on to its mapper.
            /// </summary>
            public ObjectRepositoryBuilder<TInstance, TIdentifier>.MapperStep EndDepot()
            {
                return this._Step.WithDepot(this._Depot);
            }
        }
    }
}
