/*
 * Frequency options stored per control; a missing or unparsable setting reads back as StartOfJob.
 */
namespace Seagull.Forms
{
    public enum ControlFrequency
    {
        StartOfJob,
        EveryRecord,
        EverySerialNumber,
        EveryCopy,
        EveryPage,
        WhenDataChanges
    }
}
