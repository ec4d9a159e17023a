/*
 * Configuration that supplies a GuidGenerator as the Guid identifier generator for TInstance, with
 * all behaviour inherited from SingletonConfiguration.
 */
using OverStore.Configuration.ComponentModel;
using OverStore.Runtime.Repository.ObjectRepository.Depot.IdentifierGenerator;
using System;

namespace OverStore.Configuration.Repository.ObjectRepository.Depot.IdentifierGenerator
{
    public sealed class GuidGeneratorConfiguration<TInstance>: ComponentModel.SingletonConfiguration<IIdentifierGenerator<TInstance, Guid>, GuidGenerator<TInstance>>
        where TInstance: class
    {
   }
}
