/*
 * Sends all unflagged containers to the datastore in one call, either as a task-queue job when a
 * queue key is given or as a manual distribution. The reply is read as a count of successes. Audit
 * does nothing here.
 */
#region Namespaces

using System;
using System.Linq;
using Velneto.RISr2.Datastore;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.Logging;

#endregion

namespace Velneto.RISr2.DocumentDistribution
{
    public class DiagnosticReportServerDistributer : DiagnosticReportDistributer
    {
        /// <summary>
        /// Null selects manual distribution; any value routes the batch through the task queue with
        /// that key.
        /// </summary>
        protected decimal? mTaskQueueKey;

        public DiagnosticReportServerDistributer(DocumentDistributionDetails distributionDetails,
            DataSetContainerList dscl, int maxThreads, decimal? taskQueueKey = null)
            : base(
            distributionDetails, dscl, maxThreads)
        {
            mTaskQueueKey = taskQueueKey;
        }

        /// <summary>
        /// Distribute treats the returned number as how many containers succeeded.
        /// </summary>
        public virtual int CallWebServer(DataSetContainer[] arrDSCs)
        {
            int res;
            if (mTaskQueueKey != null)
            {
                res = RISDataStore.getInstance().DistributeReportsByAppServer(arrDSCs, mDocumentDistributionDetails,mTaskQueueKey.Value);
            }
            else
            {
                res = RISDataStore.getInstance().ManuallyDistributeReports(arrDSCs, mDocumentDistributionDetails);
            }
            return res;
        }

        public override int Distribute()
        {
            Logger.Log(125260, "Starting Server Distribute");

            int numOfSucceededDistributions = 0;

            var subArrayIndex = Enumerable.Range(0, dscList.List.Length).Where(i => string.IsNullOrEmpty(mErrors[i])).ToArray();
            if (subArrayIndex.Length > 0)
            {
                var subArray = subArrayIndex.Select(i => dscList.List[i]).ToArray();
                numOfSucceededDistributions = CallWebServer(subArray);
                // The count is taken as the number of leading items that succeeded: with 5
                // submitted and 3 returned, the entries at subArrayIndex[3] and [4] are flagged. A
                // negative reply, or one at least as large as the batch, flags nothing and is
                // returned unchanged.
                if (numOfSucceededDistributions >= 0 && numOfSucceededDistributions < subArrayIndex.Length)
                {
                    // means that for some reason not all were distributed
                    for (var i = numOfSucceededDistributions; i < subArrayIndex.Length; i++)
                    {
                        mErrors[subArrayIndex[i]] = "Server distribution failed";
                    }
                }
                Logger.Log(125260, "Finished Server Distribute");
            }
            else
            {
                // With every entry flagged nothing is sent and 0 is returned.
                Logger.Log(125260, "No non-failed DSCs to distribute");
            }
            

            return numOfSucceededDistributions;
        }

        public override void Audit()
        {
            //do nothing
        }
    }
}
