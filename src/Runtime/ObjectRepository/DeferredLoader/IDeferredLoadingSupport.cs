/*
 * Lets an object signal through LoadingRequired that it needs loading.
 */
namespace OverStore.Runtime.ObjectRepository.DeferredLoader
{
    using System;

    public interface IDeferredLoadingSupport
    {
        event EventHandler LoadingRequired;
    }
}
