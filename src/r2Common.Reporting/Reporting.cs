using System.Configuration;
using System.IO;
using r2Common.Fields;

namespace Velneto.RISr2.r2Common.Reporting
{
    public enum ReportFinalizationState
    {
        SPEECH_FORMATING_REMOVED = 1,
        DOCUMENT_TEXT_FINALIZED = 2,
        DOCUMENT_FINALIZED = 3
    }

    public interface IDocumentFinalizer
    {
        DocumentMap DocumentMap { get; set; }

        void SetFieldValue(Field field, string value);

        void FinalizeReport();
    }

    /// <summary>
    /// Folders of the temporary report and auto text files, from the settings of the same names
    /// or else the temp folder. Each is created when missing and ends with a separator.
    /// </summary>
    public static class ReportingSettings
    {
        private static string mReportingPath = ConfigurationManager.AppSettings["ReportingPath"];
        private static string mReportingAutoTextPath = ConfigurationManager.AppSettings["ReportingAutoTextPath"];

        public static string ReportingPath
        {
            get { return Folder(mReportingPath); }
            set { mReportingPath = value; }
        }

        public static string ReportingAutoTextPath
        {
            get { return Folder(mReportingAutoTextPath); }
            set { mReportingAutoTextPath = value; }
        }

        private static string Folder(string path)
        {
            string folder = string.IsNullOrEmpty(path) ? Path.GetTempPath() : path;
            Directory.CreateDirectory(folder);
            return folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
        }
    }
}
