/*
 * Base for repository configurations: it holds the optional CallbackManager and DeferredLoader
 * configurations and leaves building the repository to each subclass's CreateComponent. The
 * non-generic IRepositoryBase interface is served by forwarding to that typed CreateComponent.
 * Validate checks the two optional parts as nested results, and subclasses can chain their own
 * checks on the returned result.
 */
using OverStore.Configuration.Validation;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.ObjectRepository;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.ObjectRepository.DeferredLoader;
using OverStore.Runtime.ObjectRepository.CallbackManager;

namespace OverStore.Configuration.ObjectRepository
{
    public abstract class RepositoryConfigurationBase<TInstance> : IComponentConfiguration<IRepository<TInstance>>, IComponentConfiguration<IRepositoryBase>, ISupportValidation
        where TInstance : class
    {
        public abstract IRepository<TInstance> CreateComponent(IOverStoreContext context);

        public IComponentConfiguration<ICallbackManager<TInstance>> CallbackManager
        {
            get;
            set;
        }

        public IComponentConfiguration<IDeferredLoader<TInstance>> DeferredLoader
        {
            get;
            set;
        }

        /// <summary>
        /// Lets this configuration be used where the repository type is not known generically. The
        /// result is the same object the typed CreateComponent returns, seen as IRepositoryBase.
        /// </summary>
        IRepositoryBase IComponentConfiguration<IRepositoryBase>.CreateComponent(IOverStoreContext context)
        {
            return CreateComponent(context);
        }

        public virtual ValidationResult Validate()
        {
            return new ValidationResult(this)
                .ValidateToNestedResult(CallbackManager)
                .ValidateToNestedResult(DeferredLoader);
        }
    }
}
