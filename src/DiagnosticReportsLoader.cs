/*
 * Loads reports in chunks from a list of context objects. Init reduces that list to its distinct
 * report keys and must run first, because the key list is null until then. Each GetNextChunk call
 * fetches up to chunkSize keys from the front of the list in one datastore request, makes one
 * container per returned row, and only then removes those keys. The three counters report progress
 * against the distinct key total fixed by Init.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using Velneto.RISr2.Datastore;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.Logging;
using Velneto.RISr2.UI.Main_Components.DataWindowViewers;

#endregion

namespace Velneto.RISr2.DocumentDistribution
{
    public class DiagnosticReportsLoader : ILoader
    {
        protected List<decimal> mDataSource = null;
        protected int totalRecordCount = 0;

        public void Init(object dataSource)
        {
            if (dataSource is List<RISContext>)
            {
                // Distinct keeps the first occurrence of each key in order, so contexts with keys
                // 7, 7 and 9 give two keys.
                mDataSource =
                    (from x in dataSource as List<RISContext> select x.ReportKey).Distinct().ToList();
                totalRecordCount = mDataSource.Count;
            }

            else
            {
                // Any other type of data source, including null, is rejected.
                throw new Exception("Illegal data source");
            }
        }

        public virtual DataSetContainerList GetNextChunk(int chunkSize)
        {
            Logger.Log(125260, "Diagnostic Reports Loader GetNextChunk start");

            DataSetContainerList dscl = null;
            List<DataSetContainer> tempList = null;

            int remainingRecords = GetNumberOfRemainingRecords();

            // A chunk size of 0, or an empty key list, sends an empty key array.
            int loopSize = chunkSize > remainingRecords ? remainingRecords : chunkSize;

            var tempPortion = new List<decimal>(loopSize);

            for (int i = 0; i < loopSize; i++)
            {
                tempPortion.Add(mDataSource[i]);
            }

            ReportDetail rd = GetReports(tempPortion);

            if (rd != null)
            {
                dscl = new DataSetContainerList();

                tempList = new List<DataSetContainer>(loopSize);

                // Containers are made per returned row, not per key: a key with no row yields
                // nothing, and the rows keep the order of the reply. ImportRow copies each row
                // into the container's own new table.
                foreach (ReportDetail.REPORTRow row in rd.REPORT.Rows)
                {
                    var dsc = new DataSetContainer();
                    dsc.reportDetail = new ReportDetail();
                    dsc.reportDetail.REPORT.ImportRow(row);
                    tempList.Add(dsc);
                }
            }
            else
            {
                // A chunk the service does not answer fails, and its keys stay for the next call.
                throw new Exception("Failed to load reports");
            }

            //cleanup
            mDataSource.RemoveRange(0, loopSize);
            // dscl is always set here, because the null case threw above.
            dscl.List = tempList.ToArray();

            Logger.Log(125260, "Diagnostic Reports Loader GetnextChunk finish");

            return dscl;
        }


        /// <summary>
        /// The total stays fixed after Init; the extracted count is that total minus the keys still
        /// waiting.
        /// </summary>
        public int GetTotalDataSourceRecordsNumber()
        {
            return totalRecordCount;
        }

        public int GetNumberOfRemainingRecords()
        {
            return mDataSource.Count;
        }

        public int GetNumberOfExtractedRecords()
        {
            return totalRecordCount - mDataSource.Count;
        }

        /// <summary>
        /// Virtual, so a subclass can replace the batch fetch while keeping the chunking.
        /// </summary>
        protected virtual ReportDetail GetReports(List<decimal> keys)
        {
            return RISDataStore.getInstance().getReportsByReportKey(keys.ToArray());
        }
    }
}
