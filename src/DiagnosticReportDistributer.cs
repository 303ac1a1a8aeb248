/*
 * Distributes a batch of reports held in a DataSetContainerList and keeps one error string per
 * container in an array that runs in parallel to the list. Init must run first: it creates that
 * array and flags containers that have no report, or that are not finalized when approval is
 * requested. Populate finalizes the still-unflagged XML.1 reports, either one at a time or in
 * parallel. PreDistributionAction approves the unflagged reports. Subclasses implement Distribute
 * and Audit, which act only on entries whose error slot is empty. GetErrorSummary turns every
 * non-empty slot into one text line.
 */
#region Namespaces

using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Velneto.RISr2.Datastore;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.r2Common.Reporting;
using Velneto.RISr2.Logging;
using StringBuilder = System.Text.StringBuilder;

#endregion

namespace Velneto.RISr2.DocumentDistribution
{
    public abstract class DiagnosticReportDistributer
    {
        protected const string ERR_NO_REPORT = "Not containing a report";
        protected const string ERR_REPORT_NOT_FINALIZED = "Report is not finalized";
        protected const string ERR_FINALIZATION_FAILED = "Report finalization has failed";

        protected int mMaxThreads;
        /// <summary>
        /// One slot per index of dscList.List. Null or empty means the container is still eligible;
        /// any text makes every later step skip it.
        /// </summary>
        protected string[] mErrors;
        public abstract int Distribute();
        public abstract void Audit();

        public string[] Errors
        {
            get
            {
                return mErrors;
            }
        }

        public bool HasErrors
        {
            get
            {
                // Needs Init to have run, because mErrors is null before that and Any would throw.
                return mErrors.Any(x => !string.IsNullOrEmpty(x));
            }
        }

        protected DocumentDistributionDetails mDocumentDistributionDetails = null;
        protected DataSetContainerList dscList = null;

        public DiagnosticReportDistributer(DocumentDistributionDetails documentDistributionDetails,
            DataSetContainerList dscl, int maxThreads)
        {
            dscList = dscl;
            mDocumentDistributionDetails = documentDistributionDetails;
            mMaxThreads = maxThreads;
        }

        public virtual void Init()
        {
            if (dscList == null) throw new NullReferenceException("DSC List is NULL");

            // Allocating here drops the errors of any earlier run and keeps the slot indexes
            // aligned with dscList.List.
            mErrors = new string[dscList.List.Length];

            for (int i = 0; i < dscList.List.Length; i++)
            {
                DataSetContainer dsc = dscList.List[i];
                // A null container, missing detail or empty REPORT table is flagged first; the
                // else-if keeps each container to a single message.
                if (dsc == null || dsc.reportDetail == null || dsc.reportDetail.REPORT.Count == 0)
                {
                    mErrors[i] = ERR_NO_REPORT;
                }
                else if (mDocumentDistributionDetails.ChangeStatusToApproved &&
                         !FinalizationHelper.IsDocumentFinalized(dsc.reportDetail))
                {
                    // Checked only when approval is requested. A report flagged here is skipped by
                    // Populate, so Populate finalizes only reports that carry no flag.
                    mErrors[i] = ERR_REPORT_NOT_FINALIZED;
                }
            }
        }

        public void Populate()
        {
            // A value of 0 or 1 runs sequentially; any other value goes to Parallel.For. For
            // example, 4 allows up to four finalizations at once, and -1 means no limit.
            if (mMaxThreads != 1 && mMaxThreads != 0)
            {
                var options = new ParallelOptions();
                options.MaxDegreeOfParallelism = mMaxThreads;

                // Each iteration writes only its own mErrors slot, so iterations never write the
                // same array element.
                Parallel.For(0, dscList.List.Length, options, i =>
                {
                    FinalizeReport(i);
                });
            }
            else
            {
                for (int i = 0; i < dscList.List.Length; i++)
                {
                     FinalizeReport(i);
                }
            }
        }

