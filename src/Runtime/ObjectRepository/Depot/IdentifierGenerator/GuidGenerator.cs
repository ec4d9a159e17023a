using System;
using System.Diagnostics;

namespace OverStore.Runtime.ObjectRepository.Depot.IdentifierGenerator
{
    /// <summary>
    /// Generates <see cref="Guid"/> for given instance.
    /// </summary>
    /// <typeparam name="TInstance">Any class.</typeparam>
    public sealed class GuidGenerator<TInstance> : IIdentifierGenerator<TInstance, Guid>, IRuntimeComponent where TInstance : class
    {
        /// <summary>
        /// Ignores the instance; every call returns a new random Guid.
        /// </summary>
        public Guid NextIdentifier(TInstance instance)
        {
            // Only checked in debug builds; in release a null instance still gets a Guid.
            Debug.Assert(instance != null, "Generate identifier for null instance.");
            return Guid.NewGuid();
        }
    }
}
