// Stand-in for the RIS application server's web reference: the data classes that travel
// between the library and the server.
using System.Collections;
using System.Data;

namespace Velneto.RISr2.Datastore.WebReference
{
    /// <summary>
    /// All data of one order, patient or report, one data set per field; unused sets stay null.
    /// </summary>
    public class DataSetContainer
    {
        public ReportDetail reportDetail;
        public PPSDetail ppsDetail;
        public DataSet dictationDetail;
        public FindingDetail findingDetail;
        public DataSet messageDetail;
        public OrderDetail orderDetail;
        public DataSet orderRulesDetail;
        public DataSet pathologyDetail;
        public PatientDetail patientDetail;
        public DataSet patientFolderDetail;
        public DataSet scanDocumentDetail;
        public DataSet scanDocumentList;
        public SPSDetail spsDetail;
        public DataSet visitDetail;

        public ArrayList toDataSetArrayList()
        {
            return new ArrayList
            {
                reportDetail, ppsDetail, dictationDetail, findingDetail, messageDetail, orderDetail, orderRulesDetail,
                pathologyDetail, patientDetail, patientFolderDetail, scanDocumentDetail, scanDocumentList, spsDetail, visitDetail
            };
        }
    }

    public class DataSetContainerList
    {
        public DataSetContainer[] List;
    }

    /// <summary>
    /// How reports are to be distributed: the printer or recipient, the number of copies, and
    /// whether they are approved on the way and carbon copies are printed.
    /// </summary>
    public class DocumentDistributionDetails
    {
        public bool ChangeStatusToApproved { get; set; }
        public bool PrintCarbonCopy { get; set; }
        public string SendTo { get; set; }
        public int Copies { get; set; }
    }

    public class decimalDecimalKeyValuePair
    {
        public decimal Key;
        public decimal Value;
    }

    public class AutoTextDetails
    {
        public byte[] Doc { get; set; }
        public string Map { get; set; }
    }
}
