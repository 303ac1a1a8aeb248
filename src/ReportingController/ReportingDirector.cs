/*
 * Holds one process-wide reporting mode, which starts as Standard because that is the enum's
 * default value.
 */
namespace Velneto.RISr2.ReportingController
{
    public class ReportingDirector
    {
        public enum ReportingMode
        {
            Standard,
            SpeechFormat
        }

        private static readonly ReportingDirector mInstance = new ReportingDirector();

        public static ReportingDirector getInstance()
        {
            return mInstance;
        }

        public ReportingMode reportingMode { get; set; }
    }
}
