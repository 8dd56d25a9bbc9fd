namespace Seagull.Forms.Controls
{
    /// <summary>
    /// Defines an interface for data entry controls that can automatically resize themselves.
    /// </summary>
    public interface IAutoSizableDataEntryControl
    {
        /// <summary>
        /// Resizes the data entry control.
        /// </summary>
        void UpdateSize();
    }
}
