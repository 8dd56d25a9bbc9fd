/*
 * Shows live scale weights in a ScaleWeightPanel beneath a label naming the scale. StartConnection
 * subscribes to a ScaleCommunicator; its WeightUpdated handler stores the latest weights under a
 * lock and schedules ShowWeights on the UI thread. ShowWeights derives net, gross and tare,
 * optionally replacing the tare with an external value, and passes formatted text to the panel.
 * StopConnection, preview mode and Dispose detach the communicator, and each StartConnection first
 * drops any earlier one.
 */
namespace Seagull.Forms.Controls.ScaleInput
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Seagull.Scales;
    using Seagull.Scales.Configuration;

    /// <summary>
    /// Shows the live net, gross and tare weights of a scale read through a <see cref="ScaleCommunicator"/>.
    /// An external tare weight, when given, replaces the scale's tare: net = gross - external tare.
    /// </summary>
    public class ScaleControl : UserControl
    {
        protected ScaleWeightPanel scaleInput = new ScaleWeightPanel();

        private readonly Label _scaleName = new Label { Dock = DockStyle.Top, AutoSize = true };
        /// <summary>
        /// Guards _weight and _tareWeight, which the communicator's event writes and ShowWeights
        /// reads.
        /// </summary>
        private readonly object _weightLock = new object();
        private ScaleCommunicator _communicator;
        private Weight _weight;
        private Weight _tareWeight;
        /// <summary>
        /// Null means the scale's own tare is used.
        /// </summary>
        private double? _externalTareWeight;
        private bool _previewMode;

        public ScaleControl()
        {
            scaleInput.Dock = DockStyle.Fill;
            Controls.Add(scaleInput);
            Controls.Add(_scaleName);
        }

        public string NetWeightText
        {
            get { return scaleInput.NetWeightText; }
        }

        public string GrossWeightText
        {
            get { return scaleInput.GrossWeightText; }
        }

        public string TareWeightText
        {
            get { return scaleInput.TareWeightText; }
        }

        /// <summary>Shows the scale that the settings name.</summary>
        public void SetScaleSettings(ScaleSettings settings)
        {
            _scaleName.Text = settings == null ? string.Empty : settings.ScaleName;
        }

        /// <summary>Starts reading the scale; false when it cannot be reached (or in preview mode).</summary>
        public bool StartConnection(IScale scale, ScaleDefinition scaleDefinition)
        {
            // Stops any earlier communicator first, so only one ever feeds this control.
            StopConnection();
            // Preview mode always refuses, so SetPreviewMode followed by StartConnection returns
            // false.
            if (_previewMode || scale == null || scaleDefinition == null)
            {
                return false;
            }
            ScaleCommunicator communicator = new ScaleCommunicator();
            communicator.WeightUpdated += Communicator_WeightUpdated;
            try
            {
                communicator.StartConnection(scale, scaleDefinition, false);
            }
            catch (Exception)
            {
                // On failure the handler is detached and the communicator stopped, and
                // _communicator stays null, so a failed start leaves nothing attached.
                communicator.WeightUpdated -= Communicator_WeightUpdated;
                communicator.StopConnection();
                return false;
            }
            _communicator = communicator;
            return true;
        }

        public void StopConnection()
        {
            if (_communicator != null)
            {
                _communicator.WeightUpdated -= Communicator_WeightUpdated;
                _communicator.StopConnection();
                _communicator = null;
            }
        }

        /// <summary>Takes the tare weight from the text (its leading number, in the scale's units); empty gives the scale's tare back.</summary>
        public void SetExternalTareWeight(string tareWeight)
        {
            // Only a leading number counts, with a dot or comma decimal, e.g. " 12,5 kg" gives
            // 12.5; text without one, null or empty gives null, restoring the scale's tare.
            Match number = Regex.Match(tareWeight ?? string.Empty, @"^\s*-?\d+([.,]\d+)?");
            double value;
            _externalTareWeight = number.Success && double.TryParse(number.Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                ? value : (double?)null;
            // Redraws at once with the new tare, once a reading has arrived.
            ShowWeights();
        }

        /// <summary>Makes the control as high as its contents.</summary>
        public void MakeWindowFit()
        {
            Height = _scaleName.Height + scaleInput.PreferredSize.Height;
        }

        /// <summary>Shows zero weights and never connects (a form being designed).</summary>
        public void SetPreviewMode()
        {
            _previewMode = true;
            StopConnection();
            // Zeros are shown as bare "0" without units, unlike live readings.
            scaleInput.ShowWeights("0", "0", "0");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                StopConnection();
            }
            base.Dispose(disposing);
        }

        private void Communicator_WeightUpdated(object sender, WeightUpdatedEventArgs e)
        {
            lock (_weightLock)
            {
                // A null weight clears the stored reading, after which ShowWeights leaves the
                // panel unchanged.
                _weight = e.Weight == null ? null : new Weight(e.Weight);
                _tareWeight = e.TareWeight == null ? null : new Weight(e.TareWeight);
            }
            // BeginInvoke needs a window handle, so before one exists ShowWeights runs directly on
            // the calling thread.
            if (IsHandleCreated)
            {
                BeginInvoke((MethodInvoker)ShowWeights);
            }
            else
            {
                ShowWeights();
            }
        }

        private void ShowWeights()
        {
            Weight net, tare;
            lock (_weightLock)
            {
                if (_weight == null)
                {
                    // With no reading yet, the panel keeps its current text.
                    return;
                }
                net = new Weight(_weight);
                // A missing tare counts as zero; the scale tare's value is paired with the net's
                // units rather than converted.
                tare = _tareWeight == null ? new Weight(0, net.Units) : new Weight(_tareWeight.Value, net.Units);
            }
            // Gross is net plus the scale's tare and stays fixed when an external tare is applied,
            // e.g. net 10 and tare 2 give gross 12, and an external tare of 3 then gives net 9.
            Weight gross = net + tare;
            if (_externalTareWeight.HasValue)
            {
                tare = new Weight(_externalTareWeight.Value, net.Units);
                net = gross - tare;
            }
            scaleInput.ShowWeights(Format(net), Format(gross), Format(tare));
        }

        private static string Format(Weight weight)
        {
            // Writes the value in the current culture, followed by the localised unit name.
            return weight.Value.ToString(CultureInfo.CurrentCulture) + " " + Weight.GetLocalizedUnitName(weight.Units);
        }
    }
}
