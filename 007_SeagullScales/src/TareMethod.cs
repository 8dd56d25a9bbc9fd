namespace Seagull.Scales
{
    /// <summary>Determines how the scale is tared.</summary>
    public enum TareMethod
    {
        /// <summary>The scale's tare when its protocol can report it, else simulated</summary>
        Auto,
        /// <summary>Same as <see cref="Auto" />, resolved when the connection starts</summary>
        Default = Auto,
        /// <summary>The scale's tare commands</summary>
        UseScale,
        /// <summary>The tare is kept on the PC</summary>
        Simulate
    }
}
