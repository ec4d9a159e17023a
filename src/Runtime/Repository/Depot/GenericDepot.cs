/*
 * Keeps an identity map for one repository in two dictionaries, identifier to instance and
 * instance to identifier, which every method updates together. Identifiers come from the generator
 * when an unregistered instance is asked for or put. They come from the caller through
 * UpdateIdentifier and GetOrCreate. The apply delegate pushes an identifier into an instance, and
 * the create delegate builds an instance for an unmapped identifier. Failures of these delegates
 * and of the generator are wrapped in DepotException.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using OverStore.Exceptions;
using OverStore.Runtime.Repository.Depot.IdentifierGenerator;

namespace OverStore.Runtime.Repository.Depot
{
    /// <summary>
    ///     Generic depot implementation that is capable of registering an object instance and generate a retrieval key for it.
    /// </summary>
    /// <typeparam name="TInstance">
    ///     Type of objects registered in the object registry
    /// </typeparam>
    /// <typeparam name="TIdentifier">
    ///     Type of the object identifier. With Guid type for example this means that each object will have an id of type Guid.
    /// </typeparam>
    public sealed class GenericDepot<TInstance, TIdentifier> : IDepot<TInstance, TIdentifier>
        where TInstance : class
    {
        private readonly IIdentifierGenerator<TInstance, TIdentifier> _IdentifierGenerator;
        private readonly Action<TInstance, TIdentifier> _ApplyIdentifier;
        private readonly Func<TIdentifier, TInstance> _CreateWithIdentifier;
        private readonly Dictionary<TIdentifier, TInstance> _IdentityMap;
        /// <summary>
        /// The reverse of _IdentityMap, looked up through
        /// ReferenceEqualityComparer&lt;TInstance&gt;.Instance instead of the default comparer.
        /// </summary>
        private readonly Dictionary<TInstance, TIdentifier> _KeyMap = new Dictionary<TInstance, TIdentifier>(ReferenceEqualityComparer<TInstance>.Instance);

        public GenericDepot(
            Action<TInstance, TIdentifier> applyIdentifier, 
            Func<TIdentifier, TInstance> createWithIdentifier,
            IEqualityComparer<TIdentifier> identifierEqualityComparer,
            IIdentifierGenerator<TInstance,TIdentifier> identifierGenerator )
        {
            if (applyIdentifier == null) throw new ArgumentNullException("applyIdentifier");
            _ApplyIdentifier = applyIdentifier;
            if (createWithIdentifier == null) throw new ArgumentNullException("createWithIdentifier");
            _CreateWithIdentifier = createWithIdentifier;
            if (identifierEqualityComparer == null) throw new ArgumentNullException("identifierEqualityComparer");
            _IdentityMap = new Dictionary<TIdentifier, TInstance>(identifierEqualityComparer);

            if (identifierGenerator == null) throw new ArgumentNullException("identifierGenerator");
            _IdentifierGenerator = identifierGenerator;
        }

        /// <summary>
        /// Returns the stored identifier when the instance is registered. Otherwise it generates
        /// one and registers the pair, without calling the apply delegate as PutInstanceIfNotExist
        /// does.
        /// </summary>
        public TIdentifier GetObjectIdentifier( TInstance instance)
        {
            TIdentifier identifier;
            if (_KeyMap.TryGetValue(instance,out identifier)) return identifier;

            try
            {
                var newIdentifier = _IdentifierGenerator.NextIdentifier(instance);
                // The identity map is written first: if its Add throws, the key map is untouched,
                // so the two maps still agree after a failure.
                _IdentityMap.Add(newIdentifier, instance);
                _KeyMap.Add(instance, newIdentifier);

                return newIdentifier;
            }
            catch (Exception ex)
            {
                // Any failure in the block, from the generator or from a duplicate key in Add, is
                // wrapped in DepotException.
                throw new DepotException(null, instance, "Error occured during execute NextIdentifier method while GetObjectIdentifier. See inner exception for details.", ex);
            }

        }        

        /// <summary>
        /// Re-keys an instance, or registers it if it was unknown. Example: instance A is held
        /// under 5 and this is called with 9. The pair 5 and A leaves both maps, 9 is applied to A,
        /// and then 9 maps to A and A to 9.
        /// </summary>
        public void UpdateIdentifier(TInstance instance, TIdentifier newIdentifier)
        {
            TIdentifier oldIdentifier;
            if (_KeyMap.TryGetValue(instance,out oldIdentifier))
            {
                var instanceByOldIdentifier = _IdentityMap[oldIdentifier];
                // If the old identifier now points at another object, this throws
                // IdentityReferenceIntegrityException before either map is changed.
                if ( !ReferenceEquals(instanceByOldIdentifier,instance) ) throw new IdentityReferenceIntegrityException(instanceByOldIdentifier, instance);
                _IdentityMap.Remove(oldIdentifier);                
            }
            _KeyMap.Remove(instance);

            if (_ApplyIdentifier != null)
            {
                try
                {
                    _ApplyIdentifier(instance, newIdentifier);
                }
                catch (Exception ex)
                {
                    throw new DepotException(newIdentifier, instance, "Error occured during execute ApplyIdentifier method while UpdateIdentifier. See inner exception for details.", ex);
                }
            }

            _IdentityMap.Add(newIdentifier, instance);
            _KeyMap.Add(instance, newIdentifier);
        }

        /// <summary>
        /// Called only after an identity-map miss for this identifier, so the new instance is
        /// registered under the identifier it was created for.
        /// </summary>
        private TInstance CreateInstanceWithIdentifier(TIdentifier identifier)
        {
            TInstance instance = default(TInstance);
            try
            {
                instance = _CreateWithIdentifier(identifier);
            }
            catch (Exception ex)
            {
                throw new DepotException(identifier,instance,"Error occured during execute CreateWithIdentifier while CreateInstanceWithIdentifier. See inner exception for details.",ex);
            }

            _IdentityMap.Add(identifier,instance);
            _KeyMap.Add(instance,identifier);
           
            return instance;
        }

        /// <summary>
        /// Returns false without generating anything when the instance is already registered.
        /// Otherwise it generates an identifier, applies it, registers the pair and returns true.
        /// </summary>
        public bool PutInstanceIfNotExist(TInstance instance)
        {
            if (_KeyMap.ContainsKey(instance)) return false;

            TIdentifier identifier = default(TIdentifier);
            try
            {
                identifier = _IdentifierGenerator.NextIdentifier(instance);
            }
            catch (Exception ex)
            {
                throw new DepotException(identifier, instance, "Error occured during execute NextIdentifier while PutInstanceIfNotExists. See inner exception for details.", ex);
            }
            // A generated identifier already owned by another instance is rejected before the
            // apply delegate runs, so the new instance is left unchanged.
            if (_IdentityMap.ContainsKey(identifier))
            {
                TInstance anotherInstance = _IdentityMap[identifier];
                throw new IdentityReferenceIntegrityException(anotherInstance,instance);
            }

            if (_ApplyIdentifier != null)
            {
                try
                {
                    _ApplyIdentifier(instance, identifier);
                }
                catch (Exception ex)
                {
                    throw new DepotException(identifier, instance, "Error occured during execute ApplyIdentifier method while registering new instance.See inner exception for details.", ex);
                }
            }

            _KeyMap.Add(instance,identifier);
            _IdentityMap.Add(identifier,instance);
            return true;
        }        

        /// <summary>
        /// Example: identifier 7, already mapped, returns its instance with created false. An
        /// unmapped 8 builds an instance through the create delegate, registers it under 8 and sets
        /// created true.
        /// </summary>
        public TInstance GetOrCreate(TIdentifier identifier, out bool created)
        {
            TInstance instance;
            created = !_IdentityMap.TryGetValue(identifier,out instance);
            if (created) return CreateInstanceWithIdentifier(identifier);
            return instance;
        }

        /// <summary>
        /// An unregistered instance is ignored. A registered one is removed from both maps, which
        /// frees its identifier.
        /// </summary>
        public void RemoveObject(TInstance instance)
        {
            TIdentifier identifier;
            if (_KeyMap.TryGetValue(instance, out identifier))
                _IdentityMap.Remove(identifier);

            _KeyMap.Remove(instance);
        }

        /// <summary>
        /// Returns the dictionary's live Values view, not a copy, so changing the depot while
        /// enumerating it throws InvalidOperationException.
        /// </summary>
        public IEnumerable<TInstance> GetRegisteredObjects()
        {
            return _IdentityMap.Values;
        }
    }
}
