/*
 * Lets a configuration report its problems as a ValidationResult instead of throwing.
 */
namespace OverStore.Configuration.Validation
{
    public interface ISupportValidation
    {
        ValidationResult Validate();
    }
}
