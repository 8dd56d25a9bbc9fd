/*
 * Names two refresh conditions: when a file changes, or always.
 */
namespace Seagull.Security
{
    internal enum RefreshCondition
    {
        OnFileChanged,
        Always
    }
}
