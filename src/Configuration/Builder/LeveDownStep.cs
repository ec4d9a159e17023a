namespace OverStore.Configuration.Builder
{
    using System.Data.SqlClient;

    using OverStore.Configuration.ComponentModel;
    using OverStore.Configuration.Mapping;
    using OverStore.Configuration.Mapping.Elements;
    using OverStore.Configuration.TableSchema;

    /// <summary>
    /// Abstraces generic step for parent step that must not be discarded.
    /// </summary>
    /// <typeparam name="TNextStep">
    /// A step that must be retured instead of current step after a new step is created.
    /// </typeparam>
    /// <typeparam name="TParent">
    /// Parent type or current type is detailed configuration is required.
    /// </typeparam>
    public abstract class LeveDownStep<TNextStep, TParent> : BuilderStepBase
        where TNextStep : BuilderStepBase, new()
    {
    }
}
