namespace OverStore.Configuration.Builder
{
    using System;
    using System.Data.SqlClient;

    using OverStore.Configuration;
    using OverStore.Configuration.ComponentModel;
    using OverStore.Configuration.Logger;
    using OverStore.Configuration.Mapping;
    using OverStore.Configuration.Mapping.Elements;
    using OverStore.Configuration.TableSchema;
    using OverStore.Runtime.Logger;

    /// <summary>
    /// Abstraces generic step for parent step that must be discarded.
    /// </summary>
    /// <typeparam name="TNextStep">
    /// A step that must be retured instead of current step after a new step is created.
    /// </typeparam>
    /// <typeparam name="TInitializationObject">
    /// Type of object to configure previous step with. It must be a component configuration.
    /// </typeparam>
    public abstract class Step<TNextStep, TInitializationObject> : BuilderStepBase
        where TNextStep : BuilderStepBase, new()
    {
        /// <summary>
        /// Configures a step.
        /// </summary>
        /// <param name="value">Object to be used as input data.</param>
        protected abstract void PerformInitialization(TInitializationObject value);

        /// <summary>
        /// Configures current step with specified object and creates the next step.
        /// </summary>
        /// <param name="item">Object to be used as input data.</param>
        /// <returns>Next step that has current step as its previous step.</returns>
        public TNextStep With(TInitializationObject item)
        {
            // The current step is configured before the next step exists, so the next step can
            // rely on its PreviousStep already being initialized.
            PerformInitialization(item);

            // The next step is created by the parameterless constructor required by the new()
            // constraint and linked back to this step.
            return new TNextStep { PreviousStep = this };
        }
    }
}
