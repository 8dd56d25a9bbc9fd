using System;

namespace Seagull.Forms.Controls
{
    /// <summary>
    /// Defines an interface for getting and setting a specified bound value for a data entry control.
    /// </summary>
    public interface IDataEntryMultiBinding
    {
        event EventHandler BoundValueChanged;
        /// <summary>
        /// bindingPoint selects which of several bound values is written or read.
        /// </summary>
        void SetBoundValue(int bindingPoint, string boundValue);
        string GetBoundValue(int bindingPoint);
    }
}
