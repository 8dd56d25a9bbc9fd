/*
 * Holds a set of boolean flags named for stages of a print job, such as new record, copy, page or
 * serial number. Every flag starts false except StartOfJob, which the constructor sets to true.
 */
namespace Seagull.Forms
{
    public class PrintJobState
    {
        public PrintJobState()
        {
            this.StartOfJob = true;
        }

        public bool StartOfJob { get; set; }
        public bool NewRecord { get; set; }
        public bool NewSerialNumber { get; set; }
        public bool NewCopy { get; set; }
        public bool NewPage { get; set; }
        public bool HasQueryResults { get; set; }
        public bool IsGeneratingLabelData { get; set; }
        public bool ShowingNextButton { get; set; }
    }
}
