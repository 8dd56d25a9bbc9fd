/*
 * Join kinds as single-bit flags; Uninitialized (-1) has every bit set.
 */
using System;

namespace Seagull.Data.Core
{
    [Flags]
    public enum JoinMethod
    {
        Uninitialized = -1,
        None = 0,
        Inner = (1 << 0),
        LeftOuter = (1 << 1),
        RightOuter = (1 << 2),
        FullOuter = (1 << 3)
    }
}
