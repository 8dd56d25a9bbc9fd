/*
 * Maps the check box's state to a string bound value: checked gives CheckedValue and unchecked
 * gives UncheckedValue. Setting the value checks the box only when it equals CheckedValue, and
 * every change of Checked raises BoundValueChanged after the base handlers run.
 */
namespace Seagull.Forms.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A check box whose bound value is its checked or unchecked value.
    /// </summary>
    public class DataEntryCheckBox : CheckBox, IDataEntrySingleBinding, ITransparentControl
    {
        public DataEntryCheckBox()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }

        public event EventHandler BoundValueChanged;

        public string CheckedValue { get; set; }
        public string UncheckedValue { get; set; }

        /// <summary>Whether the width follows the text.</summary>
        public bool IsAutoWidth
        {
            get { return AutoSize; }
            set { AutoSize = value; }
        }

        public string BoundValue
        {
            get { return Checked ? CheckedValue : UncheckedValue; }
            // Any other value, UncheckedValue included, unchecks the box; a null value checks it
            // only when CheckedValue is also null.
            set { Checked = value == CheckedValue; }
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            if (BoundValueChanged != null)
                BoundValueChanged(this, e);
        }
    }
}
