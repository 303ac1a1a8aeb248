/*
 * Tests of the report loaders and distributers against the server copy that the base class
 * prepares for each test. Arrange steps change the stored data through Store and Edit before Load
 * reads it. Loader tests call Init with contexts, then GetNextChunk, and check the extracted,
 * remaining and total counts. Distributer tests pass a container list to Run, which makes the
 * fixed sequence of calls. They then check Errors by list position, the stored archive and report
 * rows, and the spool files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.UI.Main_Components.DataWindowViewers;
using WordProxyInf;
using Xunit;

namespace Velneto.RISr2.DocumentDistribution.Tests
{
    public class ReportDistributionTests : ServerTest
    {
        /// <summary>
        /// Recipient text that the expected print jobs end with; with carbon copies on, one job per
        /// recipient is expected, in this order.
        /// </summary>
        private const string Jane = "Dr. Jane Referrer\n1 Main Street, Springfield";
        private const string John = "Dr. John Second\n2 Hill Road, Shelbyville";

        #region Loading

        [Fact]
        public void ReportsLoaderLoadsEachKeyOnceAtItsCurrentVersion()
        {
            // Version 2 of key 900 joins the stored version 1, so the loader must pick version 2;
            // key 900 also appears twice in the contexts, yet the expected total is 2.
            Store(900, 2);
            Store(901, 1);
            DiagnosticReportsLoader loader = new DiagnosticReportsLoader();
            loader.Init(Contexts(900, 901, 900));

            // A chunk size of 10 is larger than the two distinct keys, so one call takes them all;
            // keys are sorted before the comparison because chunk order is not asserted.
            DataSetContainer[] chunk = loader.GetNextChunk(10).List;

            Assert.Equal(2, loader.GetTotalDataSourceRecordsNumber());
            Assert.Equal(new[] { 900m, 901m }, chunk.Select(dsc => dsc.reportDetail.REPORT[0].REPORT_KEY).OrderBy(key => key));
            Assert.All(chunk, dsc => Assert.Equal(1, dsc.reportDetail.REPORT.Count));
            Assert.Equal(2m, chunk.Single(dsc => dsc.reportDetail.REPORT[0].REPORT_KEY == 900).reportDetail.REPORT[0].VERSION);
        }

        [Fact]
        public void ReportsLoaderKeepsTheKeysOfAChunkTheServiceDoesNotAnswer()
        {
            // The first GetReports call returns null, which is expected to make GetNextChunk
            // throw; the key must still count as remaining so the second call can return it.
            UnansweredOnceLoader loader = new UnansweredOnceLoader();
            loader.Init(Contexts(900));

            Assert.Throws<Exception>(() => loader.GetNextChunk(10));
            Assert.Equal(1, loader.GetNumberOfRemainingRecords());
            Assert.Equal(900m, Assert.Single(loader.GetNextChunk(10).List).reportDetail.REPORT[0].REPORT_KEY);
        }

        /// <summary>
        /// The report service gives no answer to the first chunk.
        /// </summary>
        private class UnansweredOnceLoader : DiagnosticReportsLoader
        {
            /// <summary>
            /// Starts false, and the first GetReports call sets it, so only that first call goes
            /// unanswered.
            /// </summary>
            private bool answered;

            protected override ReportDetail GetReports(List<decimal> keys)
            {
                // The flag is read before it is set: the first call sees false and returns null,
                // and every later call goes to the base loader.
                bool answer = answered;
                answered = true;
                return answer ? base.GetReports(keys) : null;
            }
        }

        [Fact]
        public void HistoryLoaderPutsAllVersionsOfAKeyInOneContainerAndDropsKeysWithoutHistory()
        {
            // Key 999 has no stored report and gets no container; key 900 has the sample version 1
            // and the added version 2, both expected in one container.
            Store(900, 2);
            DiagnosticReportHistoryLoader loader = new DiagnosticReportHistoryLoader();
            loader.Init(Contexts(900, 999));

            DataSetContainer[] chunk = loader.GetNextChunk(10).List;

            ReportDetail.REPORTRow[] versions = Assert.Single(chunk).reportDetail.REPORT.Rows.Cast<ReportDetail.REPORTRow>().ToArray();
            Assert.All(versions, row => Assert.Equal(900m, row.REPORT_KEY));
            Assert.Equal(new[] { 1m, 2m }, versions.Select(row => row.VERSION).OrderBy(version => version));
            // Two extracted records are expected for one container because both requested keys,
            // 900 and 999, count as handled.
            Assert.Equal(2, loader.GetNumberOfExtractedRecords());
            Assert.Equal(0, loader.GetNumberOfRemainingRecords());
        }

        [Fact]
        public void PdfLoaderTurnsTheDocumentIntoAPdfOfTheReportText()
        {
            DiagnosticReportsPdfLoader loader = new DiagnosticReportsPdfLoader();
            loader.Init(Contexts(900));

            // PDF output is expected to begin with the PDF header, to hold the report lines as
            // parenthesised text strings, and to have no "[[" markers left, although the finalized
            // text keeps them.
            ReportDetail.REPORTRow report = Assert.Single(loader.GetNextChunk(10).List).reportDetail.REPORT[0];

            // Decodes one character per byte so that the ASCII header and the text strings can be
            // searched in the binary PDF.
            string pdf = Encoding.GetEncoding(28591).GetString(report.DOCUMENT);
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("(Diagnostic report for Example)", pdf);
            Assert.Contains("(PRELIMINARY REPORT)", pdf);
            Assert.DoesNotContain("[[", pdf);
        }

        [Theory]
        [InlineData(typeof(DiagnosticReportsLoader))]
        [InlineData(typeof(DiagnosticReportHistoryLoader))]
        public void LoadersRefuseOtherSourcesAndTakeTheRestWhenTheChunkIsLarger(Type type)
        {
            // Key 900 is already stored, so with these two the server holds three keys for the
            // chunking checks.
            Store(901, 1);
            Store(902, 1);
            ILoader loader = (ILoader)Activator.CreateInstance(type);
            // A plain array of keys instead of a context list is expected to make Init throw.
            Assert.Throws<Exception>(() => loader.Init(new[] { 900m }));
            loader.Init(Contexts(900, 901, 902));

            // Chunk of 2 out of 3 keys: 2 extracted and 1 remaining. The next chunk of 50 takes
            // only the last key. After that, a call yields an empty list rather than null.
            Assert.Equal(2, loader.GetNextChunk(2).List.Length);
            Assert.Equal(2, loader.GetNumberOfExtractedRecords());
            Assert.Equal(1, loader.GetNumberOfRemainingRecords());

            Assert.Single(loader.GetNextChunk(50).List);
            Assert.Equal(3, loader.GetNumberOfExtractedRecords());
            Assert.Equal(0, loader.GetNumberOfRemainingRecords());
            Assert.Equal(3, loader.GetTotalDataSourceRecordsNumber());
            Assert.Empty(loader.GetNextChunk(5).List);
        }

        #endregion

        #region Server distribution

        [Theory]
        [InlineData(7)]
        [InlineData(null)]
        public void ServerDistributerRecordsOneArchiveRowPerReportAndApprovesThem(int? taskQueueKey)
        {
            Store(901, 1);
            // With a task queue key of 7, archive rows get 7; with null they get DBNull. SendTo
            // and Copies from Details go into every distribution row.
            DiagnosticReportServerDistributer distributer = new DiagnosticReportServerDistributer(Details(true, false), Load(900, 901), 1, taskQueueKey);

            Assert.Equal(2, Run(distributer));

            Assert.False(distributer.HasErrors);
            DocumentArchive archive = Archive();
            Assert.Equal(new[] { 900m, 901m }, archive.DOCUMENT_ARCHIVE.Rows.Cast<DataRow>().Select(row => (decimal)row["REPORT_KEY"]).OrderBy(key => key));
            Assert.All(archive.DOCUMENT_ARCHIVE.Rows.Cast<DataRow>(), row => Assert.Equal(taskQueueKey.HasValue ? (object)(decimal)taskQueueKey.Value : DBNull.Value, row["TASK_QUEUE_KEY"]));
            Assert.Equal(2, archive.DOC_ARCHIVE_DISTRIBUTION.Count);
            Assert.All(archive.DOC_ARCHIVE_DISTRIBUTION.Rows.Cast<DocumentArchive.DOC_ARCHIVE_DISTRIBUTIONRow>(), row =>
            {
                Assert.Equal("Printer1", row.SENT_TO);
                Assert.Equal(2m, row.COPIES);
            });
            // ChangeStatusToApproved is true, so the stored rows of both reports must read
            // APPROVED.
            Assert.Equal("APPROVED", Stored(900, 1)["STATUS"]);
            Assert.Equal("APPROVED", Stored(901, 1)["STATUS"]);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(4)]
        public void PopulateFinalizesOnlyUnfinalizedXmlReports(int maxThreads)
        {
            // Store copies REPORT[0], so 901 and 902 inherit this unfinalized state. 900 stays XML
            // and is expected to be finalized to state 2. 901 is RTF and stays at 1 without an
            // error. 902 has no document, so finalization fails and it is left out of the count of
            // 2.
            Edit<ReportDetail>(ds => ds.REPORT[0].FINALIZATION_STATE = 1);
            Store(901, 1, "FORMAT", "RTF");
            Store(902, 1, "DOCUMENT", DBNull.Value);
            DataSetContainerList list = Load(900, 901, 902);
            DiagnosticReportServerDistributer distributer = new DiagnosticReportServerDistributer(Details(false, false), list, maxThreads);

            Assert.Equal(2, Run(distributer));

            ReportDetail.REPORTRow xml = Report(list, 900);
            Assert.Equal(2m, xml.FINALIZATION_STATE);
            // With carbon copies off, the finalized text keeps the empty copy markers.
            Assert.Equal("Diagnostic report for Example\nMammography: no findings.\nPRELIMINARY REPORT\nCopy to: [[CC]][[/CC]]\n", Encoding.UTF8.GetString(xml.DOCUMENT));
            Assert.Equal(1m, Report(list, 901).FINALIZATION_STATE);
            // Errors line up with the container list, and null marks a report without an error;
            // the results must match for 1 and 4 threads.
            Assert.Null(distributer.Errors[1]);
            Assert.StartsWith("Report finalization has failed", distributer.Errors[2]);
            Assert.Equal(2, Archive().DOCUMENT_ARCHIVE.Count);
            // Approval is off in Details, so the stored status stays DBNull even after
            // finalization.
            Assert.Equal(DBNull.Value, Stored(900, 1)["STATUS"]);
        }

        [Fact]
        public void ServerSelectiveDistributerRecordsOneDistributionPerChosenCarbonCopy()
        {
            // The pair chooses address key 2 with resource 6. The distribution row records both,
            // and SENT_TO is the first line of the second recipient constant.
            DiagnosticReportServerSelectiveDistributer distributer = new DiagnosticReportServerSelectiveDistributer(Details(false, false), Load(900), new[] { new KeyValuePair<decimal, decimal>(2, 6) });

            Assert.Equal(1, Run(distributer));

            DocumentArchive archive = Archive();
            Assert.Equal(900m, Assert.Single(archive.DOCUMENT_ARCHIVE.Rows.Cast<DataRow>())["REPORT_KEY"]);
            DataRow distribution = Assert.Single(archive.DOC_ARCHIVE_DISTRIBUTION.Rows.Cast<DataRow>());
            Assert.Equal("Dr. John Second", distribution["SENT_TO"]);
            Assert.Equal(2m, distribution["ADDRESS_KEY"]);
            Assert.Equal(6m, distribution["RESOURCE_ID"]);
        }

        #endregion

        #region Local printing

        [Theory]
        [InlineData(true, Jane, John)]
        [InlineData(false, "")]
        public void LocalPrinterPrintsOneJobPerRecipientAndMarksTheVersionDistributed(bool carbonCopy, params string[] recipients)
        {
            // With carbon copies on, two jobs are expected, one per recipient constant. With them
            // off, a single job is expected whose copy line is empty, from the one empty string in
            // recipients.
            DiagnosticReportLocalPrinterDistributer distributer = new DiagnosticReportLocalPrinterDistributer(Details(false, carbonCopy), Load(900), 1);

            Assert.Equal(1, Run(distributer));

            Assert.Equal(recipients.Select(Job), PrintJobs());
            Assert.Equal("Y", Stored(900, 1)["DISTRIBUTED"]);
        }

        [Fact]
        public void LocalPrinterPrintsAReportWithoutMapOnceAfterOneWithCarbonCopies()
        {
            // Neither report has a map: 901 is RTF with plain text, and 902 carries plain document
            // bytes.
            Store(901, 1, "FORMAT", "RTF", "DOCUMENT_TEXT", "Plain report", "MAP", DBNull.Value);
            Store(902, 1, "DOCUMENT", Encoding.ASCII.GetBytes("Plain document"), "MAP", DBNull.Value);
            Edit<ReportDetail>(ds =>
            {
                foreach (decimal key in new[] { 901m, 902m })
                {
                    // Both reports get the same two carbon copies, 1/5 and 2/6, which would
                    // produce two jobs each if copies applied to them.
                    Add(ds.REPORT_CC, "REPORT_KEY", key, "ADDRESS_KEY", 1m, "RESOURCE_ID", 5m);
                    Add(ds.REPORT_CC, "REPORT_KEY", key, "ADDRESS_KEY", 2m, "RESOURCE_ID", 6m);
                }
            });
            DiagnosticReportLocalPrinterDistributer distributer = new DiagnosticReportLocalPrinterDistributer(Details(false, true), Load(900, 901, 902), 1);

            Assert.Equal(3, Run(distributer));

            // Report 900 prints once per copy recipient. Each report without a map prints a single
            // job of its own text, with no recipient line, after 900's jobs.
            Assert.Equal(new[] { Job(Jane), Job(John), "Printer: Printer1\nCopies: 2\n\nPlain report", "Printer: Printer1\nCopies: 2\n\nPlain document" }, PrintJobs());
            Assert.Equal("Y", Stored(902, 1)["DISTRIBUTED"]);
        }

        [Fact]
        public void LocalPrinterSelectiveDistributerPrintsOnlyForTheChosenRecipients()
        {
            // Only the pair for address 2 and resource 6 is chosen, so only the job for the second
            // recipient is expected, even though carbon copies are on.
            DiagnosticReportLocalPrinterSelectiveDistributer distributer = new DiagnosticReportLocalPrinterSelectiveDistributer(Details(false, true), Load(900), new[] { new KeyValuePair<decimal, decimal>(2, 6) });

            Assert.Equal(1, Run(distributer));

            Assert.Equal(new[] { Job(John) }, PrintJobs());
            Assert.Equal("Y", Stored(900, 1)["DISTRIBUTED"]);
        }

        [Fact]
        public void LocalPrinterInitThrowsWhenTheAsposeLicenceIsRefused()
        {
            // With this switch set, Init is expected to throw an exception about the licence, and
            // no job reaches the spool.
            WordProxyFactory.UseAdobeInsteadOfWord = true;
            DiagnosticReportLocalPrinterDistributer distributer = new DiagnosticReportLocalPrinterDistributer(Details(false, true), Load(900), 1);

            Exception error = Assert.Throws<Exception>(() => distributer.Init());

            Assert.Contains("Aspose license", error.Message);
            Assert.Empty(PrintJobs());
        }

        #endregion

        #region Failed containers

        [Fact]
        public void ContainersWithoutAReportAreSkippedAndNamedByIndex()
        {
            // Besides one valid container, the list holds a null entry, a container without
            // reportDetail, and one with an empty ReportDetail. Having no key, each of these is
            // named by its index in the summary.
            DataSetContainerList list = new DataSetContainerList { List = new[] { Load(900).List[0], null, new DataSetContainer(), new DataSetContainer { reportDetail = new ReportDetail() } } };
            DiagnosticReportServerDistributer distributer = new DiagnosticReportServerDistributer(Details(true, false), list, 1);

            Assert.Equal(1, Run(distributer));

            Assert.Equal(new[] { null, "Not containing a report", "Not containing a report", "Not containing a report" }, distributer.Errors);
            Assert.Equal("Index #1: Not containing a report\nIndex #2: Not containing a report\nIndex #3: Not containing a report\n", distributer.GetErrorSummary());
            Assert.Equal(1, Archive().DOCUMENT_ARCHIVE.Count);
        }

        [Fact]
        public void ReportsNotFinalizedAreSkippedWhenApproving()
        {
            // 901 is still unfinalized, and 902 has no approver. With approval on, both are
            // expected to fail as not finalized and to be named by key and version.
            Store(901, 1, "FINALIZATION_STATE", 1m);
            Store(902, 1, "APPROVED_BY_RESOURCE_ID_KEY", DBNull.Value);
            DataSetContainerList list = new DataSetContainerList { List = new[] { Load(900).List[0], Load(901).List[0], Load(902).List[0] } };
            DiagnosticReportServerDistributer distributer = new DiagnosticReportServerDistributer(Details(true, false), list, 1);

            Assert.Equal(1, Run(distributer));

            Assert.Equal(new[] { null, "Report is not finalized", "Report is not finalized" }, distributer.Errors);
            Assert.Equal("ReportKey 901, Version 1: Report is not finalized\nReportKey 902, Version 1: Report is not finalized\n", distributer.GetErrorSummary());
            Assert.Equal(900m, Assert.Single(Archive().DOCUMENT_ARCHIVE.Rows.Cast<DataRow>())["REPORT_KEY"]);
            Assert.Equal("APPROVED", Stored(900, 1)["STATUS"]);
            Assert.Equal(DBNull.Value, Stored(901, 1)["STATUS"]);
            // Finalization state stays 1, so this path skips the report instead of finalizing it.
            Assert.Equal(1m, Report(list, 901).FINALIZATION_STATE);
        }

        [Fact]
        public void ReportsBeyondTheServerCountFailDistribution()
        {
            // Version 5 of key 900 is not stored, so server distribution fails for it and only one
            // report counts.
            DataSetContainerList list = new DataSetContainerList { List = new[] { Load(900).List[0], Unstored() } };
            DiagnosticReportServerDistributer distributer = new DiagnosticReportServerDistributer(Details(false, false), list, 1);

            Assert.Equal(1, Run(distributer));

            Assert.Equal(new[] { null, "Server distribution failed" }, distributer.Errors);
            Assert.Equal("ReportKey 900, Version 5: Server distribution failed\n", distributer.GetErrorSummary());
        }

        [Fact]
        public void VersionsNotStoredFailTheAudit()
        {
            // Both reports are printed, so the count is 2 and there are two spool files. Only the
            // audit fails for the unstored version, and 900 is still marked distributed.
            DataSetContainerList list = new DataSetContainerList { List = new[] { Unstored(), Load(900).List[0] } };
            DiagnosticReportLocalPrinterDistributer distributer = new DiagnosticReportLocalPrinterDistributer(Details(false, false), list, 1);

            Assert.Equal(2, Run(distributer));

            Assert.Equal(new[] { "Audit failed", null }, distributer.Errors);
            Assert.Equal(2, PrintJobs().Length);
            Assert.Equal("Y", Stored(900, 1)["DISTRIBUTED"]);
        }

        #endregion

        /// <summary>
        /// Keeps the given order and any duplicate keys, one context per key.
        /// </summary>
        private static List<RISContext> Contexts(params decimal[] reportKeys)
        {
            return reportKeys.Select(key => new RISContext { ReportKey = key }).ToList();
        }

        /// <summary>
        /// The chunk size equals the number of keys, so one call returns every report found. The
        /// call reads the stored data at that moment, so Store and Edit must come before it.
        /// </summary>
        private static DataSetContainerList Load(params decimal[] reportKeys)
        {
            DiagnosticReportsLoader loader = new DiagnosticReportsLoader();
            loader.Init(Contexts(reportKeys));
            return loader.GetNextChunk(reportKeys.Length);
        }

        /// <summary>
        /// Report 900 as loaded, but at a version the server does not store.
        /// </summary>
        private static DataSetContainer Unstored()
        {
            DataSetContainer dsc = Load(900).List[0];
            // Only the loaded copy is changed; the server still stores version 1 alone.
            dsc.reportDetail.REPORT[0].VERSION = 5;
            return dsc;
        }

        /// <summary>
        /// Calls the steps in the order the distributers expect. It returns the count from
        /// Distribute, while audit results show only in Errors.
        /// </summary>
        private static int Run(DiagnosticReportDistributer distributer)
        {
            distributer.Init();
            distributer.Populate();
            distributer.PreDistributionAction();
            int count = distributer.Distribute();
            distributer.Audit();
            return count;
        }

        /// <summary>
        /// SendTo and Copies reappear in the expected job header and in distribution rows.
        /// </summary>
        private static DocumentDistributionDetails Details(bool approve, bool carbonCopy)
        {
            return new DocumentDistributionDetails { ChangeStatusToApproved = approve, PrintCarbonCopy = carbonCopy, SendTo = "Printer1", Copies = 2 };
        }

        /// <summary>
        /// Stores a copy of the first stored report under another key or version, with the
        /// columns given as name and value pairs changed.
        /// </summary>
        private static void Store(decimal reportKey, decimal version, params object[] pairs)
        {
            Edit<ReportDetail>(ds =>
            {
                // Starts from every column of the first stored row, so the columns that are not
                // overridden match the sample report.
                DataRow copy = ds.REPORT.NewRow();
                copy.ItemArray = ds.REPORT[0].ItemArray;
                copy["REPORT_KEY"] = reportKey;
                copy["VERSION"] = version;
                // Pairs must alternate name and value, so an odd count fails on the last index.
                for (int i = 0; i < pairs.Length; i += 2)
                {
                    copy[(string)pairs[i]] = pairs[i + 1];
                }
                // Adding a key and version that are already stored breaks the table's two-part
                // primary key.
                ds.REPORT.Rows.Add(copy);
            });
        }

        private static DataRow Stored(decimal reportKey, decimal version)
        {
            // Looks up by report key and version, and returns null when that pair is not stored.
            return ((ReportDetail)RISDataStore.getInstance().getLookupTable("ReportDetail")).REPORT.Rows.Find(new object[] { reportKey, version });
        }

        private static ReportDetail.REPORTRow Report(DataSetContainerList list, decimal reportKey)
        {
            // Reads the in-memory containers, so it sees changes made by Populate; Single throws
            // if the key is missing or repeated.
            return list.List.Select(dsc => dsc.reportDetail.REPORT[0]).Single(row => row.REPORT_KEY == reportKey);
        }

        private static DocumentArchive Archive()
        {
            // Read after Run, so it holds the archive rows written during distribution.
            return (DocumentArchive)RISDataStore.getInstance().getLookupTable("DocumentArchive");
        }

        private static string Job(string recipient)
        {
            // Expected spool text: printer and copies from Details, a blank line, then the sample
            // report text with this recipient on the copy line.
            return "Printer: Printer1\nCopies: 2\n\nDiagnostic report for Example\nMammography: no findings.\nPRELIMINARY REPORT\nCopy to: " + recipient + "\n";
        }
    }
}
