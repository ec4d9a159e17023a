/*
 * Maps one named value between an instance and a record through a typed accessor, in both
 * directions.
 */
using System;

using OverStore.Runtime.Accessors;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration.Mapping.Elements
{
    public sealed class Value<TInstance, TValue> : MapperElement<TInstance>
        where TInstance : class
    {
        private ITypedAccessor<TInstance, TValue> _Accessor;

        /// <summary>
        /// Leaves Accessor null, so it must be set through the property before GetValue or
        /// ApplyValue is called.
        /// </summary>
        public Value()
        {
        }

        public Value(string name, ITypedAccessor<TInstance, TValue> accessor)
            : base(name)
        {
            if (accessor == null) 
                throw new ArgumentNullException("accessor");

            this.Accessor = accessor;
        }

        /// <summary>
        /// The element name doubles as the property name for the default PropertyAccessor.
        /// </summary>
        public Value(string name)
            : this(name, new PropertyAccessor<TInstance, TValue>(name))
        {
        }

        public override MapperElementUsage ElementUsage
        {
            get { return MapperElementUsage.ExtractData | MapperElementUsage.ApplyData; }
        }

        /// <summary>
        /// Извлекает значение из экземпляра.
        /// </summary>
        public override object GetValue(TInstance instance, IPersistenceServiceProvider provider)
        {
            return this.Accessor.GetValue(instance);
        }

        /// <summary>
        /// Применяет данные в экземпляра переданный.
        /// </summary>
        /// <param name="instance">Данные применяются к этому объекту.</param>
        /// <param name="data">Данные.</param>
        public override void ApplyValue(TInstance instance, IRecord data, IPersistenceServiceProvider provider)
        {
            object value;

            // A record with no field under this element's Name leaves the instance unchanged.
            if (!data.TryGetValue(this.Name, out value))
                return;

            // The stored object must be a TValue; any other type makes this cast throw
            // InvalidCastException.
            TValue typedValue = (TValue) value;

            this.Accessor.SetValue(instance, typedValue);
        }

        public ITypedAccessor<TInstance, TValue> Accessor
        {
            get { return this._Accessor; }
            set { this._Accessor = value; }
        }
    }
}
