/*
 * Lists three choices: throw, forcibly close, or wait for open readers.
 */
namespace OverStore.Runtime.Storage
{
    public enum ProcessOpenedReadersMode
    {
        ThrowException,
        ForciblyCloseReaders,
        WaitForReadersClosing
    }
}
