namespace Seagull.Forms.Controls
{
    /// <summary>
    /// String helpers of the data entry controls.
    /// </summary>
    public static class StringManipulations
    {
        /// <summary>
        /// Pads the value with the pad character up to the minimum length, on the side the alignment names.
        /// </summary>
        public static string PadToMinimum(string value, int minLength, string padCharacter, PadAlignment padAlignment)
        {
            return padAlignment == PadAlignment.Left ? value.PadLeft(minLength, padCharacter[0]) : value.PadRight(minLength, padCharacter[0]);
        }
    }
}
