/*
 * Names seven data entry button kinds, from Next and Back to Custom.
 */
namespace Seagull.Forms.Controls
{
    public enum DataEntryButtonType
    {
        Next,
        Back,
        Cancel,
        Reset,
        Clear,
        Help,
        Custom
    }
}
