/*
 * Provides one shared configuration, the private constructor making Value its only instance, whose
 * CreateGenerator ignores the context and returns the shared GuidGenerator<TInstance>.Value to
 * every caller.
 */
using System;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository.Depot.IdentifierGenerator;

namespace OverStore.Configuration.Repository.Depot.IdentifierGenerator
{
    public sealed class GuidGeneratorConfiguration<TInstance> : IIdentifierGeneratorConfiguration<TInstance, Guid>
        where TInstance : class
    {
        private GuidGeneratorConfiguration()
        {
        }

        public Runtime.Repository.Depot.IdentifierGenerator.IIdentifierGenerator<TInstance, Guid> CreateGenerator(IOverStoreContext context)
        {
            return GuidGenerator<TInstance>.Value;
        }

        public static readonly IIdentifierGeneratorConfiguration<TInstance, Guid> Value = new GuidGeneratorConfiguration<TInstance>();
    }
}
