/*
 * A depot with int identifiers that forwards every member to a GenericDepot. The inner depot is
 * built with a no-op identifier applier, construction through Activator, default int equality and
 * a SequentialGenerator. Identifiers are held only by the inner depot and are never written into
 * the instances themselves.
 */
using OverStore.Runtime.Repository.ObjectRepository.Depot.IdentifierGenerator;
using System;
using System.Collections.Generic;

namespace OverStore.Runtime.Repository.ObjectRepository.Depot
{
    public sealed class DummyDepot<TInstance>: IDepot<TInstance, int>
        where TInstance: class
    {
        private readonly Depot<TInstance, int> _InnerDepot;

        /// <summary>
        /// Does nothing, so identifier updates never touch the instance's own properties.
        /// </summary>
        private static void EmptyApplyIdentifier(TInstance instance, int identifier)
        {
        }

        /// <summary>
        /// Requires a public parameterless constructor. Activator.CreateInstance&lt;T&gt; throws
        /// MissingMethodException without one.
        /// </summary>
        private static TInstance CreateInstance()
        {
            return Activator.CreateInstance<TInstance>();
        }

        public DummyDepot()
        {
            // Every call on this class goes through this single inner depot, so its state is the
            // depot's state.
            _InnerDepot = new GenericDepot<TInstance, int>(
                EmptyApplyIdentifier,
                CreateInstance,
                EqualityComparer<int>.Default,
                new SequentialGenerator<TInstance>(0, -1));

        }

        #region IDepot<TInstance, int> Members

        public int GetObjectIdentifier(TInstance instance)
        {
            return _InnerDepot.GetObjectIdentifier(instance);
        }

        public void UpdateIdentifier(TInstance instance, int newIdentifier)
        {
            _InnerDepot.UpdateIdentifier(instance, newIdentifier);
        }

        public bool PutInstanceIfNotExist(TInstance instance)
        {
            return _InnerDepot.PutInstanceIfNotExist(instance);
        }

        public TInstance GetOrCreate(int identifier, out bool created)
        {
            return _InnerDepot.GetOrCreate(identifier, out created);
        }

        public void RemoveObject(TInstance instance)
        {
            _InnerDepot.RemoveObject(instance);
        }

        public IEnumerable<TInstance> GetRegisteredObjects()
        {
            // Forwards to the inner depot's RegisteredObjects, whose name differs from this
            // method's.
            return _InnerDepot.RegisteredObjects();
        }

        public bool IsInstanceRegistered(TInstance instance)
        {
            return _InnerDepot.IsInstanceRegistered(instance);
        }

        #endregion
    }
}
