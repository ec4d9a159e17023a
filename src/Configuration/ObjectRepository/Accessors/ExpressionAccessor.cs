using System;

using OverStore.Runtime.ObjectRepository.Accessors;

namespace OverStore.Configuration.ObjectRepository.Accessors
{
    /// <summary>
    /// Provides a fluently configurable read-write accessor.
    /// </summary>
    /// <typeparam name="TInstance">The type of the instance to be accessed.</typeparam>
    /// <typeparam name="TValue">The type of the value to be persisted.</typeparam>
    public sealed class ExpressionAccessor<TInstance, TValue> : ITypedAccessor<TInstance, TValue> where TInstance : class
    {
        /// <summary>
        /// Both delegates are required and fixed at construction, so GetValue and SetValue never
        /// meet a null delegate.
        /// </summary>
        private readonly Func<TInstance, TValue> _GetValueFunction;
        private readonly Action<TInstance, TValue> _SetValueFunction;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionAccessor&lt;TInstance,TValue&gt;" /> class.
        /// </summary>
        /// <param name="getValue">The get value.</param>
        /// <param name="setValue">The set value.</param>
        public ExpressionAccessor(Func<TInstance, TValue> getValue, Action<TInstance, TValue> setValue)
        {
            if (getValue == null)
                throw new ArgumentNullException("getValue");
            if (setValue == null)
                throw new ArgumentNullException("setValue");

            _GetValueFunction = getValue;
            _SetValueFunction = setValue;
        }

        /// <summary>
        /// Gets the value bound to the specified instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>The value.</returns>
        public TValue GetValue(TInstance instance)
        {
            return _GetValueFunction(instance);
        }

        /// <summary>
        /// Assigns the specified value to the specified instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="value">The value.</param>
        public void SetValue(TInstance instance, TValue value)
        {
            _SetValueFunction(instance, value);
        }

        /// <summary>
        /// Untyped bridge for callers that only know IAccessor. The cast throws
        /// InvalidCastException when the instance is not a TInstance.
        /// </summary>
        object IAccessor.GetValue(object instance)
        {
            return GetValue((TInstance)instance);
        }

        /// <summary>
        /// Casting a null value to TValue succeeds for reference and nullable types but throws
        /// NullReferenceException when TValue is a non-nullable value type.
        /// </summary>
        void IAccessor.SetValue(object instance, object value)
        {
            SetValue((TInstance)instance, (TValue)value);
        }
    }
}
