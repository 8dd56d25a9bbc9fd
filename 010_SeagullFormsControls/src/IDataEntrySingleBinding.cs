using System;

namespace Seagull.Forms.Controls
{
    /// <summary>
    /// Defines an interface for getting and setting a bound value for a data entry control.
    /// </summary>
    public interface IDataEntrySingleBinding
    {
        event EventHandler BoundValueChanged;
        /// <summary>
        /// The bound value is passed as a string both ways.
        /// </summary>
        string BoundValue { get; set; }
    }
}
