/*
 * Receives a PersistingRuntimeException raised while persisting TInstance so that it can be
 * transformed.
 */
namespace OverStore.Runtime.ObjectRepository.ErrorTransformer
{
    public interface IErrorTransformer<TInstance> : IRuntimeComponent
        where TInstance : class
    {
        void Transform(PersistingRuntimeException ex);
    }
}
