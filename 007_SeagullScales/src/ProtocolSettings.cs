namespace Seagull.Scales
{
    using System;
    using System.Xml;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>Provides configuration data for communicating with the scale.</summary>
    [Serializable, XmlType(AnonymousType = true), DesignerCategory("code")]
    public class ProtocolSettings : ICloneable
    {
        /// <summary>The default polling interval of <see langword="250" /> milliseconds</summary>
        public const int PollingInterval_Default   = 250;

        /// <summary>The minimum polling interval of <see langword="10" /> milliseconds</summary>
        public const int PollingInterval_Minimum   =  10;

        /// <summary>The maximum polling interval of 10000 milliseconds</summary>
        public const int PollingInterval_Maximum   = 10000;

        /// <summary>The default value of the <see cref="StableWeightPeriod" /> property (1 second)</summary>
        public const int DefaultStableWeightPeriod = 1000;

        /// <summary>The minimum value of the <see cref="StableWeightPeriod" /> property (0.2 seconds)</summary>
        public const int MinimumStableWeightPeriod =  200;

        /// <summary>The maximum value of the <see cref="StableWeightPeriod" /> property (20 seconds)</summary>
        public const int MaximumStableWeightPeriod =  20000;
        
        /// <summary>The default value of the <see cref="MaximumPercentChange" /> property (0.5%)</summary>
        private const double DefaultMaximumPercentChange = 0.5;

        /// <summary>The default value of the <see cref="MinimumStableWeight" /> property (0.1g)</summary>
        private const double DefaultMinimumStableWeight = 0.1f;

        /// <summary>The default units for stable weight</summary>
        private const Weight.WeightUnits DefaultWeightUnits = Weight.WeightUnits.Grams;

        /// <summary>Determines how to get stable weight reading</summary>
        private StableWeightMethod _stableWeightMethod;

        /// <summary>The interval (in milliseconds) at which the scale will be polled</summary>
        private int _pollingInterval;

        /// <summary>Determines how to tare the scale</summary>
        private TareMethod _tareMethod;

        /// <summary>The minimum weight that qualifies for stability</summary>
        private Weight _minimumStableWeight;

        /// <summary>The minimum amount of time (in milliseconds) that stable weight will wait to garner a sufficient amount of data be declared unstable</summary>
        private int _minimumSamplesize;

        /// <summary>The maximum percentage change allowed per second to declare stable</summary>
        private double _maximumPercentChange;

        /// <summary>Format to apply when parsing the reported weight</summary>
        private string _unitsOfMeasure;

        /// <summary>Flags whether any data has changed since last save</summary>
        private bool _isModified;


        /// <summary>Constructor</summary>
        public ProtocolSettings()
        {
            // Defaults are Auto for both methods, 250 ms polling, 0.1 g minimum stable weight, a
            // 1000 ms stable period and a 0.5% change limit. UnitsOfMeasure stays null and
            // IsModified stays false.
            _stableWeightMethod  = StableWeightMethod.Auto;
            _pollingInterval     = PollingInterval_Default;
            _tareMethod          = TareMethod.Auto;
            _minimumStableWeight = new Weight(DefaultMinimumStableWeight, DefaultWeightUnits);
            _minimumSamplesize   = DefaultStableWeightPeriod;
            _maximumPercentChange = DefaultMaximumPercentChange;
        }

        /// <summary>
        /// This resets any method that the given scale cannot carry out to Auto, and does the same
        /// for any value outside the listed members. scaleInterface must not be null. Changes made
        /// here write the fields directly, so they do not set IsModified.
        /// </summary>
        public void Validate(IScale scaleInterface)
        {
            switch (_stableWeightMethod)
            {
                // UsePC depends on the immediate weight command; without one it falls back to
                // Auto.
                case StableWeightMethod.UsePC:    if (!scaleInterface.HasImmediateWeightCommand) _stableWeightMethod = StableWeightMethod.Auto;   break;
                // UseScale depends on the scale's own stable weight command.
                case StableWeightMethod.UseScale: if (!scaleInterface.HasStableWeightCommand)    _stableWeightMethod = StableWeightMethod.Auto;   break;
                case StableWeightMethod.Auto:                                                                                                           break;
                default:                                                                          _stableWeightMethod = StableWeightMethod.Auto;   break;
            }

            switch (_tareMethod)
            {
                case TareMethod.UseScale: if (!scaleInterface.HasTareCommand) _tareMethod = TareMethod.Auto; break;
                case TareMethod.Auto    :                                                                     break;
                // Simulate needs no scale command, so it is kept whatever the scale supports.
                case TareMethod.Simulate:                                                                     break;
                default:                                                                      _tareMethod = TareMethod.Auto; break;
            }
        }

        /// <summary>See <see cref="Seagull.Scales.StableWeightMethod" />.</summary>
        [XmlElement("StableWeightMethod")]
        public StableWeightMethod StableWeightMethod 
        {
            get { return _stableWeightMethod; }
            set 
            { 
                // Assigning the value already held leaves IsModified untouched; only a real change
                // marks the settings as modified.
                if (_stableWeightMethod != value)
                {
                    _stableWeightMethod = value; 
                    IsModified = true;
                }
            }
        }

        /// <summary>The interval (in milliseconds) at which the scale will be polled.</summary>
        /// <value>An <see cref="Int32" /> value</value>
        [XmlElement("PollingInterval")]
        public int PollingInterval
        {
            get { return _pollingInterval; }
            set 
            { 
                // The bounds of 10 to 10000 ms are not applied by this setter; any value is stored
                // as given.
                if (_pollingInterval != value)
                {
                    _pollingInterval = value; 
                    IsModified = true;
                }
            }
        }

        /// <summary> See <see cref="Seagull.Scales.TareMethod" />.</summary>
        [XmlElement("TareMethod")]
        public TareMethod TareMethod
        {
            get { return _tareMethod; }
            set 
            { 
                if (_tareMethod != value)
                {
                    _tareMethod = value; 
                    IsModified = true;
                }
            }
        }

        /// <summary>The minimum weight that qualifies for stability (when using PC-Method).</summary>
        [XmlElement("MinimumStableWeight")]
        public Weight MinimumStableWeight
        {
            get { return _minimumStableWeight; }
            set 
            { 
                // Clone assigns a new Weight instance here, so a clone never shares this object
                // with its source.
                if (_minimumStableWeight != value)
                {
                    _minimumStableWeight = value; 
                    IsModified = true;
                }
            }
        }

        /// <summary>The minimum amount of time (in milliseconds) that 
        /// <see cref="StableWeightMethod.UsePC" /> will wait to garner a sufficient 
        /// amount of data be declared unstable.</summary>
        /// <value>An <see cref="Int32" /> value between <see cref="MinimumStableWeightPeriod" /> and <see cref="MaximumStableWeightPeriod" /></value>
        [XmlElement("StableWeightPeriod")]
        public int StableWeightPeriod
        {
            get { return _minimumSamplesize; }
            set
            {
                // The value is in milliseconds and is documented as lying within 200 to 20000; the
                // default of 1000 is one second.
                if (_minimumSamplesize != value)
                {
                    _minimumSamplesize = value;
                    IsModified = true;
                }
            }
        }

        /// <summary>The maximum percentage change (plus or minus) allowed per second to declare stable 
        /// when using <see cref="StableWeightMethod.UsePC" />.  Not used when <see cref="StableWeightMethod" />
        /// is <see cref="StableWeightMethod.UseScale" /> or if <see cref="StableWeightMethod" /> is <see cref="StableWeightMethod.UsePC" /> and
        /// a scale protocol specifies a Stable command.</summary>
        [XmlElement("MaximumPercentChange")]
        public double MaximumPercentChange
        {
            get { return _maximumPercentChange; }
            set
            {
                // This is a percentage, not a fraction: 0.5 means 0.5% per second. At 200 g, for
                // example, that allows 1 g of drift per second.
                if (_maximumPercentChange != value)
                {
                    _maximumPercentChange = value;
                    IsModified = true;
                }
            }
        }

        /// <summary>Assumes incoming response weight units.</summary>
        [XmlElement("UnitsOfMeasure")]
        public string UnitsOfMeasure
        {
            get { return _unitsOfMeasure; }
            set
            {
                // Strings compare by value, but null and "" count as different, so changing null
                // to "" marks the settings modified.
                if (_unitsOfMeasure != value)
                {
                    _unitsOfMeasure = value;
                    IsModified = true;
                }
            }
        }

        /// <summary>Flags whether any data has changed since last save</summary>
        [XmlIgnore()]
        public bool IsModified
        {
            get { return _isModified; }
            set { _isModified = value; }
        }


        #region ICloneable Members

        /// <summary>Creates a shallow copy of this item</summary>
        /// <returns>A shallow copy of this item</returns>
        public object Clone()
        {
            // The property setters in the initializer would set IsModified on the new object, so
            // IsModified = false is assigned last to clear it. TareMethod is written to the field
            // directly. UnitsOfMeasure is a string and is shared with the source.
            return new ProtocolSettings() 
            {
                StableWeightMethod   = this.StableWeightMethod,
                PollingInterval      = PollingInterval,
                _tareMethod          = this.TareMethod,
                MinimumStableWeight  = new Weight(MinimumStableWeight),
                StableWeightPeriod   = StableWeightPeriod,
                MaximumPercentChange = MaximumPercentChange,
                UnitsOfMeasure       = UnitsOfMeasure,
                IsModified           = false
            };
        }

        #endregion
    }
}
