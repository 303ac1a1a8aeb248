/*
 * Contract for a record source handed out in chunks of data set containers, with counts of total,
 * extracted and remaining records.
 */
using Velneto.RISr2.Datastore;
using Velneto.RISr2.Datastore.WebReference;

namespace Velneto.RISr2.DocumentDistribution
{
    public interface ILoader
    {
        DataSetContainerList GetNextChunk(int chunkSize);

        void Init(object dataSource);

        int GetTotalDataSourceRecordsNumber();

        int GetNumberOfRemainingRecords();


        int GetNumberOfExtractedRecords();
    }
}
