/*
 * Lays out net, gross and tare as caption/value rows in a two-column table. ShowWeights sets all
 * three texts together and raises OnScaleValueChanged only when at least one of them differs.
 */
namespace Seagull.Forms.Controls.ScaleInput
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The weights shown by a <see cref="ScaleControl"/>: net, gross and tare, each on its row.
    /// </summary>
    public class ScaleWeightPanel : TableLayoutPanel
    {
        private readonly Label _net = new Label { AutoSize = true };
        private readonly Label _gross = new Label { AutoSize = true };
        private readonly Label _tare = new Label { AutoSize = true };

        /// <summary>Occurs when a weight shown changes.</summary>
        public event EventHandler OnScaleValueChanged;

        public ScaleWeightPanel()
        {
            // Two columns make each AddRow call fill exactly one row, caption first, in the order
            // the rows are added.
            ColumnCount = 2;
            AutoSize = true;
            AddRow("Net:", _net);
            AddRow("Gross:", _gross);
            AddRow("Tare:", _tare);
        }

        public string NetWeightText
        {
            get { return _net.Text; }
        }

        public string GrossWeightText
        {
            get { return _gross.Text; }
        }

        public string TareWeightText
        {
            get { return _tare.Text; }
        }

        /// <summary>Shows the weights, telling <see cref="OnScaleValueChanged"/> when one changed.</summary>
        public void ShowWeights(string net, string gross, string tare)
        {
            // Identical repeated readings return here, so they neither touch the labels nor fire
            // the event.
            if (net == _net.Text && gross == _gross.Text && tare == _tare.Text)
            {
                return;
            }
            _net.Text = net;
            _gross.Text = gross;
            _tare.Text = tare;
            // Raised once, after all three labels are set, so handlers read a consistent set of
            // texts.
            if (OnScaleValueChanged != null)
            {
                OnScaleValueChanged(this, EventArgs.Empty);
            }
        }

        private void AddRow(string caption, Label value)
        {
            Controls.Add(new Label { Text = caption, AutoSize = true });
            Controls.Add(value);
        }
    }
}
