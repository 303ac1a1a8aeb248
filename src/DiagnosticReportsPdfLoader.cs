/*
 * Loads diagnostic reports from the data store as PDF, using the given report keys.
 */
using System.Collections.Generic;
using Velneto.RISr2.Datastore;
using Velneto.RISr2.Datastore.WebReference;

namespace Velneto.RISr2.DocumentDistribution
{
    public class DiagnosticReportsPdfLoader : DiagnosticReportsLoader
    {
        #region Methods (Protected)

        protected override ReportDetail GetReports(List<decimal> keys)
        {
            // The key list is copied into an array for the data store call.
            return RISDataStore.getInstance().getReportsAsPDF(keys.ToArray());
        }

        #endregion
    }
}
