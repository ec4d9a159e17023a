/*
 * Turns a record into an identifier by calling a delegate given at construction, and reports any
 * failure of that delegate as a PersistingRuntimeException of its own.
 */
namespace OverStore.Runtime.ObjectRepository.IdentifierProvider
{
    using System;
    using System.Globalization;
    using Storage;

    /// <summary>
    /// Reads an identifier from a record with a delegate.
    /// </summary>
    public sealed class DelegateIdentifierProvider<TIdentifier> : IIdentifierProvider<TIdentifier>
    {
        private readonly Func<TypedRecord, TIdentifier> _ProvideIdentifier;

        public DelegateIdentifierProvider(Func<TypedRecord, TIdentifier> provideIdentifier)
        {
            if (ReferenceEquals(provideIdentifier, null))
                throw new ArgumentNullException("provideIdentifier");
            _ProvideIdentifier = provideIdentifier;
        }

        public TIdentifier GetIdentifier(TypedRecord data)
        {
            try
            {
                return _ProvideIdentifier(data);
            }
            catch (Exception ex)
            {
                // Every exception the delegate throws is wrapped, with the identifier type in the
                // message and the original kept as the inner exception.
                throw new PersistingRuntimeException(
                    string.Format(CultureInfo.InvariantCulture, "Identifier provider error: reading identifier of type {0} failed.", typeof(TIdentifier)),
                    ex);
            }
        }
    }
}
