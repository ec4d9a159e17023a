/*
 * An apply-only mapper element that builds a two-part Key2 from two named record fields and sets
 * it as the instance's identifier in the matching registry. The element's own name is generated
 * from a fresh Guid. The field names are kept separately in FirstName and SecondName.
 */
using OverStore.CompositeIdentifiers;
using OverStore.Runtime.Mapping;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Repository;
using OverStore.Runtime.Storage;
using System;
using System.Collections.Generic;

namespace OverStore.Configuration.Mapping.Elements
{
    public class UpdateKey2<TInstance, TFirst, TSecond>: MapperElement<TInstance>
         where TInstance : class
    {
        /// <summary>
        /// Pairs each field name with a default value. It is built once, and CreateCopy produces a
        /// key that carries the real values.
        /// </summary>
        private readonly Key2<TFirst, TSecond> _KeyPrototype;

        public UpdateKey2(string firstName, string secondName)
            : base("UpdateIdentifier2_" + Guid.NewGuid().ToString())
        {
            FirstName = firstName;
            SecondName = secondName;
            
            _KeyPrototype = new Key2<TFirst, TSecond>(
                new KeyValuePair<string, TFirst>(firstName, default(TFirst)),
                new KeyValuePair<string, TSecond>(secondName, default(TSecond)));
        }

        public override MapperElementUsage ElementUsage
        {
            get { return MapperElementUsage.ApplyData; }
        }

        public string FirstName { get; protected set; }
        public string SecondName { get; protected set; }

        #region Overrides ...

        public override object GetValue(TInstance instance, IPersistenceServiceProvider provider)
        {
            throw new NotSupportedException();
        }

        public override void ApplyValue(TInstance instance, IRecord data, IPersistenceServiceProvider provider)
        {
            object valueOfRaw;
            // If either field is missing, the method returns and no identifier is changed.
            if (!data.TryGetValue(FirstName, out valueOfRaw))
                return;

            // The cast runs before the second field is looked up. A first value of the wrong type
            // throws even when the second field is absent.
            TFirst valueOf = (TFirst)valueOfRaw;

            object valueOsRaw;
            if (!data.TryGetValue(SecondName, out valueOsRaw))
                return;

            TSecond valueOs = (TSecond)valueOsRaw;
            
            // The new key keeps the prototype's field names and carries the two values read from
            // the record.
            Key2<TFirst, TSecond> compositeIndex = _KeyPrototype.CreateCopy(valueOf, valueOs);

            IRegistry<TInstance, Key2<TFirst, TSecond>> registry = provider.GetRegistry<TInstance, Key2<TFirst, TSecond>>();
            registry.UpdateIdentifier(instance, compositeIndex);
        }

        #endregion
    }
}
