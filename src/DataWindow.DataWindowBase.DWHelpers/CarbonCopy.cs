using System;
using System.Collections.Generic;
using System.Linq;
using Velneto.RISr2.Datastore.WebReference;

namespace Velneto.RISr2.DataWindow.DataWindowBase.DWHelpers
{
    /// <summary>
    /// The carbon copy recipients of a report and their addresses.
    /// </summary>
    public class CarbonCopy
    {
        private List<KeyValuePair<decimal, decimal>> mAddressKeys = new List<KeyValuePair<decimal, decimal>>();

        /// <summary>
        /// Editing recipients belongs to the desktop screens; this library only reads them, so
        /// the flag changes nothing here.
        /// </summary>
        public CarbonCopy(bool editable)
        {
        }

        /// <summary>
        /// Reads the report's recipients from the server as (address key, resource id) pairs.
        /// </summary>
        public void SetCCAddressKeysByReportKey(decimal reportKey)
        {
            ReportDetail report = RISDataStore.getInstance().getReportsByReportKey(new decimal[] { reportKey });
            mAddressKeys = report.REPORT_CC.Rows.Cast<ReportDetail.REPORT_CCRow>()
                .Select(cc => new KeyValuePair<decimal, decimal>(cc.ADDRESS_KEY, cc.RESOURCE_ID)).ToList();
        }

        public List<KeyValuePair<decimal, decimal>> GetCCAddressKeys()
        {
            return mAddressKeys;
        }

        /// <summary>
        /// The recipient's name and address text on separate lines; empty for an unknown address.
        /// </summary>
        public string GetAddress(decimal addressKey, decimal resourceId)
        {
            Address lookup = new Address();
            lookup = (Address)RISDataStore.getInstance().getLookupTable(lookup.DataSetName);
            Address.ADDRESSRow row = lookup.ADDRESS.FindByADDRESS_KEY(addressKey);
            return row == null ? string.Empty : row.NAME + Environment.NewLine + row.ADDRESS_TEXT;
        }
    }
}
