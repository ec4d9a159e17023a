using System;
using System.Globalization;
using System.Reflection;

using OverStore.Runtime.ObjectRepository.Accessors;

namespace OverStore.Configuration.ObjectRepository.Accessors
{
    /// <summary>
    /// Reads and writes a public property of the instance found by name.
    /// </summary>
    /// <typeparam name="TInstance">The type of the instance to be accessed.</typeparam>
    /// <typeparam name="TValue">The type of the property.</typeparam>
    public sealed class PropertyAccessor<TInstance, TValue> : ITypedAccessor<TInstance, TValue> where TInstance : class
    {
        private readonly PropertyInfo _Property;

        /// <summary>
        /// The property must exist on TInstance and be of type TValue.
        /// </summary>
        public PropertyAccessor(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException("propertyName");

            _Property = typeof(TInstance).GetProperty(propertyName);
            if (_Property == null || _Property.PropertyType != typeof(TValue))
                throw new ArgumentException(
                    string.Format(CultureInfo.InvariantCulture, "Type {0} has no property {1} of type {2}.", typeof(TInstance), propertyName, typeof(TValue)),
                    "propertyName");
        }

        public TValue GetValue(TInstance instance)
        {
            return (TValue)_Property.GetValue(instance, null);
        }

        public void SetValue(TInstance instance, TValue value)
        {
            _Property.SetValue(instance, value, null);
        }

        object IAccessor.GetValue(object instance)
        {
            return GetValue((TInstance)instance);
        }

        void IAccessor.SetValue(object instance, object value)
        {
            SetValue((TInstance)instance, (TValue)value);
        }
    }
}
