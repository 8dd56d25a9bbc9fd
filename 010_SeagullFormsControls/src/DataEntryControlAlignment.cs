namespace Seagull.Forms.Controls
{
    /// <summary>
    /// Defines constants that specify alignment options for auto-sizable data entry controls.
    /// </summary>
    public enum DataEntryControlAlignment
    {
        /// <summary>
        /// Cell is aligned according to the alignment of its containing row or column.
        /// </summary>
        Auto,

        /// <summary>
        /// Cell is aligned so that its content appears on the left portion of the Windows layout.
        /// </summary>
        Left,

        /// <summary>
        /// Cell is aligned so that its content appears on the center portion of the Windows layout.
        /// </summary>
        Center,

        /// <summary>
        /// Cell is aligned so that its content appears on the right portion of the Windows layout.
        /// </summary>
        Right,
    }
}
