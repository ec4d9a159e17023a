using System;
using System.Diagnostics;

namespace OverStore.Runtime.Repository.Depot.IdentifierGenerator
{
    /// <summary>
    /// Exposes Guid generator.
    /// </summary>
    /// <remarks>Class is stateless and thread-safe.</remarks>
    public sealed class GuidGenerator<TInstance> : IIdentifierGenerator<TInstance, Guid>
        where TInstance : class
    {
        #region Singleton members
        /// <summary>
        /// Hide default constructor.
        /// </summary>
        private GuidGenerator()
        {
            //hide constructor.
        }

        /// <summary>
        /// Singleton reference to default object.
        /// </summary>
        public static readonly IIdentifierGenerator<TInstance, Guid> Value = new GuidGenerator<TInstance>();
        #endregion

        #region IIdentifierGenerator Members
        /// <summary>
        /// Generates next identifier using Guid.NewGuid methods.
        /// </summary>
        public Guid NextIdentifier(TInstance instance)
        {
            // The instance is not used to build the identifier. It is only asserted in debug
            // builds.
            Debug.Assert(instance != null, "Generate identifier for null instance.");

            return Guid.NewGuid();
        }
        #endregion
    }

}
