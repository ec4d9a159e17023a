/*
 * Wraps another persistence service provider so that each instance-level operation first passes
 * its instance through the wrapped provider's Attach. The operation then runs on whatever Attach
 * returned. Attach, GetInstance, the object readers and SaveAll forward without that step, because
 * they either are the attach step or take no instance. The wrapper holds no state beyond the
 * reference to the wrapped provider, which does all the actual work.
 */
using System;
using System.Collections.Generic;
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.PersistenceServiceProvider
{
    public sealed class AttachPersistenceServiceProvider : IPersistenceServiceProvider
    {
        /// <summary>
        /// Set once in the constructor and never null afterwards, so no method needs to check it
        /// again.
        /// </summary>
        private readonly IPersistenceServiceProvider _OriginalProvider;

        public AttachPersistenceServiceProvider(IPersistenceServiceProvider originProvider)
        {
            if (ReferenceEquals(originProvider, null))
                throw new ArgumentNullException("originProvider");
            _OriginalProvider = originProvider;
        }

        /// <summary>
        /// The reload runs on the instance Attach returned, which need not be the argument. Since
        /// this method returns nothing, a caller keeping the original reference never receives the
        /// attached one.
        /// </summary>
        public override void Reload<TInstance>(TInstance instance)
        {
            TInstance attachedInstance = AttachInstance(instance);

            _OriginalProvider.Reload(attachedInstance);
        }

        /// <summary>
        /// The parameter reaches only Reload; the preceding attach uses the parameterless Attach
        /// overload.
        /// </summary>
        public override void Reload<TInstance, TParameter>(TInstance instance, TParameter parameter)
        {
            TInstance attachedInstance = AttachInstance(instance);

            _OriginalProvider.Reload(attachedInstance, parameter);
        }

        public override void Save<TInstance>(TInstance instance)
        {
            TInstance attachedInstance = AttachInstance(instance);

            _OriginalProvider.Save(attachedInstance);
        }

        public override void AcceptChanges<TInstance>(TInstance instance)
        {
            TInstance attachedInstance = AttachInstance(instance);

            _OriginalProvider.AcceptChanges(attachedInstance);
        }

        public override void MarkAsDeleted<TInstance>(TInstance instance)
        {
            TInstance attachedInstance = AttachInstance(instance);

            _OriginalProvider.MarkAsDeleted(attachedInstance);
        }

        public override void MarkAsDirty<TInstance>(TInstance instance)
        {
            TInstance attachedInstance = AttachInstance(instance);

            _OriginalProvider.MarkAsDirty(attachedInstance);
        }

        public override void Add<TInstance>(TInstance instance)
        {
            TInstance attachedInstance = AttachInstance(instance);

            _OriginalProvider.Add(attachedInstance);
        }

        /// <summary>
        /// Forwarded directly rather than through AttachInstance, so the instance is attached once,
        /// not twice.
        /// </summary>
        public override TInstance Attach<TInstance>(TInstance instance)
        {
            return _OriginalProvider.Attach(instance);
        }

        public override TInstance Attach<TInstance, TParameter>(TInstance instance, TParameter parameter)
        {
            return _OriginalProvider.Attach(instance, parameter);
        }

        /// <summary>
        /// Attaching first means the identifier is read from the instance the wrapped provider
        /// returns from Attach, not necessarily from the argument.
        /// </summary>
        public override TIdentifier GetIdentifier<TInstance, TIdentifier>(TInstance instance)
        {
            TInstance attachedInstance = AttachInstance(instance);
            return _OriginalProvider.GetIdentifier<TInstance, TIdentifier>(attachedInstance);
        }

        /// <summary>
        /// The new identifier is applied to the attached instance, so the change lands on that
        /// object even when Attach returns a different one.
        /// </summary>
        public override void UpdateIdentifier<TInstance, TIdentifier>(TInstance instance, TIdentifier newIdentifier)
        {
            TInstance attachedInstance = AttachInstance(instance);
            _OriginalProvider.UpdateIdentifier<TInstance, TIdentifier>(attachedInstance, newIdentifier);
        }

        /// <summary>
        /// There is no instance to attach yet, so the lookup by identifier is forwarded as is; the
        /// same holds for the overload taking record data.
        /// </summary>
        public override TInstance GetInstance<TInstance, TIdentifier>(TIdentifier identifier)
        {
            return _OriginalProvider.GetInstance<TInstance, TIdentifier>(identifier);
        }

        public override TInstance GetInstance<TInstance, TIdentifier>(TIdentifier identifier, TypedRecord data)
        {
            return _OriginalProvider.GetInstance<TInstance, TIdentifier>(identifier, data);
        }

        #region ..over

        /// <summary>
        /// The readers and SaveAll take no instance, so they pass straight through to the wrapped
        /// provider.
        /// </summary>
        public override IEnumerable<TItem> ExecuteObjectReader<TItem, TParameter>(TParameter parameter)
        {
            return _OriginalProvider.ExecuteObjectReader<TItem, TParameter>(parameter);
        }

        public override IEnumerable<TItem> ExecuteObjectReader<TItem>()
        {
            return _OriginalProvider.ExecuteObjectReader<TItem>();
        }

        public override void SaveAll()
        {
            _OriginalProvider.SaveAll();
        }

        #endregion

        /// <summary>
        /// Every instance-level method funnels through this helper, so pre-attachment is applied
        /// consistently and always uses the parameterless Attach overload.
        /// </summary>
        private TInstance AttachInstance<TInstance>(TInstance instance)
            where TInstance : class
        {
            return _OriginalProvider.Attach(instance);
        }
    }
}
