/*
 * Bit flags that callers can combine with bitwise OR; None sets no bit.
 */
using System;

namespace OverStore
{
    [Flags]
    public enum AttachOptions
    {
        None = 0,
        ClearDeleteMark = 0x00000001,
        DoNotCheckStorage = 0x00000002,
        RestoreInstancesMissingInDataStorage =0x00000004
    }
}
