/*
 * An apply-only mapper element that builds a three-part Key3 from three named record fields and
 * sets it as the instance's identifier in the registry keyed by that type. The element's name is
 * generated from a fresh Guid. The three field names are stored in FirstName, SecondName and
 * ThirdName and are also baked into a key prototype at construction.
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
    public class UpdateKey3<TInstance, TFirst, TSecond, TThird>: MapperElement<TInstance>
         where TInstance : class
    {
        /// <summary>
        /// Holds the three field names with default values. Each apply call copies it with the
        /// values it has read.
        /// </summary>
        private readonly Key3<TFirst, TSecond, TThird> _KeyPrototype;

        public UpdateKey3(string firstName, string secondName, string thirdName)
            : base("UpdateIdentifier3_" + Guid.NewGuid().ToString())
        {
            this.FirstName = firstName;
            SecondName = secondName;
            ThirdName = thirdName;

            _KeyPrototype = new Key3<TFirst, TSecond, TThird>(
                new KeyValuePair<string, TFirst>(firstName, default(TFirst)),
                new KeyValuePair<string, TSecond>(secondName, default(TSecond)),
                new KeyValuePair<string, TThird>(thirdName, default(TThird)));
        }

        public override MapperElementUsage ElementUsage
        {
            get { return MapperElementUsage.ApplyData; }
        }

        public string FirstName { get; protected set; }
        public string SecondName { get; protected set; }
        public string ThirdName { get; protected set; }

        #region Overrides ...

        public override object GetValue(TInstance instance, IPersistenceServiceProvider provider)
        {
            throw new NotSupportedException();
        }

        public override void ApplyValue(TInstance instance, IRecord data, IPersistenceServiceProvider provider)
        {
            // All three fields must be present, otherwise the method returns quietly and leaves
            // the identifier untouched.
            object firstRaw;
            if (!data.TryGetValue(FirstName, out firstRaw))
                return;
            object secondRaw;
            if (!data.TryGetValue(SecondName, out secondRaw))
                return;
            object thirdRaw;
            if (!data.TryGetValue(ThirdName, out thirdRaw))
                return;

            // The casts run only after all three lookups succeed. Each is an unboxing that needs
            // the exact type, so a boxed int for a long part throws InvalidCastException.
            TFirst valueOf = (TFirst)firstRaw;
            TSecond valueOs = (TSecond)secondRaw;
            TThird valueOt = (TThird)thirdRaw;
            
            Key3<TFirst, TSecond, TThird> compositeIndex = _KeyPrototype.CreateCopy(valueOf, valueOs, valueOt);

            // The registry is chosen by the full Key3 type, so its identifier type must be Key3 of
            // exactly these three type arguments.
            IRegistry<TInstance, Key3<TFirst, TSecond, TThird>> registry = provider.GetRegistry<TInstance, Key3<TFirst, TSecond, TThird>>();
            registry.UpdateIdentifier(instance, compositeIndex);
        }

        #endregion
    }
}
