/*
 * Identity store linking instances to identifiers. Besides the object identifier it keeps a stored
 * identifier and a pending new identifier that is later accepted or rejected. It can also get or
 * create the instance for an identifier, reporting through created which case happened.
 */
namespace OverStore.Runtime.ObjectRepository.Depot
{
    using System.Collections.Generic;

    public interface IDepot<TInstance, TIdentifier> : IRuntimeComponent
        where TInstance : class
    {
        TIdentifier GetStoredIdentifier(TInstance instance);

        void SetStoredIdentifier(TInstance instance, TIdentifier oldIdentifier);

        TIdentifier GetObjectIdentifier(TInstance instance);

        void PutNewIdentifier(TInstance instance, TIdentifier newIdentifier);

        void AcceptNewIdentifier(TInstance instance);

        void RejectNewIdentifier(TInstance instance);

        bool TryPutInstance(TInstance instance);

        TInstance GetOrCreate(TIdentifier identifier, out bool created);

        void RemoveObject(TInstance instance);

        IEnumerable<TInstance> RegisteredObjects();

        bool IsInstanceRegistered(TInstance instance);
    }
}
