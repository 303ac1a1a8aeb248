/*
 * Loads report chunks the same way as the base loader, but fetches each key's version history with
 * a separate datastore call and wraps every non-null result in its own container. Keys are
 * consumed from the front of the inherited key list only after the whole chunk has loaded.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using Velneto.RISr2.Datastore;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.Logging;

#endregion

namespace Velneto.RISr2.DocumentDistribution
{
    public class DiagnosticReportHistoryLoader : DiagnosticReportsLoader
    {
        public override DataSetContainerList GetNextChunk(int chunkSize)
        {
            Logger.Log(125260, "History Loader GetNextChunk start");

            var dscl = new DataSetContainerList();

            int remainingRecords = GetNumberOfRemainingRecords();
            // The chunk size is capped at what remains: a chunk of 50 with 12 keys left loads 12.
            int loopSize = chunkSize > remainingRecords ? remainingRecords : chunkSize;
            var tempList = new List<DataSetContainer>(loopSize);

            for (int i = 0; i < loopSize; i++)
            {
                ReportDetail rd = null;
                try
                {
                    // If this throws, the error is logged and rethrown before RemoveRange runs, so
                    // the keys of this chunk stay in the list.
                    rd=RISDataStore.getInstance().getReportVersionHistory(mDataSource[i]);
                }
                catch (Exception e)
                {
                    string message = string.Format("Failed to load version history of reportkey:{0}, due to the following exception {1}",mDataSource[i], e.ToString());
                    Logger.Log(125263, message);
                    throw;
                }
                

                // A null history is dropped, so a chunk can hold fewer containers than the keys it
                // consumes. Each container keeps the whole ReportDetail, whatever number of REPORT
                // rows it holds.
                if (rd != null)
                {
                    var dsc = new DataSetContainer();
                    dsc.reportDetail = rd;
                    tempList.Add(dsc);
                }
            }

            //cleanup
            mDataSource.RemoveRange(0, loopSize);
            // An empty loop yields an empty array, not a null one.
            dscl.List = tempList.ToArray();

            Logger.Log(125260, "History Loader GetNextChunk finish");

            return dscl;
        }
    }
}
