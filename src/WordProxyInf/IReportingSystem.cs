using System;
using System.Collections.Generic;
using System.Configuration;
using Velneto.RISr2.r2Common.Reporting;
using r2Common.Fields;

namespace WordProxyInf
{
    /// <summary>
    /// A reporting system holds one open document and its field map.
    /// </summary>
    public interface IReportingSystem : IDocumentFinalizer
    {
        void Open(string path);

        void Close();

        void Close(bool saveChanges);

        void Save();

        void Undo();

        void Dispose();

        /// <summary>
        /// With update set, the map's fields take the text they now hold in the document.
        /// </summary>
        DocumentMap WriteUserInputsToDocumentMap(bool update);

        string GetRTF();

        void FireWordDocumentChanged();

        /// <summary>
        /// Writes the template to filePath and opens it, inserts the auto text at the "Body"
        /// field and returns the merged map's XML; an empty string when that fails. The document
        /// stays open.
        /// </summary>
        string BuildDocumentToFile(byte[] templateContents, string templateMap, string filePath, byte[] autoTextDoc, string autoTextMap);

        List<string> GetFieldNamesInDocument();

        void PrintOut(string printerName, int copies);
    }

    public static class WordProxyFactory
    {
        static WordProxyFactory()
        {
            bool useAdobe;
            UseAdobeInsteadOfWord = bool.TryParse(ConfigurationManager.AppSettings["UseAdobeInsteadOfWord"], out useAdobe) && useAdobe;
        }

        /// <summary>
        /// True when Word's automation can be started.
        /// </summary>
        public static bool IsWordInstalled
        {
            get
            {
                try
                {
                    new Stubs.Word.Application().Quit();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public static bool UseAdobeInsteadOfWord { get; set; }

        /// <summary>
        /// Null when Word is not installed.
        /// </summary>
        public static IReportingSystem CreateInstance()
        {
            return IsWordInstalled ? new WordReportingSystem() : null;
        }
    }
}
