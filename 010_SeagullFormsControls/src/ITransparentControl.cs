namespace Seagull.Forms.Controls
{
    /// <summary>
    /// Marks a data entry control that can show its parent through a transparent background.
    /// </summary>
    public interface ITransparentControl
    {
    }
}
