/*
 * Holds the settings needed to build a ParameterizedReader: a parameter mapper, a read command, an
 * identifier provider and a flag for using the result set to construct instances. CreateComponent
 * builds each nested configuration against the given context and combines the results with the
 * context's persistence services, data storage and logger. Validate reports the same three missing
 * parts without throwing, and also collects the nested results of the mapper and the command.
 */
using System;
using OverStore.Configuration.ObjectRepository.Depot;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.ObjectRepository.Reader;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.ObjectRepository.IdentifierProvider;
using OverStore.Runtime.ObjectRepository.Mapping;
using OverStore.Configuration.Validation;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration.ObjectRepository.Reader
{
    /// <summary>
    /// Base reader capable of mapping parameter object to one query parameter.
    /// </summary>
    public class ParameterizedReaderConfiguration<TInstance, TIdentifier, TParameter> : IComponentConfiguration<IReader<TInstance, TIdentifier>>,
            ISupportValidation
           where TInstance : class
               where TParameter : class
    {
        private IComponentConfiguration<IMapper<TParameter>> _ParameterMapper;
        private Boolean _UseResultSetForObjectConstruction;
        private IComponentConfiguration<ICommand> _ReadCommand;
        private IComponentConfiguration<IIdentifierProvider<TIdentifier>> _IdentifierProvider;


        public ParameterizedReaderConfiguration()
        {
            // Result-set construction stays on unless a caller sets it to false.
            this._UseResultSetForObjectConstruction = true;
        }

        /// <summary>
        /// Mapper used with parameter at specific place.
        /// </summary>
        public IComponentConfiguration<IMapper<TParameter>> ParameterMapper
        {
            get { return this._ParameterMapper; }
            set { this._ParameterMapper = value; }
        }

        /// <summary>
        /// Result set of query will be used to construct the instance, if instance exist.
        /// </summary>
        public Boolean UseResultSetForObjectConstruction
        {
            // The flag is only stored here and passed as the last constructor argument of the
            // reader; its effect lies in ParameterizedReader.
            get { return this._UseResultSetForObjectConstruction; }
            set { this._UseResultSetForObjectConstruction = value; }
        }

        /// <summary>
        /// Query will be executed to read object.
        /// </summary>
        public IComponentConfiguration<ICommand> ReadCommand
        {
            get { return this._ReadCommand; }
            set { this._ReadCommand = value; }
        }

        public IComponentConfiguration<IIdentifierProvider<TIdentifier>> IdentifierProvider
        {
            get { return this._IdentifierProvider; }
            set { this._IdentifierProvider = value; }
        }

        #region IComponentConfiguration<IReader<TInstance,TIdentifier>> Members

        public IReader<TInstance, TIdentifier> CreateComponent(IOverStoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // Missing parts are checked in the order mapper, command, provider, so only the first
            // missing one is reported, and nothing is built until all three exist.
            if (this.ParameterMapper == null)
                throw this.ConfigurationException("ParameterMapper is missing.");

            if (this.ReadCommand == null)
                throw this.ConfigurationException("ReadCommand is missing.");

            if (this.IdentifierProvider == null)
                throw this.ConfigurationException("Identifier Provider is missing.");

            // Arguments are evaluated left to right, so the nested components are created in this
            // order: provider first, then mapper, then command, each with the same context.
            return new ParameterizedReader<TInstance, TIdentifier, TParameter>(this.IdentifierProvider.CreateComponent(context), context.PersistenceServiceProvider,
                this.ParameterMapper.CreateComponent(context), this.ReadCommand.CreateComponent(context), context.DataStorage, context.Logger,
                this.UseResultSetForObjectConstruction);
        }


        #endregion

        #region ISupportValidation Members

        public ValidationResult Validate()
        {
            // Each AddError records its message only when its condition is true, so a fully set
            // configuration yields only the nested results; nested validation is requested from
            // the mapper and the command.
            return new ValidationResult(this).AddError(this._ParameterMapper == null, "Parameter mapper is missing.")
                .AddError(this._ReadCommand == null, "Read command is missing")
                    .AddError(this.IdentifierProvider == null, "Identifier provider is required")
                        .ValidateToNestedResult(this.ParameterMapper)
                        .ValidateToNestedResult(this.ReadCommand);
        }

        #endregion
    }
}
