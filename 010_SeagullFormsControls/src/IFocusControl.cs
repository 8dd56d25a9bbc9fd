namespace Seagull.Forms.Controls
{
    /// <summary>
    /// Defines an interface for a focus control.
    /// </summary>
    public interface IFocusControl
    {
        /// <summary>
        /// Gets or sets a value indicating whether the control can change focus by detecting arrow key presses.
        /// </summary>
        bool ChangeFocusByArrowKeys { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the control can change focus when the maximum length limit is reached.
        /// </summary>
        bool ChangeFocusAtMaxLength { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the control can change focus when a scan is detected.
        /// </summary>
        bool ChangeFocusAfterScan { get; set; }
        /// <summary>
        /// Gets or sets the view's focus controller.
        /// </summary>
        FocusController FocusController { get; set; }
        /// <summary>
        /// When overriden in a derived class, attaches the focus controller to the focus control's parent data entry form or controls.
        /// </summary>
        void AttachFocusController();
    }
}
