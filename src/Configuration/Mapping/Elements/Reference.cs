namespace OverStore.Configuration.Mapping.Elements
{
    using System;
    using System.Linq;

    using OverStore.Configuration.ComponentModel;
    using OverStore.Configuration.Mapping;
    using OverStore.Exceptions;
    using OverStore.Runtime.Accessors;
    using OverStore.Runtime.PersistenceServiceProvider;
    using OverStore.Runtime.Repository;
    using OverStore.Runtime.Storage;

    /// <summary>
    /// Represents a single reference inside persisten domain model.
    /// </summary>
    /// <typeparam name="TInstance">Type of instance this reference will be assigned to or retrieved from.</typeparam>
    /// <typeparam name="TReference">Type of referenced instance.</typeparam>
    public class Reference<TInstance, TReference, TReferenceIdentifier> : MapperElement<TInstance>
         where TInstance : class
         where TReference : class
    {
        #region Internal State

        /// <summary>
        /// Stays null after the parameterless constructor until the Accessor property is set;
        /// GetValue and ApplyValue dereference it without a check.
        /// </summary>
        private ITypedAccessor<TInstance, TReference> accessor;

        #endregion

        #region Construction

        /// <summary>
        /// Creates a instance of referenced object.
        /// </summary>
        public Reference()
        {
        }

        /// <summary>
        /// Creates a instance of referenced object.
        /// </summary>
        /// <param name="name">Mapped name of persistent property.</param>
        /// <param name="accessor">
        /// Accessor that can be used by persistence engine to get and set property data.
        /// This param can not be a null reference.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Exception is raised if accessor param is a null reference.
        /// </exception>
        public Reference(
            string name,
            ITypedAccessor<TInstance, TReference> accessor) : base(name)
        {
            // Only this constructor rejects a null accessor; the Accessor setter accepts null.
            if (accessor == null)
                throw new ArgumentNullException("accessor");

            Accessor = accessor;
        }

        #endregion

        /// <summary>
        /// Gets a value that determines where this mapper element can be used: on save, load or both.
        /// </summary>
        public override MapperElementUsage ElementUsage
        {
            // The element both writes the reference identifier on save and restores the reference
            // on load.
            get { return MapperElementUsage.ExtractData | MapperElementUsage.ApplyData; }
        }

        /// <summary>
        /// Gets or sets an accessor for this element.
        /// </summary>
        public ITypedAccessor<TInstance, TReference> Accessor
        {
            get { return accessor; }
            set { accessor = value; }
        }

        /// <summary>
        /// Gets a value that must be stored value or perform loading of relevant instance.
        /// </summary>
        /// <returns>Value that must be stored.</returns>
        public override object GetValue(
            TInstance instance,
            IPersistenceServiceProvider provider)
        {
            // A null reference is stored as null, so no registry lookup is made for it.
            TReference refInstance = Accessor.GetValue(instance);
            if (refInstance == null)
            {
                return null;
            }

            // The reference itself is not stored; its identifier, obtained from the registry for
            // TReference, is what goes into the record.
            IRegistry<TReference, TReferenceIdentifier> refRegistry =
                (IRegistry<TReference, TReferenceIdentifier>)provider.GetRegistry<TReference, TReferenceIdentifier>();

            return refRegistry.GetIdentifier(refInstance);
        }

        /// <summary>
        /// Applies a value obtained from storage.
        /// </summary>
        /// <param name="instance">Instance of value will me applied to.</param>
        /// <param name="data">Data storage record.</param>
        /// <param name="provider">Persistence service provider.</param>
        public override void ApplyValue(
            TInstance instance,
            IRecord data,
            IPersistenceServiceProvider provider)
        {
            // A missing column leaves the property untouched, while a present null clears it; the
            // two cases are handled differently on purpose.
            Object loadedValue;

            // There is no value in the record so may be the property name is mapped
            // to other name.
            if (!data.TryGetValue(Name, out loadedValue))
            {
                return;
            }

            // Value is null. This mean that is was null while serialization. So reference
            // must be restored in non-initialized state.
            if (Object.ReferenceEquals(loadedValue, null))
            {
                Accessor.SetValue(instance, default(TReference));
                return;
            }

            IRegistry<TReference, TReferenceIdentifier> refRegistry =
                (IRegistry<TReference, TReferenceIdentifier>)provider.GetRegistry<TReference, TReferenceIdentifier>();

            // The cast throws InvalidCastException if the record holds a value of another type
            // than TReferenceIdentifier, for example a boxed long where an int is expected.
            Accessor.SetValue(instance, refRegistry.GetInstance((TReferenceIdentifier)loadedValue));
        }
    }
}