        private void FinalizeReport(int index)
        {
            // Entries already flagged by Init, or by an earlier pass, are left alone.
            if (string.IsNullOrEmpty(mErrors[index]))
            {
                var dsc = dscList.List[index];
                if (dsc != null && dsc.reportDetail != null && dsc.reportDetail.REPORT.Count > 0)
                {
                    // Only the XML.1 format is finalized. Other formats pass through with no
                    // change and no error.
                    if (dsc.reportDetail.REPORT[0].FORMAT == "XML.1")
                    {
                        string message = string.Format("Starting finalizing report: {0}",
                            dsc.reportDetail.REPORT[0].REPORT_KEY);
                        Logger.Log(125260, message);

                        // An already finalized report is only logged and is not finalized again.
                        if (!FinalizationHelper.IsDocumentFinalized(dsc.reportDetail))
                        {
                            try
                            {
                                IDocumentFinalizer finalizer =
                                    new r2AsposeProxy.AsposeFinalizer(dsc, false, false);
                                finalizer.FinalizeReport();
                            }
                            catch (Exception ex)
                            {
                                // The message joins the fixed text with the full exception text,
                                // so GetErrorSummary shows the stack trace as well.
                                mErrors[index] = string.Format("{0}{1}{2}", ERR_FINALIZATION_FAILED,
                                    Environment.NewLine, ex.ToString());
                            }
                        }
                       
                      
                        message = string.Format("Finished finalizing report: {0}",
                            dsc.reportDetail.REPORT[0].REPORT_KEY);
                        Logger.Log(125260, message);
                    }
                }
                else
                {
                    // Repeats the Init check, so an entry without a report cannot reach
                    // distribution unflagged.
                    mErrors[index] = ERR_NO_REPORT;
                }
            }
        }

        public void PreDistributionAction()
        {
            if (mDocumentDistributionDetails.ChangeStatusToApproved)
            {
                // Reads REPORT[0] of each unflagged entry. This relies on the earlier steps having
                // flagged every null or empty container.
                var subArrayReportKey = (from i in Enumerable.Range(0, dscList.List.Length)
                                          where string.IsNullOrEmpty(mErrors[i])
                                          select dscList.List[i].reportDetail.REPORT[0].REPORT_KEY).ToArray();

                if (subArrayReportKey.Length > 0)
                {
                    var stringRepresentation = string.Join(",", subArrayReportKey.Select(x => x.ToString()).ToArray());
                    var message = string.Format("Changing status to approved to reports: {0}",
                        stringRepresentation);
                    Logger.Log(125260, message);

                    // A single call approves all the keys; its outcome does not change mErrors.
                    RISDataStore.getInstance().reportApprovedByReportKeys(subArrayReportKey);

                    message = string.Format("Finished changing status to approved to reports: {0}",
                        stringRepresentation);
                    Logger.Log(125260, message);
                }
                else
                {
                    // Reached when every entry is flagged, so nothing gets approved.
                    Logger.Log(125260, "No candidates left for PreDistributionAction");
                }
                

                
            }
        }

        public string GetErrorSummary()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < mErrors.Length; i++)
            {
                if (!string.IsNullOrEmpty(mErrors[i]))
                {
                    string reportLabel;
                    if (dscList.List[i] == null ||dscList.List[i].reportDetail == null||dscList.List[i].reportDetail.REPORT.Count == 0)
                    {
                        // With no report row there is nothing to name the entry by, so its list
                        // index is used instead, e.g. "Index #3: Not containing a report".
                        reportLabel = "Index #" + i;
                    }
                    else
                    {
                        // For example: "ReportKey 12, Version 3: Report is not finalized".
                        reportLabel = string.Format("ReportKey {0}, Version {1}", dscList.List[i].reportDetail.REPORT[0].REPORT_KEY, dscList.List[i].reportDetail.REPORT[0].VERSION);
                    }
                    sb.Append(string.Format("{0}: {1}{2}",reportLabel, mErrors[i], Environment.NewLine));
                }
            }
            // Returns an empty string when no slot holds an error.
            return sb.ToString();
        }
    }
}
