using OverStore.Runtime;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Repository;
using OverStore.Runtime.Storage;
using System;
using System.Collections.Generic;

namespace OverStore.Configuration
{
    /// <summary>
    /// Represents an IMapperElementConfiguration implementation which allows configuring the composite keys update. The key consists of 2 properties.
    /// </summary>
    /// <typeparam name="TInstance">The identifiable repository-stored upper bound type, for which the mapper element is configured.</typeparam>
    /// <typeparam name="TFirst">The type of the first key component.</typeparam>
    /// <typeparam name="TSecond">The type of the second key component.</typeparam>
    /// <seealso cref="IMapperElementConfiguration{TInstance}"/>
    /// <seealso cref="MapperElement{TInstance}"/>
    public class UpdateKey2<TInstance, TFirst, TSecond> : MapperElement<TInstance> where TInstance : class
    {
        /// <summary>
        /// Holds the two component names with default values; each applied key is a copy of it with
        /// the real values.
        /// </summary>
        private readonly Key2<TFirst, TSecond> _KeyPrototype;
        /// <summary>
        /// Gets or sets the name of the first component of the key.
        /// </summary>
        /// <value>
        /// The name of the first component of the key.
        /// </value>
        public string FirstName { get; protected set; }

        /// <summary>
        /// Gets or sets the name of the second component of the key.
        /// </summary>
        /// <value>
        /// The name of the second component of the key.
        /// </value>
        public string SecondName { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateKey2{TInstance,TFirst,TSecond}" /> class.
        /// </summary>
        /// <param name="firstName">The name of the first component of the key.</param>
        /// <param name="secondName">The name of the second component of the key.</param>
        public UpdateKey2(string firstName, string secondName)
            : base("UpdateIdentifier2_" + Guid.NewGuid().ToString())
        {
            FirstName = firstName;
            SecondName = secondName;
            _KeyPrototype = new Key2<TFirst, TSecond>(new KeyValuePair<string, TFirst>(firstName, default(TFirst)), new KeyValuePair<string, TSecond>(secondName, default(TSecond)));
        }

        ///<summary>
        /// Gets the element usage - get data or apply data in mapper terms.
        ///</summary>
        public override MapperElementUsage ElementUsage
        {
            get
            {
                // Apply-only; GetValue throws, so this element must never be used to read data.
                return MapperElementUsage.ApplyData;
            }
        }

        /// <summary>
        /// Returns a value on the instance for the element name given as a parameter.
        /// </summary>
        /// <param name="instance">The object instance.</param>
        /// <param name="provider">The provider which allows to cross service injection access.</param>
        /// <returns>The element value given by the <c>Name</c> property.</returns>
        /// <exception cref="NotSupportedException">Method not supported.</exception>
        public override object GetValue(TInstance instance, IPersistenceServiceProvider provider)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Applies a value to the object instance given as a parameter.
        /// </summary>
        /// <param name="instance">The object instance.</param>
        /// <param name="data">The data to apply to the object properties.</param>
        /// <param name="provider">The provider which allows to cross service injection access.</param>
        public override void ApplyValue(TInstance instance, IRecord data, IPersistenceServiceProvider provider)
        {
            object firstValue;
            // If either component is missing from the record, the method returns silently and the
            // identifier stays unchanged.
            if (!data.TryGetValue(FirstName, out firstValue))
                return;

            // A direct cast: a stored value of another type, or DBNull, throws
            // InvalidCastException.
            TFirst first = (TFirst)firstValue;
            object secondValue;
            if (!data.TryGetValue(SecondName, out secondValue))
                return;

            TSecond second = (TSecond)secondValue;

            var identifier = _KeyPrototype.CreateCopy(first, second);

            // The registry is keyed by Key2 of the same component types, so the object repository
            // must use that key type as its identifier.
            var registry = provider.GetRegistry<TInstance, Key2<TFirst, TSecond>>();

            // Re-keys the instance in the registry with the key read from the record.
            registry.UpdateIdentifier(instance, identifier);
        }
    }
}
