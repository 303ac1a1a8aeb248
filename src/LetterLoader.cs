/*
 * Feeds letter distribution in chunks. Init takes a list of RISContext entries and starts a
 * background task that prefetches data set containers for the front of that list into a buffer.
 * GetNextChunk tops up the buffer, hands out the requested number from its front and starts
 * another prefetch, so the next call usually finds data ready. Fetched contexts are removed from
 * the list, so list count plus buffer count is what remains to hand out. The filling in
 * loadNextChunk is guarded by a lock on the buffer.
 */
using System;
using System.Collections.Generic;
using Velneto.RISr2.Configuration;
using Velneto.RISr2.Datastore;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.Logging;
using Velneto.RISr2.r2Common.Utils;
using Velneto.RISr2.UI.Main_Components.DataWindowViewers;
using System.Threading.Tasks;

namespace Velneto.RISr2.DocumentDistribution
{
    public class LetterLoader : ILoader
    {
        private List<RISContext> dataSource = null;
        private List<DataSetContainer> buffer = null;
        private int totalRecordCount = 0;

        /// <summary>
        /// Must run before the other methods; any data source other than a List&lt;RISContext&gt;
        /// throws, and the total count is fixed here.
        /// </summary>
        public void Init(object dataSource)
        {
            if (dataSource is List<RISContext>)
            {
                this.dataSource = (List<RISContext>)dataSource;
                totalRecordCount = this.dataSource.Count;
                buffer = new List<DataSetContainer>();

                Task new_task = new Task(() =>
                {
                    loadNextChunk(GUIConfiguration.getInstance().BulkDistributeChunkSize);
                });
                new_task.Start();
            }
            else { throw new Exception("Illegal data source for LetterLoader"); }
        }

        public DataSetContainerList GetNextChunk(int chunkSize)
        {
            if (dataSource == null)
            {
                throw new Exception("data source was not properly initialized");
            }

            // Loads synchronously first; when the buffer is short, this waits on the buffer lock
            // while a prefetch is filling.
            loadNextChunk(chunkSize);

            DataSetContainerList containerList = new DataSetContainerList();
            // Example: a request for 10 with 25 buffered returns the first 10 and keeps 15. Once
            // the source list is empty, whatever remains is returned, possibly fewer; in the
            // remaining case the returned list gets no List.
            if (buffer.Count >= chunkSize)
            {
                containerList.List = buffer.GetRange(0, chunkSize).ToArray();
                buffer.RemoveRange(0, chunkSize);
            }                        
            else if (dataSource.Count == 0)
            {
                containerList.List = new DataSetContainer[buffer.Count];
                buffer.CopyTo(containerList.List);
                buffer.Clear();
            }

            Task new_task = new Task(() =>
            {
                loadNextChunk(GUIConfiguration.getInstance().BulkDistributeChunkSize);
            });
            new_task.Start();

            return containerList;
        }

        public int GetTotalDataSourceRecordsNumber()
        {
            return totalRecordCount;
        }

        public int GetNumberOfRemainingRecords()
        {            
            // Counts the contexts not yet fetched plus the containers fetched but not yet handed
            // out.
            return dataSource.Count + buffer.Count;            
        }

        public int GetNumberOfExtractedRecords()
        {
            // Example: 100 records at Init, with 40 still in the source and 10 buffered, gives 50
            // extracted.
            return GetTotalDataSourceRecordsNumber() - GetNumberOfRemainingRecords();
        }

        /// <summary>
        /// Called after each fetch with the fetched containers and the whole remaining context
        /// list, before the fetched contexts are removed; it does nothing here, so a subclass can
        /// override it to copy values.
        /// </summary>
        public virtual void AddValuesFromRISContext(DataSetContainerList containerList, List<RISContext> contextList)
        {
        }

        private void loadNextChunk(int chunkSize)
        {
            try
            {
                // The target buffer size is the larger of the request and the configured chunk
                // size. Example: configured 50, request 30 and 20 buffered gives a target of 50
                // and a fetch of up to 30 contexts.
                int size = chunkSize > GUIConfiguration.getInstance().BulkDistributeChunkSize ? chunkSize : GUIConfiguration.getInstance().BulkDistributeChunkSize;
                if (buffer.Count < size && dataSource.Count > 0)
                {
                    lock (buffer)
                    {
                        // Rechecked inside the lock, because another load may have filled the
                        // buffer while this one waited.
                        if (buffer.Count < size && dataSource.Count > 0)
                        {
                            int count = size - buffer.Count;
                            List<decimal> orderKeys = new List<decimal>();
                            List<decimal> requestedProcIDs = new List<decimal>();
                            List<decimal> reportKeys = new List<decimal>();
                            int i;
                            // i counts every context examined, null ones included, and the later
                            // RemoveRange removes that many from the front.
                            for (i = 0; i < count && i < dataSource.Count; i++)
                            {
                                RISContext context = dataSource[i];
                                if (context != null)
                                {
                                    // A nonzero ReportKey sends the context's PPSKEY to
                                    // reportKeys; otherwise OrderID is used when RequestedProcID
                                    // is zero, and RequestedProcID when it is not.
                                    if (context.ReportKey != 0)
                                        reportKeys.Add(context.PPSKEY);
                                    else
                                    {
                                        if (context.RequestedProcID == 0)
                                            orderKeys.Add(context.OrderID);
                                        else
                                            requestedProcIDs.Add(context.RequestedProcID);
                                    }

                                }
                            }

                            DataSetContainerList containerList = RISDataStore.getInstance().getDSCsByKeysForLetterDistribution(orderKeys.ToArray(), requestedProcIDs.ToArray(), reportKeys.ToArray());

                            AddValuesFromRISContext(containerList, dataSource);

                            // Contexts leave the source only after their containers are in the
                            // buffer, and only when at least one key was collected.
                            if (orderKeys.Count + requestedProcIDs.Count + reportKeys.Count > 0)
                            {
                                buffer.AddRange(containerList.List);
                                dataSource.RemoveRange(0, i);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed; a failed fetch leaves the list and the
                // buffer as they were, so a later call tries again.
                Logger.Log(124666, "loadNextChunk Exception: " + ex.ToString());
            }

        }
    }
}
