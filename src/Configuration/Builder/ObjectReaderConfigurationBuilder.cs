/*
 * Builds a fluent chain of typed steps that fills in an object reader's configuration: one default
 * read variant, then any number of parameterized read variants. Each Begin method creates a
 * variant configuration, registers it as a service and attaches it to the
 * StorageObjectReaderConfiguration. The next steps each take one component (read command,
 * parameter mapper, identifier provider) and look the variant up again by its closed generic type.
 * Each step type exposes only the step that may follow it, so the compiler enforces the order:
 * command, then mapper (parameterized only), then identifier provider, then the End call.
 */
using OverStore.Configuration.Components;
using OverStore.Configuration.ObjectReader;
using OverStore.Configuration.ObjectReader.ReadVariants;
using OverStore.Runtime;
using OverStore.Runtime.Factory;
using OverStore.Runtime.Mapping;

namespace OverStore.Configuration.Builder
{
    /// <summary>
    /// Entry step of the reader chain; its only option is to begin the default read variant.
    /// </summary>
    public class ObjectReaderConfigurationBuilder< TItem, TIdentifier, TUpperStep > 
        : BuilderStepBase where TItem : class where TUpperStep : BuilderStepBase
    {
        public DefaultReadVariantConfigurationWithCommand< TItem, TIdentifier, TUpperStep > 
            BeginDefaultReadVariantConfiguration( bool useResultSetForObjectConstruction )
        {
            // The useResultSetForObjectConstruction flag is copied onto the new variant
            // configuration here. No later step changes it.
            DefaultReadVariantConfiguration< TItem, TIdentifier > c = new DefaultReadVariantConfiguration< TItem, TIdentifier >()
            {
                UseResultSetForObjectConstruction = useResultSetForObjectConstruction
            };
            // Registering before any later step runs lets those steps fetch this instance by type
            // through GetService<DefaultReadVariantConfiguration<TItem, TIdentifier>>.
            RegisterService( c );
            // The StorageObjectReaderConfiguration is not created here and must be resolvable for
            // the same TItem and TIdentifier. DefaultReadVariant is a plain assignment, so a
            // second call replaces the first variant.
            GetService< StorageObjectReaderConfiguration< TItem, TIdentifier > >().DefaultReadVariant = c;
            // PreviousStep links the new step back to this one, so services registered along the
            // chain stay reachable from later steps.
            return new DefaultReadVariantConfigurationWithCommand< TItem, TIdentifier, TUpperStep >() { PreviousStep = this };
        }
    }

    /// <summary>
    /// Reached after the default variant ends; from here parameterized variants can be added one
    /// after another before the reader is closed.
    /// </summary>
    public class ObjectReaderWithDefaultReadVariant< TItem, TIdentifier, TUpperStep > 
        : BuilderStepBase where TItem : class where TUpperStep : BuilderStepBase
    {
        public ParameterizedReadVariantWithReadCommand< TItem, TIdentifier, TParameter, TUpperStep > 
            BeginParameterizedReadVariant< TParameter >( bool useResultSetForObjectConstruction ) where TParameter : class
        {
            ParameterizedReadVariantConfiguration< TItem, TIdentifier, TParameter > c = new ParameterizedReadVariantConfiguration< TItem, TIdentifier, TParameter >()
            {
                UseResultSetForObjectConstruction = useResultSetForObjectConstruction
            };
            RegisterService( c );
            // Unlike the default variant, which is assigned, each parameterized variant is added,
            // so several can coexist on one reader.
            GetService< StorageObjectReaderConfiguration< TItem, TIdentifier > >().AddParameterizedReadVariantConfiguration( c );
            return new ParameterizedReadVariantWithReadCommand< TItem, TIdentifier, TParameter, TUpperStep >() { PreviousStep = this };
        }

        public TUpperStep EndReader()
        {
            return Rewind< TUpperStep >();
        }
    }

    /// <summary>
    /// The value passed to this step becomes the default variant's read command, and the chain
    /// moves on to the identifier provider step.
    /// </summary>
    public class DefaultReadVariantConfigurationWithCommand< TItem, TIdentifier, TUpperStep > 
        : BuilderStep< DefaultReadVariantWithIdentifierProvider< TItem, TIdentifier, TUpperStep >, IComponentConfiguration< Storage.ICommand > > 
        where TItem : class where TUpperStep : BuilderStepBase
    {
        protected override void PerformInitialization( IComponentConfiguration< Storage.ICommand > value )
        {
            // This looks up the variant registered in BeginDefaultReadVariantConfiguration, so
            // TItem and TIdentifier must match those used there.
            GetService< DefaultReadVariantConfiguration< TItem, TIdentifier > >().ReadCommand = value;
        }
    }

