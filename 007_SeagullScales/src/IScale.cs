/*
 * Contract for one scale protocol. Each command is exposed as raw bytes, next to a Has flag that
 * says whether the protocol offers it. Each Parse method turns a received buffer into the main
 * weight and hands back the net, gross and tare weights through out parameters.
 */
namespace Seagull.Scales
{
    /// <summary>A scale protocol: the commands sent to a scale and the parsing of its responses.</summary>
    public interface IScale
    {
        Weight.WeightUnits CurrentUnit { get; set; }

        byte[] StableWeightCommand { get; }
        byte[] ImmediateWeightCommand { get; }
        byte[] TareCommand { get; }
        byte[] ClearTareWeightCommand { get; }
        byte[] GetTareWeightCommand { get; }
        byte[] InitializeCommand { get; }

        bool HasStableWeightCommand { get; }
        bool HasImmediateWeightCommand { get; }
        bool HasTareCommand { get; }
        bool HasClearTareWeightCommand { get; }
        bool HasGetTareWeightCommand { get; }
        bool HasInitializeCommand { get; }
        bool DoesTareCommandSendAResponse { get; }

        Weight ParseImmediateWeight(byte[] inBoundData, int inBoundByteCount, out Weight netWeight, out Weight grossWeight, out Weight tareWeight);
        Weight ParseStableWeight(byte[] inBoundData, int inBoundByteCount, out Weight netWeight, out Weight grossWeight, out Weight tareWeight);
        Weight ParseTareWeight(byte[] inBoundData, int inBoundByteCount, out Weight netWeight, out Weight grossWeight, out Weight tareWeight);
        /// <summary>
        /// Returns a nullable bool, so a protocol can give a third result besides true and false.
        /// </summary>
        bool? ParseTareAcknowledgment(byte[] inBoundData, int inBoundByteCount);

        bool IsLastParsedWeightStable();
        bool IsLastParsedNetWeightStable();
        bool IsLastParsedGrossWeightStable();
        bool CanUseScaleTare();
    }
}
