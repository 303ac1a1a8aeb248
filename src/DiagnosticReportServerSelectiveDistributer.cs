/*
 * Hands selective carbon-copy distribution of a diagnostic report to the server. The constructor
 * converts the address/resource pairs into the web-reference pair type, and CallWebServer sends
 * them to the data store's DistributeSelectedCarbonCopies along with the distribution details.
 */
using Velneto.RISr2.Datastore;
using Velneto.RISr2.Datastore.WebReference;
using System.Collections.Generic;

namespace Velneto.RISr2.DocumentDistribution
{
    public class DiagnosticReportServerSelectiveDistributer : DiagnosticReportServerDistributer
    {
        #region Attributes (Protected)

        protected decimalDecimalKeyValuePair[] mArrCCsAddrResId;

        #endregion

        #region Constructors (Public)

		public DiagnosticReportServerSelectiveDistributer(DocumentDistributionDetails distributionDetails, DataSetContainerList dscl, KeyValuePair<decimal, decimal>[] arrAddrResId)
			: base(distributionDetails, dscl, 1, null)
		{
			// A null arrAddrResId throws here. The copy keeps the same order and length as the
			// input.
			mArrCCsAddrResId = new decimalDecimalKeyValuePair[arrAddrResId.Length];
			for (int index = 0; index < arrAddrResId.Length; ++index)
			{
				mArrCCsAddrResId[index] = new decimalDecimalKeyValuePair()
				{
					Key = arrAddrResId[index].Key,
					Value = arrAddrResId[index].Value
				};
			}
		}
        #endregion

        #region Methods (Public)

        public override int CallWebServer(DataSetContainer[] arrDSCs)
        {
            // Only the first container is sent, and an empty array throws. The data store's
            // integer result is returned unchanged.
            return RISDataStore.getInstance().DistributeSelectedCarbonCopies(arrDSCs[0], this.mDocumentDistributionDetails, this.mArrCCsAddrResId);
        }

        #endregion
    }
}
