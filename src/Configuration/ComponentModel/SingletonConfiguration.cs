namespace OverStore.Configuration.ComponentModel
{
    using Runtime;
    using Runtime.OverStoreContext;

    /// <summary>
    /// Configuration that hands out one shared instance of TImplementation, created on first use.
    /// </summary>
    public sealed class SingletonConfiguration<TComponent, TImplementation> : IComponentConfiguration<TComponent>
        where TComponent : IRuntimeComponent
        where TImplementation : TComponent, new()
    {
        private TImplementation _Instance;
        private bool _Created;

        private SingletonConfiguration()
        {
        }

        /// <summary>
        /// Single shared configuration; the constructor is private.
        /// </summary>
        public static readonly SingletonConfiguration<TComponent, TImplementation> Value = new SingletonConfiguration<TComponent, TImplementation>();

        /// <summary>
        /// The context is not used; every call returns the same instance.
        /// </summary>
        public TComponent CreateComponent(IOverStoreContext context)
        {
            if (!_Created)
            {
                _Instance = new TImplementation();
                _Created = true;
            }
            return _Instance;
        }
    }
}
