/*
 * Configuration that supplies a NotSupportedIdentifierExtractor as the identifier extractor, with
 * all behaviour inherited from SingletonConfiguration.
 */
using OverStore.Runtime.Repository.ObjectRepository.IdentifierExtractor;

namespace OverStore.Configuration.Repository.ObjectRepository.IdentifierExtractor
{
    public sealed class NotSupportedIdentifierExtractorConfiguration<TInstance, TIdentifier>: ComponentModel.SingletonConfiguration<IIdentifierExtractor<TInstance, TIdentifier>, NotSupportedIdentifierExtractor<TInstance, TIdentifier>>
           where TInstance: class
    {
    }
}
