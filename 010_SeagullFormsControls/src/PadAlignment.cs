/*
 * Side on which padding is aligned: either Left or Right.
 */
namespace Seagull.Forms.Controls
{
    public enum PadAlignment
    {
        Left,
        Right
    }
}
