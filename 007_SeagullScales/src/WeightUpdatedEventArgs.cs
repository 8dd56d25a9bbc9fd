using System;

namespace Seagull.Scales
{
    /// <summary>
    /// Defines the arguments associated with the WeightUpdated event notification.
    /// </summary>
    public class WeightUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// All values are fixed at construction, and the properties expose them read-only.
        /// </summary>
        private Weight m_weight;
        private Weight m_tareWeight;
        private bool m_stable;
        private WeightCommandType m_weightCommandType;

        /// <summary>
        /// Stable and the command type are passed independently, so any combination of the two can
        /// be reported.
        /// </summary>
        public WeightUpdatedEventArgs (Weight weight, Weight tareWeight, bool stable, WeightCommandType weightCommandType)
        {
            m_weight = weight;
            m_tareWeight = tareWeight;
            m_stable = stable;
            m_weightCommandType = weightCommandType;
        }

        /// <summary>
        /// Indicates the updated weight level.
        /// </summary>
        public Weight Weight
        {
            get { return m_weight; }
        }

        /// <summary>
        /// Indicates the updated tare weight level.
        /// </summary>
        public Weight TareWeight
        {
            get { return m_tareWeight; }
        }

        /// <summary>
        /// Indicates whether the weight is stable.
        /// </summary>
        public bool Stable
        {
            get { return m_stable; }
        }

        /// <summary>
        /// Indicates the type of weight command.
        /// </summary>
        public WeightCommandType WeightCommandType
        {
            get { return m_weightCommandType; }
        }
    }
}
