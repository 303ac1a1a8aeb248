/*
 * Exercises the report finalization helper: the flags read from a report row's approval data and
 * FINALIZATION_STATE, approval of a final-signed study against its stored report, signing notation
 * written into template fields, and finalizing a stored or open document with and without a GUI.
 * It also covers the static finalization events and how adaptation triggers are matched. Open
 * writes bytes to a file in the test folder and opens that file in a new reporting system. Text
 * saves the system and reads the same file back, so Text needs an earlier Open and reads the path
 * that Open stored in mPath. Settings go through the GUIConfiguration singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using r2Common.Fields;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.DataWindow.DataWindowBase;
using Velneto.RISr2.r2Common.Reporting;
using Velneto.RISr2.r2Common.Utils;
using Velneto.RISr2.ReportingController;
using WordProxyInf;
using Xunit;

namespace Velneto.RISr2.DocumentDistribution.Tests
{
    public class FinalizationTests : ServerTest
    {
        /// <summary>
        /// Expected text of a finalized stored report: the copy-to field is empty and the blank
        /// line is kept. GUI-less finalization of an open document instead puts a "PRELIMINARY
        /// REPORT" line in place of that blank line.
        /// </summary>
        private const string FinalText = "Diagnostic report for Example\nMammography: no findings.\n\nCopy to: [[CC]][[/CC]]\n";

        /// <summary>
        /// Path of the file most recently written by Open; Text saves to this file and reads it
        /// back.
        /// </summary>
        private string mPath;

        [Fact]
        public void ReportApprovalAndFinalizationChecks()
        {
            // The row has a key and a version but no approval data and no finalization state, so
            // every later result comes from SetReportApprovedData or from the state that is set
            // directly.
            ReportDetail report = new ReportDetail();
            Add(report.REPORT, "REPORT_KEY", 1, "VERSION", 1);
            // A delegate, so each call re-reads the row. The order is: final signed, final signed
            // by resource 7, document finalized, report finalized, speech formatting removed,
            // document text finalized, OK button enabled.
            Func<bool[]> checks = () => new[]
            {
                FinalizationHelper.IsStudyFinalSigned(report), FinalizationHelper.IsStudyFinalSignedByCurrentUser(report, 7),
                FinalizationHelper.IsDocumentFinalized(report), FinalizationHelper.IsReportFinalized(report),
                FinalizationHelper.IsSpeechFormatingRemoved(report), FinalizationHelper.IsDocumentTextFinalized(report),
                FinalizationHelper.IsOKButtonEnabled(report, 7)
            };
            // With no approval, only the OK button is enabled.
            Assert.Equal(new[] { false, false, false, false, false, false, true }, checks());

            // Approval stores resource 7 and the current time. From then on the study counts as
            // final signed and finalized even though no finalization state has been set.
            FinalizationHelper.SetReportApprovedData(report, 7);
            Assert.Equal(7, report.REPORT[0].APPROVED_BY_RESOURCE_ID_KEY);
            Assert.True((DateTime.Now - report.REPORT[0].APPROVED_DATE).TotalMinutes < 1);
            Assert.False(FinalizationHelper.IsStudyFinalSignedByCurrentUser(report, 8));
            Assert.Equal(new[] { true, true, true, true, false, false, true }, checks());

            // This state clears the document and report finalized flags and disables OK. Setting
            // FinalizeReportOnLastSignButton to "Y" enables OK again, and the value is set back to
            // "N" for the checks that follow.
            report.REPORT[0].FINALIZATION_STATE = (decimal)ReportFinalizationState.SPEECH_FORMATING_REMOVED;
            Assert.Equal(new[] { true, true, false, false, true, false, false }, checks());
            GUIConfiguration.getInstance().FinalizeReportOnLastSignButton = "Y";
            Assert.True(FinalizationHelper.IsOKButtonEnabled(report, 7));
            GUIConfiguration.getInstance().FinalizeReportOnLastSignButton = "N";

            // DOCUMENT_TEXT_FINALIZED counts as finalized with OK enabled. DOCUMENT_FINALIZED
            // counts as neither document nor report finalized and disables OK.
            report.REPORT[0].FINALIZATION_STATE = (decimal)ReportFinalizationState.DOCUMENT_TEXT_FINALIZED;
            Assert.Equal(new[] { true, true, true, true, false, true, true }, checks());
            report.REPORT[0].FINALIZATION_STATE = (decimal)ReportFinalizationState.DOCUMENT_FINALIZED;
            Assert.Equal(new[] { true, true, false, false, false, false, false }, checks());

            // A null report, or a report without rows, gives false instead of throwing.
            Assert.False(FinalizationHelper.IsStudyFinalSigned(null) || FinalizationHelper.IsDocumentFinalized(new ReportDetail()) || FinalizationHelper.IsReportFinalized(null));

            List<FieldMapping> mappings = new List<FieldMapping>();
            // Appends exactly two mappings, approver first and date second, as dataset, table and
            // column.
            FinalizationHelper.AddReportApprovedDataMappings(mappings);
            Assert.Equal(new[] { "ReportDetail.REPORT.APPROVED_BY_RESOURCE_ID_KEY", "ReportDetail.REPORT.APPROVED_DATE" },
                mappings.Select(m => m.DataSetName + "." + m.TableName + "." + m.ColumnName));
        }

        [Fact]
        public void FinalSignedStudyIsApprovedOnlyWhenItsStoredReportIsFinalized()
        {
            // The same three values pass. Changing the first value to 999 fails.
            Assert.True(FinalizationHelper.IsFinalSignedStudyCanBeApproved(300, 11, 20));
            Assert.False(FinalizationHelper.IsFinalSignedStudyCanBeApproved(999, 11, 20));

            // After the stored row is marked DOCUMENT_FINALIZED, the original values fail, but
            // changing either the second or the third value makes the check pass again.
            Edit<ReportDetail>(ds => ds.REPORT[0].FINALIZATION_STATE = (decimal)ReportFinalizationState.DOCUMENT_FINALIZED);
            Assert.False(FinalizationHelper.IsFinalSignedStudyCanBeApproved(300, 11, 20));
            Assert.True(FinalizationHelper.IsFinalSignedStudyCanBeApproved(300, 12, 20));
            Assert.True(FinalizationHelper.IsFinalSignedStudyCanBeApproved(300, 11, 13));
        }

        [Fact]
        public void SignOnBehalfNotationFillsAndClearsTheSignLevelsFields()
        {
            // Only ApprovedByPerson has begin and end markers. Field order here is the order of
            // the Approved flags that are asserted below.
            DocumentMap map = new DocumentMap
            {
                Fields =
                {
                    new DataField { Id = "V1", Name = "Verified1ByPerson" },
                    new DataField { Id = "V2", Name = "Verified2ByPerson" },
                    new DataField { Id = "A", Name = "ApprovedByPerson", FieldBegin = "(", FieldEnd = ")" }
                }
            };
            IReportingSystem system = Open(Encoding.UTF8.GetBytes("[[V1]][[/V1]]|[[V2]][[/V2]]|[[A]][[/A]]"), map);

            // The name goes into the first verifier field and the approved field, both fields are
            // flagged Approved, and the approved value is wrapped in its markers.
            FinalizationHelper.AddTranscriptionistReportSigningTemplateNotation(system, "Dr. Sign");
            Assert.Equal("[[V1]]Dr. Sign[[/V1]]|[[V2]][[/V2]]|[[A]](Dr. Sign)[[/A]]", Text(system));
            Assert.Equal(new[] { true, false, true }, map.Fields.Select(field => field.Approved));

            // Clearing empties the values and resets every Approved flag, but the markers of the
            // approved field stay in the text.
            FinalizationHelper.ClearTranscriptionistReportSigningTemplateNotation(system);
            Assert.Equal("[[V1]][[/V1]]|[[V2]][[/V2]]|[[A]]()[[/A]]", Text(system));
            Assert.Equal(new[] { false, false, false }, map.Fields.Select(field => field.Approved));

            // With SignLevel 12 the verifier name moves to Verified2ByPerson. The approved field
            // is filled at both levels.
            GUIConfiguration.getInstance().SignLevel = 12;
            FinalizationHelper.AddTranscriptionistReportSigningTemplateNotation(system, "Dr. Two");
            Assert.Equal("[[V1]][[/V1]]|[[V2]]Dr. Two[[/V2]]|[[A]](Dr. Two)[[/A]]", Text(system));
            Assert.Equal(new[] { false, true, true }, map.Fields.Select(field => field.Approved));
        }

        [Fact]
        public void FinalizeReportStoresTheFinalizedDocumentInTheReportRow()
        {
            DataSetContainer dsc = RISDataStore.getInstance().getReport(300);
            // Without a mapping for this column, the changed name does not reach the finalized
            // text, which still reads "Example".
            dsc.patientDetail.PERSON[0]["LAST_NAME"] = "Changed";

            // Without an open system, the finalized document and its map are written back into the
            // REPORT row, and no files are left behind in ReportingPath.
            FinalizationHelper.FinalizeReport(dsc);

            ReportDetail.REPORTRow row = dsc.reportDetail.REPORT[0];
            Assert.Equal(FinalText, Encoding.UTF8.GetString(row.DOCUMENT));
            Assert.Equal((decimal)ReportFinalizationState.DOCUMENT_TEXT_FINALIZED, row.FINALIZATION_STATE);
            // The preliminary warning field ends up empty but approved, which is why FinalText
            // keeps a blank line where the warning sat.
            Field warning = DocumentMap.Deserialize(row.MAP).GetFieldByName("Preliminary-Report-Warning").Single();
            Assert.Equal("", warning.Value);
            Assert.True(warning.Approved);
            Assert.Empty(Directory.GetFiles(ReportingSettings.ReportingPath));

            dsc = RISDataStore.getInstance().getReport(300);
            dsc.patientDetail.PERSON[0]["LAST_NAME"] = "Changed";
            // Passing a mapping for PERSON.LAST_NAME pushes the changed name into both the
            // document text and the first field of the stored map.
            FinalizationHelper.FinalizeReport(dsc, new DWContainer(), new List<FieldMapping> { new FieldMapping("PatientDetail", "PERSON", "LAST_NAME") });

            Assert.Equal(FinalText.Replace("Example", "Changed"), Encoding.UTF8.GetString(dsc.reportDetail.REPORT[0].DOCUMENT));
            Assert.Equal("Changed", DocumentMap.Deserialize(dsc.reportDetail.REPORT[0].MAP).Fields[0].Value);
        }

        [Fact]
        public void FinalizeReportOnAnOpenDocumentFollowsTheLastSignSetting()
        {
            DataSetContainer dsc = RISDataStore.getInstance().getReport(300);
            IReportingSystem system = Open(dsc.reportDetail.REPORT[0].DOCUMENT, DocumentMap.Deserialize(dsc.reportDetail.REPORT[0].MAP));
            // Counts WordDocumentChanged events, to show whether finalization rewrote the open
            // document.
            int changes = 0;
            ((WordReportingSystem)system).WordDocumentChanged += (sender, e) => changes++;
            string stored = Text(system);

            // With the last-sign setting not yet "Y", finalizing an open system only sets
            // DOCUMENT_FINALIZED; the text and the change count stay as they were.
            FinalizationHelper.FinalizeReport(dsc, system);
            Assert.Equal((decimal)ReportFinalizationState.DOCUMENT_FINALIZED, dsc.reportDetail.REPORT[0].FINALIZATION_STATE);
            // In SpeechFormat mode, ReportFinalization moves the state to
            // SPEECH_FORMATING_REMOVED, still without touching the document.
            ReportingDirector.getInstance().reportingMode = ReportingDirector.ReportingMode.SpeechFormat;
            FinalizationHelper.ReportFinalization(dsc);
            Assert.Equal((decimal)ReportFinalizationState.SPEECH_FORMATING_REMOVED, dsc.reportDetail.REPORT[0].FINALIZATION_STATE);
            Assert.Equal(stored, Text(system));
            Assert.Equal(0, changes);

            // With "Y", the open document is rewritten to the final text, the state becomes
            // DOCUMENT_TEXT_FINALIZED, and exactly one change event fires.
            GUIConfiguration.getInstance().FinalizeReportOnLastSignButton = "Y";
            FinalizationHelper.FinalizeReport(dsc, system);
            Assert.Equal(FinalText, Text(system));
            Assert.Equal((decimal)ReportFinalizationState.DOCUMENT_TEXT_FINALIZED, dsc.reportDetail.REPORT[0].FINALIZATION_STATE);
            Assert.Equal(1, changes);
        }

        [Fact]
        public async Task FinalizeReportGUIlessFinalizesWithoutMessages()
        {
            DataSetContainer dsc = RISDataStore.getInstance().getReport(300);
            DocumentMap map = DocumentMap.Deserialize(dsc.reportDetail.REPORT[0].MAP);
            IReportingSystem system = Open(dsc.reportDetail.REPORT[0].DOCUMENT, map);

            // With false, the warning field is filled with "PRELIMINARY REPORT" in place of the
            // blank line, and the state becomes DOCUMENT_TEXT_FINALIZED.
            FinalizationHelper.FinalizeReportGUIless(dsc, system, false);
            Assert.Equal(FinalText.Replace("\n\n", "\nPRELIMINARY REPORT\n"), Text(system));
            Assert.Equal((decimal)ReportFinalizationState.DOCUMENT_TEXT_FINALIZED, dsc.reportDetail.REPORT[0].FINALIZATION_STATE);

            // Without a warning field a shown message would block the call.
            map.Fields.RemoveAt(1);
            // Clearing the state makes the second call start from a report that has no
            // finalization state.
            dsc.reportDetail.REPORT[0]["FINALIZATION_STATE"] = DBNull.Value;
            // Runs on a worker thread so that a blocked call cannot hang the test; WhenAny with a
            // 10 second delay fails the assertion if finalize has not finished first.
            Task finalize = Task.Run(() => FinalizationHelper.FinalizeReportGUIless(dsc, system, true));
            Assert.Same(finalize, await Task.WhenAny(finalize, Task.Delay(10000)));
            Assert.Equal((decimal)ReportFinalizationState.DOCUMENT_TEXT_FINALIZED, dsc.reportDetail.REPORT[0].FINALIZATION_STATE);
        }

        [Fact]
        public void FinalizationEventsReachTheirHandlers()
        {
            DataSetContainer dsc = new DataSetContainer();
            // With no handler subscribed, firing the pre-finalize event returns null, not an empty
            // list.
            Assert.Null(FinalizationHelper.FirePreFinalizeActionEvent(this, dsc));

            List<object> seen = new List<object>();
            EventHandler preBulk = (sender, e) => seen.Add(e);
            // The handler receives the container as its second argument, and the field list it
            // fills is what FirePreFinalizeActionEvent returns.
            FinalizationHelper.ReportPreFinalizedEventHandler preFinalize = (sender, e, fields) =>
            {
                seen.Add(e);
                fields.Add(new FieldMapping("ReportDetail", "REPORT", "STATUS"));
            };
            FinalizationHelper.ReportFinalizeEventHandler postFinalize = (sender, e) => seen.Add(sender);
            FinalizationHelper.PreBulkAction += preBulk;
            FinalizationHelper.PreFinalizeAction += preFinalize;
            FinalizationHelper.PostFinalizeAction += postFinalize;
            // The events are static on the helper, so the finally block removes the handlers to
            // keep them out of other tests.
            try
            {
                FinalizationHelper.FirePreBulkActionEvent(this, EventArgs.Empty);
                Assert.Equal("STATUS", Assert.Single(FinalizationHelper.FirePreFinalizeActionEvent(this, dsc)).ColumnName);
                FinalizationHelper.FirePostFinalizeActionEvent(this, dsc);
                // The pre-bulk handler records the EventArgs, the pre-finalize handler records the
                // container, and the post-finalize handler records the sender, in firing order.
                Assert.Equal(new object[] { EventArgs.Empty, dsc, this }, seen);
            }
            finally
            {
                FinalizationHelper.PreBulkAction -= preBulk;
                FinalizationHelper.PreFinalizeAction -= preFinalize;
                FinalizationHelper.PostFinalizeAction -= postFinalize;
            }
        }

        /// <summary>
        /// An empty trigger list matches only "SIGN" followed by the current sign level, ignoring
        /// case; for example, level 12 matches "Sign2". A lone "*" with spaces around it matches
        /// any code. A comma list matches its entries without regard to case.
        /// </summary>
        [Theory]
        [InlineData("", 11, "sign1", true)]
        [InlineData("", 11, "SIGN2", false)]
        [InlineData("", 12, "Sign2", true)]
        [InlineData("", 13, "SIGN3", true)]
        [InlineData("", 20, "SIGN1", false)]
        [InlineData(" * ", 11, "anything", true)]
        [InlineData("sign1,Approve", 11, "approve", true)]
        [InlineData("SIGN1,APPROVE", 11, "SIGN3", false)]
        public void ShouldRegisterForAdaptationMatchesTheTriggers(string triggers, int signLevel, string code, bool expected)
        {
            GUIConfiguration.getInstance().RegisterForAdaptationTriggers = triggers;
            GUIConfiguration.getInstance().SignLevel = signLevel;
            Assert.Equal(expected, FinalizationHelper.ShouldRegisterForAdaptation(code));
        }

        /// <summary>
        /// Opens the document with the map in a new reporting system.
        /// </summary>
        private IReportingSystem Open(byte[] document, DocumentMap map)
        {
            // Every Open writes to the same file name, so Text always refers to the system opened
            // last.
            mPath = Path.Combine(Folder, "open.doc");
            File.WriteAllBytes(mPath, document);
            // A new Word proxy instance is created, and its map is set before the file is opened.
            IReportingSystem system = WordProxyFactory.CreateInstance();
            system.DocumentMap = map;
            system.Open(mPath);
            return system;
        }

        private string Text(IReportingSystem system)
        {
            // Saves first, so that changes made through the system are on disk when the file is
            // read.
            system.Save();
            return File.ReadAllText(mPath);
        }
    }
}