    public class DefaultReadVariantWithIdentifierProvider< TItem, TIdentifier, TUpperStep > 
        : BuilderStep< DefaultReadVariantEndStep< TItem, TIdentifier, TUpperStep >, IComponentConfiguration< IdentifierProvider.IIdentifierProvider< TIdentifier > > > 
        where TItem : class where TUpperStep : BuilderStepBase
    {
        protected override void PerformInitialization( IComponentConfiguration< IdentifierProvider.IIdentifierProvider< TIdentifier > > value )
        {
            GetService< DefaultReadVariantConfiguration< TItem, TIdentifier > >().IdentifierProvider = value;            
        }
    }

    public class DefaultReadVariantEndStep< TItem, TIdentifier, TUpperStep > 
        : BuilderStepBase where TItem : class where TUpperStep : BuilderStepBase
    {
        public ObjectReaderWithDefaultReadVariant< TItem, TIdentifier, TUpperStep > EndDefaultReadVariant()
        {
            // This builds a new step linked to this one instead of rewinding, so the chain keeps
            // growing from here.
            return new ObjectReaderWithDefaultReadVariant< TItem, TIdentifier, TUpperStep >() { PreviousStep = this };
        }
    }

    public class ParameterizedReadVariantWithReadCommand< TItem, TIdentifier, TParameter, TUpperStep > 
        : BuilderStep< ParameterizedReadVariantWithParameterMapper< TItem, TIdentifier, TParameter, TUpperStep >, IComponentConfiguration< Storage.ICommand > >
        where TItem : class where TParameter : class where TUpperStep : BuilderStepBase
    {
        protected override void PerformInitialization( IComponentConfiguration< Storage.ICommand > value )
        {
            GetService< ParameterizedReadVariantConfiguration< TItem, TIdentifier, TParameter > >().ReadCommand = value;
        }
    }

    /// <summary>
    /// The parameter mapper describes how a TParameter instance is turned into command parameters,
    /// and it is stored on the matching parameterized variant.
    /// </summary>
    public class ParameterizedReadVariantWithParameterMapper< TItem, TIdentifier, TParameter, TUpperStep > 
        : BuilderStep< ParameterizedReadVariantWithIdentifierProvider< TItem, TIdentifier, TParameter, TUpperStep >, IComponentConfiguration< Mapper< TParameter > > > 
        where TItem : class where TParameter: class where TUpperStep : BuilderStepBase
    {
        protected override void PerformInitialization( IComponentConfiguration< Mapper< TParameter > > value )
        {
            GetService< ParameterizedReadVariantConfiguration< TItem, TIdentifier, TParameter > >().ParameterMapper = value;
        }

        public ParameterizedReadVariantWithIdentifierProvider< TItem, TIdentifier, TParameter, TUpperStep > MapUsingReflection()
        {
            // This passes a reflection-based mapper for TParameter to With, which is a shortcut
            // for supplying the mapper explicitly.
            return With( Component.Mapper.Reflection< TParameter >() );
        }
    }

    public class ParameterizedReadVariantWithIdentifierProvider< TItem, TIdentifier, TParameter, TUpperStep > 
        : BuilderStep< ParameterizedReadVariantEndStep< TItem, TIdentifier, TParameter, TUpperStep >, IComponentConfiguration< IdentifierProvider.IIdentifierProvider< TIdentifier > > > 
        where TItem : class where TParameter: class where TUpperStep : BuilderStepBase
    {
        protected override void PerformInitialization( IComponentConfiguration< IdentifierProvider.IIdentifierProvider< TIdentifier > > value )
        {
            GetService< ParameterizedReadVariantConfiguration< TItem, TIdentifier, TParameter > >().IdentifierProvider = value;
        }
    }

    public class ParameterizedReadVariantEndStep< TItem, TIdentifier, TParameter, TUpperStep >
        : BuilderStepBase where TItem : class where TParameter: class where TUpperStep : BuilderStepBase
    {
        public ObjectReaderWithDefaultReadVariant< TItem, TIdentifier, TUpperStep > EndParameterizedReadVariantConfiguration()
        {
            // This returns to an earlier ObjectReaderWithDefaultReadVariant step through Rewind
            // rather than creating one, so another parameterized variant or EndReader can follow.
            return Rewind< ObjectReaderWithDefaultReadVariant< TItem, TIdentifier, TUpperStep > >();
        }
    }
}
