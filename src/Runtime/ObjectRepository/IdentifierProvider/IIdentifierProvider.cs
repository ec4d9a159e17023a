/*
 * Extracts an identifier from a typed record of data.
 */
namespace OverStore.Runtime.ObjectRepository.IdentifierProvider
{
    using Storage;

    public interface IIdentifierProvider<TIdentifier> : IRuntimeComponent
    {
        TIdentifier GetIdentifier(TypedRecord data);
    }
}
