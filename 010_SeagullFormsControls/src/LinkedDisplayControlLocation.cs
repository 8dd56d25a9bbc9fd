/*
 * Where a linked display control sits: None, or one of four sides.
 */
namespace Seagull.Forms.Controls
{
    public enum LinkedDisplayControlLocation
    {
        None,
        Above,
        Below,
        Left,
        Right
    }
}
