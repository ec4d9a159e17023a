/*
 * Pairs an identifier with a flag that says whether it is valid, so a failed result can be told
 * apart from a real identifier value. Valid results come from the public constructor or from
 * FailedIfDefault. The shared Failed instance is the only invalid result the class creates.
 * Equality compares both the flag and the identifier by value.
 */
using System;
using System.Collections.Generic;

namespace OverStore.Runtime.Repository.ObjectRepository.Depot
{
    public sealed class IdentifierResult<TIdentifier> : IEquatable<IdentifierResult<TIdentifier>>
    {
        public static readonly IdentifierResult<TIdentifier> Failed = new IdentifierResult<TIdentifier>();

        private readonly bool _IsValidIdentifier;
        private readonly TIdentifier _Identifier;

        public IdentifierResult(TIdentifier identifier)
        {
            _IsValidIdentifier = true; 
            _Identifier = identifier;
        }

        private IdentifierResult()
        {
            _IsValidIdentifier = false;
            _Identifier = default(TIdentifier);
        }

        public bool IsValidIdentifier
        {
            get { return _IsValidIdentifier; }
        }

        public TIdentifier Identifier
        {
            get { return _Identifier; }
        }

        public static bool operator ==(IdentifierResult<TIdentifier> left, IdentifierResult<TIdentifier> right)
        {
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);
            return left.Equals(right);
        }

        public static bool operator !=(IdentifierResult<TIdentifier> left, IdentifierResult<TIdentifier> right)
        {
            // Negates the == result, so two null references compare equal and not unequal.
            return left == right == false;
        }

        /// <summary>
        /// With int identifiers, 0 gives Failed and 5 gives a valid result; with a reference type,
        /// null gives Failed.
        /// </summary>
        public static IdentifierResult<TIdentifier> FailedIfDefault(TIdentifier identifier)
        {
            if (EqualityComparer<TIdentifier>.Default.Equals(identifier, default(TIdentifier)))
                return Failed;
            return new IdentifierResult<TIdentifier>(identifier);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) return false;
     
            if (GetType() != obj.GetType()) return false;
            return Equals((IdentifierResult<TIdentifier>)obj);
        }

        public override int GetHashCode()
        {
            // Both the flag and the identifier feed the hash, which keeps it consistent with
            // Equals; a null identifier adds zero.
            return IsValidIdentifier.GetHashCode() + (Identifier == null ? 0 : Identifier.GetHashCode());
        }

        public bool Equals(IdentifierResult<TIdentifier> other)
        {
            if (ReferenceEquals(other, null))
                return false;
            // new IdentifierResult(0) does not equal Failed: both identifiers are default, but the
            // flags differ.
            return other.IsValidIdentifier == IsValidIdentifier && EqualityComparer<TIdentifier>.Default.Equals(Identifier, other.Identifier);
        }
    }
}
