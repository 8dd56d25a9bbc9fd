using System;

namespace Seagull.Security
{
     // this attribute is right for a flags based enum
     [Flags]
    public enum FileSystemPermission
     {
        Owner = 0x80000,
        Full = 0x40000,
        Edit = 0x2,
        Write = Edit,
        Open = 0x8,
        List = 0x1,
        /// <summary>
        /// A zero flag, so HasFlag(NoPermission) returns true for every value.
        /// </summary>
        NoPermission = 0x0
     }
}
