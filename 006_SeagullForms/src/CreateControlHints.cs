using System;

namespace Seagull.Forms
{
    /// <summary>
    /// Hints that provide instructions for how to construct a control.
    /// </summary>
    [Flags]
    public enum CreateControlHints
    {
        /// <summary>
        /// Don't attempt any hints.
        /// </summary>
        None = 0,

        /// <summary>
        /// Automatically expand the control if it is too small for the content.
        /// </summary>
        AutoWidth = 1,

        /// <summary>
        /// Automatically expand the control if it is too small for the content.
        /// </summary>
        AutoHeight = 2,

        /// <summary>
        /// This hint will cause the control to be semi-transparent and non-clickable. It is intended to be applied
        /// when the control is being created from a form in the designer.
        /// </summary>
        DesignMode = 4,

        /// <summary>
        /// This hint ignores the "# of lines" property in a memo control. It is intended for design-mode viewing where
        /// the control should be sized consistantly to the design.
        /// </summary>
        IgnoreNumberOfLines = 8
    }
}
