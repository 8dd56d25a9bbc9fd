/*
 * Table kinds as bit flags; AllTypes is the union of all five kinds.
 */
using System;

namespace Seagull.Data.Core
{
    [Flags]
    public enum TableTypes
    {
        None = 0,
        Table = (1 << 0),
        SystemTable = (1 << 1),
        View = (1 << 2),
        SystemView = (1 << 3),
        Link = (1 << 4),
        AllTypes = (Table | SystemTable | View | SystemView | Link)
    }
}
