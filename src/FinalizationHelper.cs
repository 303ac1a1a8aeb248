/*
 * Tracks and drives the finalization of a report held in a DataSetContainer, always reading the
 * first REPORT row. The predicates treat a row with an approver key and a FINALIZATION_STATE that
 * is null or DOCUMENT_TEXT_FINALIZED as finalized, and GUIConfiguration values decide when
 * finalizing the text is required. There are two ways to finalize: either set only
 * FINALIZATION_STATE, or open the stored document through a reporting-system proxy, blank the
 * preliminary-warning fields, call the proxy's own FinalizeReport and then mark the text
 * finalized. One FinalizeReport overload round-trips the document bytes and the field map through
 * a temporary file. Static events let other code hook in before bulk actions and around
 * finalization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Velneto.RISr2.Configuration;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.DataWindow;
using Velneto.RISr2.DataWindow.DataWindowBase;
using Velneto.RISr2.Logging;
using Velneto.RISr2.r2Common.Controls;
using Velneto.RISr2.r2Common.Reporting;
using Velneto.RISr2.r2Common.Utils;
using Velneto.RISr2.r2Common.Word;
using Velneto.RISr2.ReportingController;
using WordProxyInf;
using Velneto.RISr2.r2Common.ControlIntercept;

namespace Velneto.RISr2.DocumentDistribution
{
    public static class FinalizationHelper
    {
        /// <summary>
        /// Stamps the first REPORT row with the approver and the local current time; that row must
        /// exist, because REPORT[0] is indexed without a check.
        /// </summary>
        public static void SetReportApprovedData(ReportDetail ReportDS, decimal ActiveUser)
        {
            ReportDS.REPORT[0].APPROVED_BY_RESOURCE_ID_KEY = ActiveUser;
            ReportDS.REPORT[0].APPROVED_DATE = DateTime.Now;
        }

        /// <summary>
        /// Appends one mapping for each of the two REPORT columns written by SetReportApprovedData,
        /// approver first and date second.
        /// </summary>
        public static void AddReportApprovedDataMappings(List<FieldMapping> aMappings)
        {
            if (aMappings == null) aMappings = new List<FieldMapping>();
            FieldMapping approvedByMapping = new FieldMapping("ReportDetail", "REPORT", "APPROVED_BY_RESOURCE_ID_KEY");
            FieldMapping approvedDateMapping = new FieldMapping("ReportDetail", "REPORT", "APPROVED_DATE");
            aMappings.Add(approvedByMapping);
            aMappings.Add(approvedDateMapping);
        }

        /// <summary>
        /// True only when the configured flag is exactly "Y"; "y", "Yes" or a padded value all
        /// count as false.
        /// </summary>
        public static bool FinalizeReportOnLastSignButton()
        {
		    return GUIConfiguration.getInstance().FinalizeReportOnLastSignButton == "Y";
		}

        /// <summary>
        /// The row needs an approver, and FINALIZATION_STATE must be null or
        /// DOCUMENT_TEXT_FINALIZED. For example, an approved row in SPEECH_FORMATING_REMOVED or
        /// DOCUMENT_FINALIZED returns false, as does a null dataset or one with no REPORT rows.
        /// </summary>
        public static bool IsDocumentFinalized(ReportDetail ReportDS)
        {
            if (ReportDS != null && ReportDS.REPORT.Count > 0)
            {
                if ((!ReportDS.REPORT[0].IsAPPROVED_BY_RESOURCE_ID_KEYNull()) && (ReportDS.REPORT[0].IsFINALIZATION_STATENull())
                    || ((!ReportDS.REPORT[0].IsAPPROVED_BY_RESOURCE_ID_KEYNull()) && (!ReportDS.REPORT[0].IsFINALIZATION_STATENull()) && ((int)ReportDS.REPORT[0].FINALIZATION_STATE == (int)ReportFinalizationState.DOCUMENT_TEXT_FINALIZED)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Final signed means only that the first row carries an approver key; the finalization
        /// state is not consulted.
        /// </summary>
        public static bool IsStudyFinalSigned(ReportDetail ReportDS)
        {
            return (ReportDS != null && ReportDS.REPORT.Count > 0 && !ReportDS.REPORT[0].IsAPPROVED_BY_RESOURCE_ID_KEYNull());
        }

        /// <summary>
        /// Adds to the IsStudyFinalSigned test the rule that the approver key must equal
        /// ActiveUser.
        /// </summary>
        public static bool IsStudyFinalSignedByCurrentUser(ReportDetail ReportDS, decimal ActiveUser)
        {
            return (ReportDS != null && ReportDS.REPORT.Count > 0 && !ReportDS.REPORT[0].IsAPPROVED_BY_RESOURCE_ID_KEYNull() && ReportDS.REPORT[0].APPROVED_BY_RESOURCE_ID_KEY == ActiveUser);
        }

        /// <summary>
        /// This check and IsDocumentTextFinalized each require a non-null state equal to one value,
        /// so a null state makes both return false.
        /// </summary>
        public static bool IsSpeechFormatingRemoved(ReportDetail ReportDS)
        {
            return (ReportDS != null && ReportDS.REPORT.Count > 0 && !ReportDS.REPORT[0].IsFINALIZATION_STATENull() && ((int)ReportDS.REPORT[0].FINALIZATION_STATE == (int)ReportFinalizationState.SPEECH_FORMATING_REMOVED));
        }

        public static bool IsDocumentTextFinalized(ReportDetail ReportDS)
        {
            return (ReportDS != null && ReportDS.REPORT.Count > 0 && !ReportDS.REPORT[0].IsFINALIZATION_STATENull() && ((int)ReportDS.REPORT[0].FINALIZATION_STATE == (int)ReportFinalizationState.DOCUMENT_TEXT_FINALIZED));
        }

        /// <summary>
        /// Same outcome as IsDocumentFinalized.
        /// </summary>
        public static bool IsReportFinalized(ReportDetail ReportDS)
        {
            return (ReportDS != null && ReportDS.REPORT.Count > 0 && !ReportDS.REPORT[0].IsAPPROVED_BY_RESOURCE_ID_KEYNull() &&
                (ReportDS.REPORT[0].IsFINALIZATION_STATENull() || ((!ReportDS.REPORT[0].IsFINALIZATION_STATENull()) && ((int)ReportDS.REPORT[0].FINALIZATION_STATE == (int)ReportFinalizationState.DOCUMENT_TEXT_FINALIZED))));
        }

        /// <summary>
        /// Writes the enum's numeric value into the decimal FINALIZATION_STATE column; a null
        /// dataset or one without rows is left untouched and raises no error.
        /// </summary>
        public static void SetReportFinalizationState(ReportDetail ReportDS, ReportFinalizationState state)
        {
            if (ReportDS != null && ReportDS.REPORT.Count > 0)
            {
                ReportDS.REPORT[0].FINALIZATION_STATE = (decimal)state;
            }
        }

        /// <summary>
        /// OK is disabled only when finalizing on the last sign button is off and the report is
        /// final signed but not finalized. For example, an approver set with state
        /// SPEECH_FORMATING_REMOVED gives false.
        /// </summary>
        public static bool IsOKButtonEnabled(ReportDetail ReportDS, decimal ActiveUser)
        {
            if (FinalizeReportOnLastSignButton()) return true;
            if (IsStudyFinalSigned(ReportDS) && !IsDocumentFinalized(ReportDS)) return false;
            return true;
        }

        /// <summary>
        /// Only the step from the configured sign level to the approved status is checked. In that
        /// case the report is loaded from the datastore by ppsKey and must pass
        /// IsDocumentFinalized; every other status pair returns true without loading anything.
        /// </summary>
        public static bool IsFinalSignedStudyCanBeApproved(decimal ppsKey, decimal oldStatusKey, decimal newStatusKey)
        {
            if (oldStatusKey == GUIConfiguration.getInstance().SignLevel && newStatusKey == GUIConfiguration.getInstance().ApprovedStatusKey)
            {
                DataSetContainer aDSC = RISDataStore.getInstance().getReport(ppsKey);
                if (!IsDocumentFinalized(aDSC.reportDetail)) return false;
            }
            return true;
        }

        /// <summary>
        /// Fills at most one VerifiedNByPerson field, chosen by which SignedN status key equals the
        /// configured sign level, and then always fills ApprovedByPerson. If the sign level matches
        /// none of the three keys, only ApprovedByPerson receives SignText.
        /// </summary>
        public static void AddTranscriptionistReportSigningTemplateNotation(IReportingSystem ReportingSystem, string SignText)
        {
            if (GUIConfiguration.getInstance().SignLevel == GUIConfiguration.getInstance().Signed1StatusKey)
            {
                AddSignOnBehalfRecordToReport(ReportingSystem, SignText, "Verified1ByPerson");
            }
            else if (GUIConfiguration.getInstance().SignLevel == GUIConfiguration.getInstance().Signed2StatusKey)
            {
                AddSignOnBehalfRecordToReport(ReportingSystem, SignText, "Verified2ByPerson");
            }
            else if (GUIConfiguration.getInstance().SignLevel == GUIConfiguration.getInstance().Signed3StatusKey)
            {
                AddSignOnBehalfRecordToReport(ReportingSystem, SignText, "Verified3ByPerson");
            }
            AddSignOnBehalfRecordToReport(ReportingSystem, SignText, "ApprovedByPerson");
        }

        /// <summary>
        /// Writes ApprovedText between each matching field's begin and end markers and flags the
        /// field as approved. Only fields whose Name equals FieldName exactly are changed, and each
        /// of them must be a DataField or the cast throws.
        /// </summary>
        public static void AddSignOnBehalfRecordToReport(IReportingSystem ReportingSystem, string ApprovedText, string FieldName)
        {
            List<global::r2Common.Fields.Field> fields = ReportingSystem.DocumentMap.GetFieldByName(FieldName);

            if (fields.Count > 0)
            {
                foreach (global::r2Common.Fields.Field field in fields)
                {
                    if (field.Name == FieldName)
                    {
                        ReportingSystem.SetFieldValue(field, field.FieldBegin + ApprovedText + field.FieldEnd);
                        ((global::r2Common.Fields.DataField)field).Approved = true;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the same fields as AddTranscriptionistReportSigningTemplateNotation, using the
        /// same sign-level rule, and empties them.
        /// </summary>
        public static void ClearTranscriptionistReportSigningTemplateNotation(IReportingSystem ReportingSystem)
        {
            if (GUIConfiguration.getInstance().SignLevel == GUIConfiguration.getInstance().Signed1StatusKey)
            {
                ClearSignOnBehalfRecordToReport(ReportingSystem, "Verified1ByPerson");
            }
            else if (GUIConfiguration.getInstance().SignLevel == GUIConfiguration.getInstance().Signed2StatusKey)
            {
                ClearSignOnBehalfRecordToReport(ReportingSystem, "Verified2ByPerson");
            }
            else if (GUIConfiguration.getInstance().SignLevel == GUIConfiguration.getInstance().Signed3StatusKey)
            {
                ClearSignOnBehalfRecordToReport(ReportingSystem, "Verified3ByPerson");
            }
            ClearSignOnBehalfRecordToReport(ReportingSystem, "ApprovedByPerson");
        }

        public static void ClearSignOnBehalfRecordToReport(IReportingSystem ReportingSystem, string FieldName)
        {
            List<global::r2Common.Fields.Field> fields = ReportingSystem.DocumentMap.GetFieldByName(FieldName);

            if (fields.Count > 0)
            {
                foreach (global::r2Common.Fields.Field field in fields)
                {
                    if (field.Name == FieldName)
                    {
                        // Keeps only the field's begin and end markers, dropping any text between
                        // them, and clears the approved flag.
                        ReportingSystem.SetFieldValue(field, field.FieldBegin + field.FieldEnd);
                        ((global::r2Common.Fields.DataField)field).Approved = false;
                    }
                }
            }
        }

        /// <summary>
        /// Changes only FINALIZATION_STATE in the dataset and leaves the document untouched.
        /// Speech-format mode records SPEECH_FORMATING_REMOVED and any other mode records
        /// DOCUMENT_FINALIZED. Neither value counts as finalized for IsDocumentFinalized, which
        /// accepts only a null state or DOCUMENT_TEXT_FINALIZED.
        /// </summary>
        public static void ReportFinalization(DataSetContainer aDSC)
        {
            PerformanceLogger.Log( "CD - PerformanceLog",  "Thread ID: " + Thread.CurrentThread.ManagedThreadId + " FinalizationHelper SpeechMagicFinalization started");
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            Logger.Log(123697);

            if (ReportingDirector.getInstance().reportingMode == ReportingDirector.ReportingMode.SpeechFormat)
            {
                SetReportFinalizationState(aDSC.reportDetail, ReportFinalizationState.SPEECH_FORMATING_REMOVED);
            }
            else
            {
                SetReportFinalizationState(aDSC.reportDetail, ReportFinalizationState.DOCUMENT_FINALIZED);
            }

            Logger.Log(123698);
            PerformanceLogger.Log("CD - PerformanceLog", "Thread ID: " + Thread.CurrentThread.ManagedThreadId + " FinalizationHelper SpeechMagicFinalization finished and took: " + stopWatch.ElapsedMilliseconds);
            stopWatch.Stop();
            stopWatch = null;
        }

        public delegate void ReportFinalizeEventHandler(object sender, DataSetContainer e);
        public static event EventHandler PreBulkAction;
        /// <summary>
        /// Subscribers may add FieldMapping entries to the list they receive, and
        /// FirePreFinalizeActionEvent hands that list back to its caller.
        /// </summary>
        public static event ReportPreFinalizedEventHandler PreFinalizeAction;
        public static event ReportFinalizeEventHandler PostFinalizeAction;
      
        public static void FirePreBulkActionEvent(System.Object sender, EventArgs e)
        {
            if (PreBulkAction != null)
            {
                PreBulkAction.Invoke(sender, e);
            }
        }

        public delegate void ReportPreFinalizedEventHandler(object sender, DataSetContainer e, List<FieldMapping> lstChangedFields);

        /// <summary>
        /// Returns null when nobody has subscribed. Otherwise it returns a new list holding
        /// whatever mappings the subscribers added, which may be empty, so callers must tell these
        /// two results apart.
        /// </summary>
        public static List<FieldMapping> FirePreFinalizeActionEvent(System.Object sender, DataSetContainer dsc)
        {
            List<FieldMapping> lstChangedFields = null;

            if (PreFinalizeAction != null)
            {
                lstChangedFields = new List<FieldMapping>();
                FinalizationHelper.PreFinalizeAction(sender, dsc, lstChangedFields);
            }
            return lstChangedFields;
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public static void FirePostFinalizeActionEvent(System.Object sender, DataSetContainer dsc)
        {
            if (PostFinalizeAction != null)
            {
                PostFinalizeAction(sender, dsc);
            }
        }

        /// <summary>
        /// Passes no data window and no columns, so the data-field refresh step in the full
        /// overload is skipped.
        /// </summary>
        public static void FinalizeReport(DataSetContainer aDSC)
        {
            FinalizeReport(aDSC, null, null);
        }

        /// <summary>
        /// Finalizes the stored document outside any open editor. It writes REPORT[0].DOCUMENT to a
        /// temporary file, opens it with the map, optionally refreshes chosen data fields,
        /// finalizes and saves, then reads the bytes and map back into the first row. If the proxy
        /// factory returns null, the method returns without changing anything.
        /// </summary>
        public static void FinalizeReport(DataSetContainer aDSC, DWContainer DWC, List<FieldMapping> lstColumnsToUpdate)
        {
            Logger.Log(123692, (DWC == null ? "DWC=null," : "DWC exist,") +
                (lstColumnsToUpdate == null ? "lstColumnsToUpdate=null" : "lstColumnToUpdate.Count=" + lstColumnsToUpdate.Count));

            string FilePath = string.Empty;
            IReportingSystem ReportingSystem = WordProxyFactory.CreateInstance();
            if (ReportingSystem != null)
            {
                try
                {
                    // The UTC file time tags the name, so with PPS_KEY 42 the path is
                    // <ReportingPath>\R42_<ticks>.doc.
                    string timeStamp = DateTime.Now.ToFileTimeUtc().ToString();

                    FilePath = String.Format("{0}\\{1}.{2}",
                        ReportingSettings.ReportingPath, //Folder
                        String.Format("R{0}_{1}", aDSC.ppsDetail.PPS[0].PPS_KEY, timeStamp), //File name
                        "doc"); //File type

                    File.WriteAllBytes(FilePath, aDSC.reportDetail.REPORT[0].DOCUMENT);

                    ReportingSystem.DocumentMap = global::r2Common.Fields.DocumentMap.Deserialize(aDSC.reportDetail.REPORT[0].MAP.ToString());
                    ReportingSystem.Open(FilePath);
                    // The refresh runs only when a data window and at least one column are given;
                    // otherwise the document text is finalized as stored.
                    if (DWC != null && lstColumnsToUpdate != null && lstColumnsToUpdate.Count > 0)
                    {
                        ArrayList dataset = aDSC.toDataSetArrayList();
                        // Null entries are dropped before LoadControls; walking backwards keeps
                        // RemoveAt from shifting entries that have not been visited yet.
                        for (int i = dataset.Count - 1; i >= 0; i--)
                        {
                            if (dataset[i] == null)
                            {
                                dataset.RemoveAt(i);
                            }
                        }
                        List<Control> lstUpdatedControls = DWC.LoadControls(lstColumnsToUpdate, dataset);
                        Logger.Log(123692, "lstUpdatedControls=" + (lstUpdatedControls == null ? "NULL" : lstUpdatedControls.Count.ToString()));


                        // Repopulates only the data fields of the controls that LoadControls
                        // returned, before the preliminary warning is removed.
                        ReportHelper.PopulateSpecificDataFields(ReportingSystem, FilePath, DWC, false, false, aDSC, lstUpdatedControls);
                    }

                    // Both flags are true, so the preliminary-warning fields are blanked and, if
                    // none exist, a message box is shown. This call also sets FINALIZATION_STATE
                    // on aDSC before anything is saved.
                    PerformFinalizeReport(aDSC, ReportingSystem, true, true);

                    // Save must come before the bytes are read back; the map is then rebuilt from
                    // the user inputs and, when configured, also carries the full RTF text.
                    ReportingSystem.Save();
                    ReportingSystem.DocumentMap = ReportingSystem.WriteUserInputsToDocumentMap(true);
                    if (GUIConfiguration.getInstance().ReportingSaveRTFInDocumentMap)
                    {
                        ReportingSystem.DocumentMap.RTFComplete = ReportingSystem.GetRTF();
                    }
                    ReportingSystem.Close(false);

                    // Document bytes and map are written back only after a successful save and
                    // close. On an exception they keep their old values, while FINALIZATION_STATE
                    // has already changed.
                    aDSC.reportDetail.REPORT[0].DOCUMENT = File.ReadAllBytes(FilePath);
                    aDSC.reportDetail.REPORT[0].MAP = ReportingSystem.DocumentMap.Serialize();
                }
                catch (Exception ex)
                {
                    // The exception is logged and rethrown, so callers still see the failure after
                    // the finally block has cleaned up.
                    Logger.Log(123668, ex);
                    throw;
                }
                finally
                {
                    ReportingSystem.Dispose();
                    ReportingSystem = null;
                    // Removes the temporary file whether or not finalization succeeded. If the
                    // exception came before the path was built, FilePath is empty and File.Exists
                    // returns false.
                    if (File.Exists(FilePath)) File.Delete(FilePath);
                    Logger.Log(123691);
                }
            }

        }


        /// <summary>
        /// Works on a document already open in ReportingSystem and neither saves nor closes it.
        /// With last-sign finalization on, the text is finalized and the proxy's change event is
        /// fired; otherwise only FINALIZATION_STATE is set, through ReportFinalization.
        /// </summary>
        public static void FinalizeReport(DataSetContainer aDSC, IReportingSystem ReportingSystem)
        {
            PerformanceLogger.Log("CD - PerformanceLog", "Thread ID: " + Thread.CurrentThread.ManagedThreadId + " FinalizationHelper FinalizeReport started");
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            Logger.Log(123696);

            if (FinalizeReportOnLastSignButton() == true)
            {
                PerformFinalizeReport(aDSC, ReportingSystem, true, true);
                ReportingSystem.FireWordDocumentChanged();
            }
            else
            {
                ReportFinalization(aDSC);
            }


            Logger.Log(123695);
            PerformanceLogger.Log("CD - PerformanceLog", "Thread ID: " + Thread.CurrentThread.ManagedThreadId + " FinalizationHelper FinalizeReport finished and took: " + stopWatch.ElapsedMilliseconds);
            stopWatch.Stop();
            stopWatch = null;
        }

        public static void FinalizeDiagnosticReportForPrint(DataSetContainer aDSC, IReportingSystem ReportingSystem)
        {

        }

        public static void FinalizeLetterForPrint()
    {
        }

        /// <summary>
        /// Can blank every Preliminary-Report-Warning field and mark it approved, then calls the
        /// finalizer's own FinalizeReport and records DOCUMENT_TEXT_FINALIZED. Missing warning
        /// fields show a message only when displayMessages is true, and finalization continues
        /// either way.
        /// </summary>
        private static void PerformFinalizeReport(DataSetContainer aDSC, IDocumentFinalizer documentFinalizer, bool removePreliminary = true, bool displayMessages = true)
        {
            Logger.Log(123693);

            if (removePreliminary == true)
            {
                List<global::r2Common.Fields.Field> fields = documentFinalizer.DocumentMap.GetFieldByName("Preliminary-Report-Warning");

                if (fields.Count > 0)
                {
                    // The foreach casts each found field to InternalField, so a field of another
                    // type throws InvalidCastException.
                    foreach (global::r2Common.Fields.InternalField field in fields)
                    {
                        documentFinalizer.SetFieldValue(field, field.FieldBegin + field.FieldEnd);
                        field.Approved = true;
                    }
                }
                else
                {
                    if (displayMessages)
                    {
                        MessageBoxCS.Show("No Preliminary Report Warning Fields were found", "Field not Found", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
            }

            documentFinalizer.FinalizeReport();
            SetReportFinalizationState(aDSC.reportDetail, ReportFinalizationState.DOCUMENT_TEXT_FINALIZED);
            Logger.Log(123694);
        }

        /// <summary>
        /// Runs the shared step with messages suppressed, so no message box appears even when no
        /// warning field exists.
        /// </summary>
        public static void FinalizeReportGUIless(DataSetContainer aDSC, IReportingSystem ReportingSystem, bool removePreliminary)
        {
            PerformFinalizeReport(aDSC, ReportingSystem, removePreliminary, false);
        }

        /// <summary>
        /// Matching ignores case because both the configured triggers and the code are upper-cased
        /// before comparing.
        /// </summary>
        public static bool ShouldRegisterForAdaptation(string code)
        {
            string sRegisterTriggers = GUIConfiguration.getInstance().RegisterForAdaptationTriggers.Trim().ToUpper();

            // With no triggers configured, only the code for the current sign level qualifies; for
            // example, a sign level equal to Signed2StatusKey accepts "sign2" and rejects "SIGN1".
            // A sign level matching none of the three keys falls through to false.
            if (sRegisterTriggers.IsNullEmptyOrSpaces()) //Default to previous logic
            {
                int signLvl = GUIConfiguration.getInstance().SignLevel;

                if (signLvl == GUIConfiguration.getInstance().Signed1StatusKey)
                {
                    return (code.ToUpper() == "SIGN1");
                }
                else if (signLvl == GUIConfiguration.getInstance().Signed2StatusKey)
                {
                    return (code.ToUpper() == "SIGN2");
                }
                else if (signLvl == GUIConfiguration.getInstance().Signed3StatusKey)
                {
                    return (code.ToUpper() == "SIGN3");
                }
            }
            else if (sRegisterTriggers == "*")
            {
                return true;
            }
            else
            {
                // Entries are split on commas but not trimmed, so "SIGN1, SIGN2" yields " SIGN2",
                // and a code of SIGN2 does not match it.
                string[] sTriggers = sRegisterTriggers.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                return sTriggers.Contains(code.ToUpper());
            }

            return false;
        }
    }

    

    public class CancelOneFinalizeException : Exception
    {
        public CancelOneFinalizeException() { }
        public CancelOneFinalizeException(string msg) : base(msg) { }
        public CancelOneFinalizeException(string msg, Exception innerException) : base(msg, innerException) { }
    }

    public class CancelAllFinalizeException : Exception
    {
        public CancelAllFinalizeException() { }
        public CancelAllFinalizeException(string msg) : base(msg) { }
        public CancelAllFinalizeException(string msg, Exception innerException) : base(msg, innerException) { }
    }
}
