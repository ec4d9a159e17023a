using System.Collections.Generic;
using System.Globalization;

namespace OverStore.Configuration.Validation
{
    /// <summary>
    /// Collects the errors of a configuration component and the results of the components it holds.
    /// Every method returns this result, so calls can be chained.
    /// </summary>
    public sealed class ValidationResult
    {
        private readonly object _Component;
        private readonly List<string> _Errors = new List<string>();
        private readonly List<ValidationResult> _NestedResults = new List<ValidationResult>();

        public ValidationResult(object component)
        {
            _Component = component;
        }

        /// <summary>
        /// Records the message only if the condition is true.
        /// </summary>
        public ValidationResult AddError(bool condition, string message)
        {
            if (condition)
                _Errors.Add(message);
            return this;
        }

        /// <summary>
        /// Records the message, formatted with the invariant culture, only if the condition is true.
        /// </summary>
        public ValidationResult AddError(bool condition, string format, params object[] args)
        {
            return AddError(condition, condition ? string.Format(CultureInfo.InvariantCulture, format, args) : null);
        }

        /// <summary>
        /// Validates a component that supports validation and attaches its result to this one; a
        /// null component or one without validation is ignored.
        /// </summary>
        public ValidationResult ValidateToNestedResult(object component)
        {
            var validatable = component as ISupportValidation;
            if (validatable != null)
                _NestedResults.Add(validatable.Validate());
            return this;
        }
    }
}
