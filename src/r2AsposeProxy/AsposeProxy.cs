/*
 * Loads the Aspose.Words licence and finalizes a report through that library. The finalizer takes
 * the first report row of a container and opens its stored document and map. FinalizeReport can
 * blank the preliminary warning fields, removes every bookmark except the carbon copy field and
 * writes the document, map and finalization state back into the row.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.Logging;
using Velneto.RISr2.r2Common.Controls;
using Velneto.RISr2.r2Common.Reporting;
using Velneto.RISr2.r2Common.Word;
using r2Common.Fields;

namespace r2AsposeProxy
{
    public static class AsposeProxy
    {
        /// <summary>
        /// Loads the Aspose.Words licence; false when it does not load.
        /// </summary>
        public static bool LoadLicense()
        {
            try
            {
                new Stubs.Aspose.License().SetLicense("Aspose.Words.lic");
                return true;
            }
            catch (Exception ex)
            {
                // Only the exception's message is logged, not its stack trace.
                Logger.Log(125263, "Aspose licence: " + ex.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// Finalizes the first report of a container through Aspose.Words: its fields become plain
    /// text, except the carbon copy field "CC", which is filled for each recipient when printing.
    /// The document, its map and the state DOCUMENT_TEXT_FINALIZED go back into the report row.
    /// </summary>
    public class AsposeFinalizer : IDocumentFinalizer
    {
        private readonly ReportDetail.REPORTRow mReport;
        private readonly bool mRemovePreliminary;
        private readonly bool mDisplayMessages;
        private readonly Stubs.Aspose.Document mDocument;

        public AsposeFinalizer(DataSetContainer dsc, bool removePreliminary, bool displayMessages)
        {
            // Only the first report row is used, so the container must hold at least one.
            mReport = dsc.reportDetail.REPORT[0];
            mRemovePreliminary = removePreliminary;
            mDisplayMessages = displayMessages;
            mDocument = new Stubs.Aspose.Document(mReport.DOCUMENT);
            // An unreadable map falls back to an empty one, so finalizing then removes no
            // bookmarks.
            DocumentMap = DocumentMap.Deserialize(mReport.MAP) ?? new DocumentMap();
        }

        public DocumentMap DocumentMap { get; set; }

        public void SetFieldValue(Field field, string value)
        {
            mDocument.SetBookmarkText(field.Id, value);
            field.Value = value;
        }

        public void FinalizeReport()
        {
            if (mRemovePreliminary)
            {
                // Each warning field is set to its FieldBegin followed by FieldEnd, which drops
                // its content. With the default empty markers, the text becomes "".
                var warnings = DocumentMap.GetFieldByName("Preliminary-Report-Warning");
                foreach (Field field in warnings)
                {
                    SetFieldValue(field, field.FieldBegin + field.FieldEnd);
                }
                // The message appears only when no warning field exists and messages were asked
                // for.
                if (warnings.Count == 0 && mDisplayMessages)
                {
                    MessageBoxCS.Show("No Preliminary Report Warning Fields were found", "Field not Found", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }

            foreach (Field field in DocumentMap.Fields.Where(field => field.Name != ReportHelper.CC_FIELD))
            {
                mDocument.RemoveBookmark(field.Id);
            }
            // The contents are read after every bookmark change, so the row gets the finalized
            // document together with its map.
            mReport.DOCUMENT = mDocument.Contents;
            mReport.MAP = DocumentMap.Serialize();
            mReport.FINALIZATION_STATE = (decimal)ReportFinalizationState.DOCUMENT_TEXT_FINALIZED;
        }
    }
}
