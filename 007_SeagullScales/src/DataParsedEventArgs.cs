/*
 * Event data carrying the texts a protocol found in one scale response, with one ParsedWeightData
 * each for the main, net, gross and tare weight.
 */
namespace Seagull.Scales
{
    using System;

    /// <summary>The texts found in a scale response for each of its weights.</summary>
    public class DataParsedEventArgs : EventArgs
    {
        /// <summary>
        /// These are created once and never replaced, so handlers fill and read the texts through
        /// the very objects that the getters return.
        /// </summary>
        private readonly ParsedWeightData _weight = new ParsedWeightData();
        private readonly ParsedWeightData _netWeight = new ParsedWeightData();
        private readonly ParsedWeightData _grossWeight = new ParsedWeightData();
        private readonly ParsedWeightData _tareWeight = new ParsedWeightData();

        public ParsedWeightData Weight { get { return _weight; } }

        public ParsedWeightData NetWeight { get { return _netWeight; } }

        public ParsedWeightData GrossWeight { get { return _grossWeight; } }

        public ParsedWeightData TareWeight { get { return _tareWeight; } }
    }
}
