/*
 * Wraps a scale display as a data entry control with three binding points: net (0), gross (1) and
 * tare (2). Connect looks up the scale named by ScaleName in the scale depots and starts the
 * connection. A tare weight bound before connecting is stored and applied once the connection
 * succeeds. Value changes from the scale input, and tare writes, are passed on through
 * BoundValueChanged. The control also paints a faked transparent background and enforces a
 * half-inch minimum size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Seagull.Scales.Configuration;
using Seagull.Scales.IO;
using Seagull.Scales;
using System.Drawing.Design;
using Seagull.Librarian;
using Seagull.Forms.Controls.ScaleInput;
using Seagull.Librarian.LocationSetup;

namespace Seagull.Forms.Controls
{
    public class DataEntryWeighingScale : ScaleControl, IDataEntryMultiBinding, IDataEntryIOControl, IAutoSizableDataEntryControl, ITransparentControl

    {
        public string ScaleName { get; set; }
        public string ScaleProperties { get; set; }

        bool _connected ;

        public bool IsAutoHeight { get; set; }
        /// <summary>
        /// Holds the last tare bound through point 2, so Connect can apply it to a scale connected
        /// later.
        /// </summary>
        string _tareWeight = string.Empty;




        public DataEntryWeighingScale()
    : base()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.Transparent;
            // Scale readings are passed on as BoundValueChanged, so bound fields update when the
            // weight changes.
            scaleInput.OnScaleValueChanged += OnScaleValueChanged;
        }



        public void LoadSettingsFromXML(string xml)
        {
            var settings = ScaleSettings.Deserialize(xml);

            SetScaleSettings(settings);

        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (this.BackColor == Color.Transparent)
            {
                // Transparency is simulated by painting the form background and then the sibling
                // controls beneath this one.
                DataEntryControlUtility.PaintFormBackground(this, e);
                DataEntryControlUtility.DrawSiblingsOnBackground(this, e.Graphics); 
            }
            else
                base.OnPaintBackground(e);
        }

        




        public void OnScaleValueChanged(object sender, EventArgs e)
        {
            if (BoundValueChanged != null)
                BoundValueChanged(sender, e);
        }

        #region IDataEntryMultiBinding Members

        public event EventHandler BoundValueChanged; 

        void IDataEntryMultiBinding.SetBoundValue(int bindingPoint, string boundValue)
        {
            // Only the tare point can be written; values bound to any other point are ignored. The
            // tare is always stored, but it is sent to the scale only while connected.
            if (bindingPoint == 2)
            {
                _tareWeight = boundValue;
                if (_connected)
                    SetExternalTareWeight(boundValue);

                if (BoundValueChanged != null)
                    BoundValueChanged(this,new EventArgs());

            }

        }

        string IDataEntryMultiBinding.GetBoundValue(int bindingPoint)
        {
            switch (bindingPoint)
            {
                case 0:
                    return this.NetWeightText;
                case 1:
                    return this.GrossWeightText;
                case 2:
                    return this.TareWeightText;

                // An unknown binding point falls back to the net weight.
                default :
                    return NetWeightText; 
            }
        }

        #endregion

        #region IDataEntryIOControl Members



        void IDataEntryIOControl.Connect()
        {
            try
            {
                var locationManager = new DotNetLocationManager();
                // The depot file locations are set before the depot instances are used in the
                // lookup below.
                Seagull.Scales.Configuration.ScalesDepot.FileName = locationManager.GetLocation("BarTender", "Scale Setup");
                Seagull.Scales.Configuration.ScaleModelsDepot.FileName = locationManager.GetLocation("BarTender", "Scale Models Setup");



                Seagull.Scales.ScaleDefinition scaleDefinition;
                Seagull.Scales.ScaleModel scaleModel;
                Seagull.Scales.IScale scale;
                

                // If no scale matches ScaleName, nothing connects and _connected keeps its
                // previous value.
                if (Seagull.Scales.Configuration.ScalesDepot.Instance.GetScaleProperties(ScaleName, Seagull.Scales.Configuration.ScaleModelsDepot.Instance, out scaleDefinition, out scaleModel, out scale))
                {
                    _connected = StartConnection(scale, scaleDefinition);

                    if (_connected && !string.IsNullOrEmpty(_tareWeight))
                        SetExternalTareWeight(_tareWeight);
                }
            }
            catch (Exception)
            {
            }
        }

        void IDataEntryIOControl.Disconnect()
        {
            // The flag is cleared first, so later tare writes are only stored, not sent.
            _connected = false;
            StopConnection(); 
        }

        #endregion

        #region IAutoSizableDataEntryControl Members

        public void UpdateSize()
        {
            var dpi = DataEntryControlUtility.GetDisplayDPI();

            // The minimum size of this control should be 1/2 inch in each dimension.
            int minimumSize = dpi / 2;
            if (this.Width < minimumSize)
                this.Width = minimumSize;

            if (this.IsAutoHeight)
            {
                // With auto height, MakeWindowFit chooses the height and the half-inch minimum
                // height is not applied.
                this.MakeWindowFit();
            }
            else if (this.Height < minimumSize)
            {
                this.Height = minimumSize;
            }
        }

        #endregion
    }


    


}
