/*
 * Options for where a control's default value comes from; a missing or unparsable setting reads
 * back as UseDataSource.
 */
namespace Seagull.Forms
{
    public enum ControlDefaultValueSource
    {
        UseSampleData,
        UseSpecifiedValue,
        UseDataSource
    }
}
