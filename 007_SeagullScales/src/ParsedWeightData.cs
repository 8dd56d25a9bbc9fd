namespace Seagull.Scales
{
    /// <summary>The texts a protocol found for one weight of a scale response.</summary>
    public class ParsedWeightData
    {
        public string Weight { get; set; }

        public string Units { get; set; }

        public string Sign { get; set; }

        public string StabilityFlag { get; set; }

        public string UnstableFlag { get; set; }

        /// <summary>Why no weight could be made of the texts, if so</summary>
        public string WeightError { get; set; }
    }
}
