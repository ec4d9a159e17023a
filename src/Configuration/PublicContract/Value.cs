/*
 * A contract element for a property stored by value. It turns itself into a typed mapper element
 * whose accessor reads and writes the property of the same name. Because ValueType is known only
 * at runtime, CreateMapperElement reaches the generic CreateValue through reflection, closed over
 * TInstance and ValueType.
 */
using OverStore.Configuration.Mapping.Elements;
using OverStore.Configuration.Mapping.Elements.Accessor;
using OverStore.Runtime.Accessors;
using System;

namespace OverStore.Configuration.PublicContract
{
    public class Value: ContractElement
    {
        /// <summary>
        /// True for reference types, interfaces and Nullable&lt;T&gt;; other value types cannot
        /// hold null.
        /// </summary>
        public bool AllowNull
        {
            get { return ValueType.IsClass || ValueType.IsInterface || (ValueType.IsGenericType && ValueType.GetGenericTypeDefinition() == typeof(Nullable<>)); }
        }

        public override OverStore.Configuration.Mapping.Elements.MapperElement<TInstance> CreateMapperElement<TInstance>()
        {
            // The lookup is by name, so renaming CreateValue or adding an overload of it breaks
            // this call.
            System.Reflection.MethodInfo methodInfo = typeof(Value).GetMethod("CreateValue");
            System.Reflection.MethodInfo genericMethodInfo = methodInfo.MakeGenericMethod(typeof(TInstance), ValueType);

            // MethodInfo.Invoke wraps any exception from CreateValue in a
            // TargetInvocationException.
            return (MapperElement<TInstance>)genericMethodInfo.Invoke(this, null);
        }

        public OverStore.Configuration.Mapping.Elements.Value<TInstance, TValue> CreateValue<TInstance, TValue>()
            where TInstance: class
        {
            // Name serves as both the element's name and the property the accessor binds to.
            return new OverStore.Configuration.Mapping.Elements.Value<TInstance, TValue>()
            {
                Name = Name,
                Accessor = new PropertyAccessor<TInstance, TValue>(Name)
            };
        }
    }
}
