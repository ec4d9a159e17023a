/*
 * Configures an int identifier generator by creating a SequentialGenerator from StartingValue and
 * Increment. Increment defaults to 1 and StartingValue to 0. Both Validate and CreateComponent
 * reject an increment of zero, so a configuration that was never validated still fails when the
 * component is built.
 */
using System;
using OverStore.Configuration.Components;
using OverStore.Configuration.Validation;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository.ObjectRepository.Depot.IdentifierGenerator;

namespace OverStore.Configuration.Repository.ObjectRepository.Depot.IdentifierGenerator
{
  public sealed class
    SequentialGeneratorConfiguration<TInstance> :
      IComponentConfiguration<IdentifierGenerator<TInstance, int>>,
      ISupportValidation
    where TInstance : class
  {
    public SequentialGeneratorConfiguration()
    {
      Increment = 1;
    }

    public int StartingValue
    {
      get;
      set;
    }

    public int Increment
    {
      get;
      set;
    }

    #region IComponentConfiguration Members

    public IdentifierGenerator<TInstance, int> CreateComponent(
      IOverStoreContext context)
    {
      if (context == null)
        throw new ArgumentNullException("context");
      // Negative increments pass this check; only zero is rejected.
      if (Increment == 0)
        throw this.ConfigurationException(
          "Increment should be different than zero.");
      return new SequentialGenerator<TInstance, int>(StartingValue, Increment);
    }

    #endregion

    #region ISupportValidation Members

    public ValidationResult Validate()
    {
      return new ValidationResult(this)
        .AddError(Increment == 0, "Increment value should be different than zero.");
    }

    #endregion
  }
}
