/*
 * Keeps a two-way map between instances of one type and their identifiers, so that an identifier
 * leads back to a single object. Instances enter in one of two ways: TryPutInstance gives them a
 * generated identifier, and GetOrCreate gives them the identifier it was asked for. Both store a
 * copy of the identifier in the instance when an accessor exists, then call Register, which fills
 * both dictionaries together. PutNewIdentifier only records a pending identifier, which
 * GetObjectIdentifier reports at once; AcceptNewIdentifier moves the map entry to it and
 * RejectNewIdentifier discards it. RemoveObject clears an instance from all three dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using OverStore.Runtime.ObjectRepository.Accessors;
using OverStore.Runtime.ObjectRepository.Depot.IdentifierGenerator;

namespace OverStore.Runtime.ObjectRepository.Depot
{
    /// <summary>
    /// Identity map for one type: each registered instance has exactly one identifier and each
    /// identifier exactly one instance. A new identifier put for an instance is pending: the instance
    /// answers with it at once, but the map is re-keyed only when it is accepted.
    /// </summary>
    public sealed class GenericDepot<TInstance, TIdentifier> : IDepot<TInstance, TIdentifier>
        where TInstance : class
    {
        /// <summary>
        /// Factory used by GetOrCreate for identifiers the map does not hold yet.
        /// </summary>
        private readonly Func<TInstance> _CreateInstance;
        private readonly ITypedAccessor<TInstance, TIdentifier> _StoredIdentifier;
        private readonly IIdentifierGenerator<TInstance, TIdentifier> _IdentifierGenerator;
        /// <summary>
        /// Maps identifier to instance using the comparer given to the constructor; _KeyMap holds
        /// the reverse direction, and Register keeps the two in step.
        /// </summary>
        private readonly Dictionary<TIdentifier, TInstance> _IdentityMap;
        /// <summary>
        /// Keyed by reference, so instances that override Equals or GetHashCode are still told
        /// apart.
        /// </summary>
        private readonly Dictionary<TInstance, TIdentifier> _KeyMap = new Dictionary<TInstance, TIdentifier>(ReferenceEqualityComparer<TInstance>.Instance);
        /// <summary>
        /// Pending identifiers by instance, also keyed by reference; an entry here changes neither
        /// map until AcceptNewIdentifier runs.
        /// </summary>
        private readonly Dictionary<TInstance, TIdentifier> _NewIdentifiers = new Dictionary<TInstance, TIdentifier>(ReferenceEqualityComparer<TInstance>.Instance);

        /// <summary>
        /// The stored identifier accessor may be null; the instance then keeps no copy of its
        /// identifier.
        /// </summary>
        public GenericDepot(Func<TInstance> createInstance,
                            IEqualityComparer<TIdentifier> identifierEqualityComparer,
                            ITypedAccessor<TInstance, TIdentifier> storedIdentifier,
                            IIdentifierGenerator<TInstance, TIdentifier> identifierGenerator)
        {
            if (ReferenceEquals(createInstance, null))
                throw new ArgumentNullException("createInstance");
            if (ReferenceEquals(identifierEqualityComparer, null))
                throw new ArgumentNullException("identifierEqualityComparer");
            if (ReferenceEquals(identifierGenerator, null))
                throw new ArgumentNullException("identifierGenerator");

            _CreateInstance = createInstance;
            _IdentityMap = new Dictionary<TIdentifier, TInstance>(identifierEqualityComparer);
            _StoredIdentifier = storedIdentifier;
            _IdentifierGenerator = identifierGenerator;
        }

        public TIdentifier GetStoredIdentifier(TInstance instance)
        {
            // With no accessor this yields default(TIdentifier), e.g. 0 for an int identifier.
            return _StoredIdentifier == null ? default(TIdentifier) : _StoredIdentifier.GetValue(instance);
        }

        public void SetStoredIdentifier(TInstance instance, TIdentifier oldIdentifier)
        {
            if (_StoredIdentifier == null)
                return;
            try
            {
                _StoredIdentifier.SetValue(instance, oldIdentifier);
            }
            catch (Exception ex)
            {
                // Accessor failures of any kind are wrapped, so callers see a
                // PersistingRuntimeException with the original as its inner exception.
                throw new PersistingRuntimeException(
                    string.Format(CultureInfo.InvariantCulture, "Depot error: storing identifier to the instance of type {0} failed.", typeof(TInstance)),
                    ex);
            }
        }

        /// <summary>
        /// An instance that is not registered yet is registered with a generated identifier.
        /// </summary>
        public TIdentifier GetObjectIdentifier(TInstance instance)
        {
            Debug.Assert(instance != null, "Get identifier of null instance.");

            TIdentifier identifier;
            // A pending identifier takes precedence over the registered one: after
            // PutNewIdentifier(x, 42) this returns 42 even though x is still keyed under its old
            // identifier.
            if (_NewIdentifiers.TryGetValue(instance, out identifier))
                return identifier;
            // Registers an unknown instance with a generated identifier and does nothing for a
            // registered one, so the lookup below finds an entry either way.
            TryPutInstance(instance);
            return _KeyMap[instance];
        }

        public void PutNewIdentifier(TInstance instance, TIdentifier newIdentifier)
        {
            // Ensures the instance is registered first, so a pending identifier never exists for
            // an instance absent from _KeyMap; a second call replaces the earlier pending value.
            GetObjectIdentifier(instance);
            _NewIdentifiers[instance] = newIdentifier;
        }

        /// <summary>
        /// Re-keys the instance under its pending identifier and stores a copy of it in the instance.
        /// </summary>
        public void AcceptNewIdentifier(TInstance instance)
        {
            TIdentifier newIdentifier;
            if (!_NewIdentifiers.TryGetValue(instance, out newIdentifier))
                return;

            TInstance registered;
            // Fails before anything is changed, so the instance keeps both its current and its
            // pending identifier. Accepting the identifier the instance already holds passes,
            // because the registered instance is the same object.
            if (_IdentityMap.TryGetValue(newIdentifier, out registered) && !ReferenceEquals(registered, instance))
                throw new PersistingRuntimeException(
                    string.Format(CultureInfo.InvariantCulture, "Depot error: identifier {0} of type {1} is already used by another instance.", newIdentifier, typeof(TInstance)));

            // Removing first frees the old identifier and clears the pending entry. For example,
            // an instance keyed under 5 with pending 42 ends up keyed under 42, and 5 becomes free
            // for another instance.
            RemoveObject(instance);
            SetStoredIdentifier(instance, newIdentifier);
            Register(instance, newIdentifier);
        }

        public void RejectNewIdentifier(TInstance instance)
        {
            // Only the pending entry is dropped; the instance stays registered under its previous
            // identifier.
            _NewIdentifiers.Remove(instance);
        }

        public bool TryPutInstance(TInstance instance)
        {
            Debug.Assert(instance != null, "Put null instance.");

            // The generator is consulted only for instances not yet registered, so repeated calls
            // do not use up identifiers.
            if (_KeyMap.ContainsKey(instance))
                return false;

            var identifier = _IdentifierGenerator.NextIdentifier(instance);
            // A generated identifier that collides with a registered one is refused before the
            // instance is touched.
            if (_IdentityMap.ContainsKey(identifier))
                throw new PersistingRuntimeException(
                    string.Format(CultureInfo.InvariantCulture, "Depot error: generated identifier {0} of type {1} is already used by another instance.", identifier, typeof(TInstance)));

            // Registered only after the copy is stored, so a failing setter leaves nothing behind.
            SetStoredIdentifier(instance, identifier);
            Register(instance, identifier);
            return true;
        }

        public TInstance GetOrCreate(TIdentifier identifier, out bool created)
        {
            TInstance instance;
            // created is true exactly when the map had no entry, which tells the caller the new
            // instance still has to be filled.
            created = !_IdentityMap.TryGetValue(identifier, out instance);
            if (!created)
                return instance;

            try
            {
                instance = _CreateInstance();
            }
            catch (Exception ex)
            {
                // Factory failures are wrapped like accessor failures; nothing has been registered
                // at this point.
                throw new PersistingRuntimeException(
                    string.Format(CultureInfo.InvariantCulture, "Depot error: creating the instance of type {0} failed.", typeof(TInstance)),
                    ex);
            }
            SetStoredIdentifier(instance, identifier);
            Register(instance, identifier);
            return instance;
        }

        public void RemoveObject(TInstance instance)
        {
            // Also works for unregistered instances, where it only drops any pending entry and
            // leaves both maps untouched.
            _NewIdentifiers.Remove(instance);
            TIdentifier identifier;
            if (_KeyMap.TryGetValue(instance, out identifier))
                _IdentityMap.Remove(identifier);
            _KeyMap.Remove(instance);
        }

        public IEnumerable<TInstance> RegisteredObjects()
        {
            // Returns a copied list, so callers may register or remove instances while iterating
            // it.
            return _IdentityMap.Values.ToList();
        }

        public bool IsInstanceRegistered(TInstance instance)
        {
            return _KeyMap.ContainsKey(instance);
        }

        private void Register(TInstance instance, TIdentifier identifier)
        {
            // Dictionary.Add throws on a duplicate key; every caller rules out a duplicate
            // identifier and instance beforehand.
            _KeyMap.Add(instance, identifier);
            _IdentityMap.Add(identifier, instance);
        }
    }
}
