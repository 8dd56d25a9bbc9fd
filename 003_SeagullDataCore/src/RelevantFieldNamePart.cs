/*
 * Which part of a field name matters: record set, table or column.
 */
namespace Seagull.Data.Core
{
    public enum RelevantFieldNamePart
    {
        Uninitialized,
        RecordSet, // Access
        Table, // Oracle
        Column
    }
}
