namespace Seagull.Scales
{
    /// <summary>
    /// Indicates the type of weight command.
    /// </summary>
	public enum WeightCommandType
	{
        /// <summary>
        /// Indicates a weight command that will return the stable weight 
        /// or fail if the scale cannot return a stable value.
        /// </summary>
		StableWeight,
        /// <summary>
        /// Indicates a weight command that will return any weight value as 
        /// soon as it is available.
        /// </summary>
		ImmediateWeight
	}
}
