namespace Seagull.Scales
{
    /// <summary>Determines how a stable weight is obtained.</summary>
    public enum StableWeightMethod
    {
        /// <summary>The scale's stable weight command when it has one, else computed on the PC</summary>
        Auto,
        /// <summary>Computed on the PC from immediate weights</summary>
        UsePC,
        /// <summary>The scale's stable weight command</summary>
        UseScale
    }
}
