namespace Seagull.Forms.Controls
{
    /// <summary>
    /// Defines an interface that enable controls to save and load themselves relative to a specified application view.
    /// </summary>
    public interface IPersistentViewControl
    {
        /// <summary>
        /// Loads the data associated with the control for the current application view from persistent storage.
        /// </summary>
        void LoadView();

        /// <summary>
        /// Saves your data to persistent storage.
        /// </summary>
        void SaveView();
    }
}
