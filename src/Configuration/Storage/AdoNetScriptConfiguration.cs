/*
 * Configures an AdoNetScript, a command built from two other command configurations whose results
 * are combined as ResultComposition says. Validate reports missing commands without throwing,
 * while CreateCommand throws a configuration exception for the same two conditions, so the two
 * checks must change together.
 */
namespace OverStore.Configuration.Storage
{
    using System;
    using Exceptions.Configuration;
    using Runtime;
    using Runtime.OverStoreContext;
    using Runtime.Storage;
    using Validation;

    public sealed class AdoNetScriptConfiguration : AdoNetCommandBaseConfiguration, ISupportValidation
    {
        public AdoNetCommandBaseConfiguration FirstCommand { get; set; }
        public AdoNetCommandBaseConfiguration SecondCommand { get; set; }
        public ResultComposition ResultComposition { get; set; }
        
        public ValidationResult Validate()
        {
            return new ValidationResult(this)
                .AddError(this.FirstCommand == null, "Fist Command is missing.")
                .AddError(this.SecondCommand == null, "Second Command is missing.");
        }

        public override AdoNetCommandBase CreateCommand(IOverStoreContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (this.FirstCommand == null)
                throw this.ConfigurationException("First Command is missing.");
            if (SecondCommand == null)
                throw this.ConfigurationException("Second Command is missing.");

            // Both child commands are built from the same context, the first before the second,
            // and ResultComposition is passed even if it was never set.
            return new AdoNetScript(FirstCommand.CreateCommand(context), SecondCommand.CreateCommand(context), this.ResultComposition); 
        }

    }
}
