// Stand-in for the RIS application server. It does the server's work on a database of XML
// files, one per DataSet name, in the folder of setting RISServerDataPath (default RISServer
// in the application folder). Every call reads the files; calls that change data write back.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using Stubs.Documents;

namespace Velneto.RISr2.Datastore.WebReference
{
    /// <summary>
    /// Every query goes through one shared ServiceWse from RISDataStore.getInstance and reloads the
    /// typed DataSets it needs from the XML file named after each set, starting from an empty set
    /// when that file does not exist. Reads copy matching rows into new sets, keyed by order, PPS
    /// or report key. Unless version history is asked for, only the highest VERSION of each
    /// REPORT_KEY is returned. Writes load, change and save a whole file inside one lock.
    /// Distributions are built in a fresh DocumentArchive and passed to PostDocumentTransaction,
    /// which renumbers the archive rows after the largest stored key and points their distribution
    /// rows at the new keys.
    /// </summary>
    public static class RISDataStore
    {
        private static readonly ServiceWse mInstance = new ServiceWse();

        public static ServiceWse getInstance()
        {
            return mInstance;
        }
    }

    public class ServiceWse
    {
        private readonly object mLock = new object();

        public ServiceWse()
        {
            DataPath = ConfigurationManager.AppSettings["RISServerDataPath"] ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RISServer");
        }

        /// <summary>
        /// Folder of the XML files.
        /// </summary>
        public string DataPath { get; set; }

        public DataSet getLookupTable(string dataSetName)
        {
            return Load((DataSet)Activator.CreateInstance(GetType().Assembly.GetType(GetType().Namespace + "." + dataSetName, true)));
        }

        public AutoTextDetails[] getAutoTextByAutoTextKeys(decimal[] autoTextKeys)
        {
            AutoText autoText = Load(new AutoText());
            return autoTextKeys.Select(key => autoText.AUTO_TEXT.FindByAUTO_TEXT_KEY(key)).Where(row => row != null)
                .Select(row => new AutoTextDetails { Doc = row.DOC, Map = row.MAP }).ToArray();
        }

        /// <summary>
        /// Stores the posted archive rows under real keys, following the stored ones.
        /// </summary>
        public void PostDocumentTransaction(DocumentArchive documentArchive)
        {
            lock (mLock)
            {
                DocumentArchive stored = Load(new DocumentArchive());
                decimal next = stored.DOCUMENT_ARCHIVE.Rows.Cast<DataRow>().Select(row => (decimal)row["DOCUMENT_ARCHIVE_KEY"]).DefaultIfEmpty(0).Max() + 1;
                Dictionary<decimal, decimal> keys = new Dictionary<decimal, decimal>();
                foreach (DocumentArchive.DOCUMENT_ARCHIVERow row in documentArchive.DOCUMENT_ARCHIVE)
                {
                    keys[row.DOCUMENT_ARCHIVE_KEY] = next;
                    stored.DOCUMENT_ARCHIVE.ImportRow(row);
                    stored.DOCUMENT_ARCHIVE[stored.DOCUMENT_ARCHIVE.Count - 1].DOCUMENT_ARCHIVE_KEY = next++;
                }
                foreach (DocumentArchive.DOC_ARCHIVE_DISTRIBUTIONRow row in documentArchive.DOC_ARCHIVE_DISTRIBUTION)
                {
                    stored.DOC_ARCHIVE_DISTRIBUTION.ImportRow(row);
                    stored.DOC_ARCHIVE_DISTRIBUTION[stored.DOC_ARCHIVE_DISTRIBUTION.Count - 1].DOCUMENT_ARCHIVE_KEY = keys[row.DOCUMENT_ARCHIVE_KEY];
                }
                Save(stored);
            }
        }

        /// <summary>
        /// One container per order key, per requested procedure id (holding only that procedure)
        /// and per PPS key (holding only that PPS's reports). Unknown keys are skipped.
        /// </summary>
        public DataSetContainerList getDSCsByKeysForLetterDistribution(decimal[] orderKeys, decimal[] requestedProcIds, decimal[] reportKeys)
        {
            OrderDetail orders = Load(new OrderDetail());
            List<DataSetContainer> list = orderKeys.Where(key => orders.ORDERS.Rows.Find(key) != null).Select(Container).ToList();
            SPSDetail sps = Load(new SPSDetail());
            foreach (decimal id in requestedProcIds)
            {
                DataRow procedure = sps.REQUESTED_PROCEDURE.Rows.Cast<DataRow>().FirstOrDefault(row => (decimal)row["REQUESTED_PROCEDURE_ID"] == id);
                if (procedure != null)
                {
                    DataSetContainer dsc = Container((decimal)procedure["ORDER_KEY"]);
                    foreach (SPSDetail.REQUESTED_PROCEDURERow row in dsc.spsDetail.REQUESTED_PROCEDURE.Select())
                    {
                        if (row.REQUESTED_PROCEDURE_ID != id) row.Delete();
                    }
                    dsc.spsDetail.AcceptChanges();
                    list.Add(dsc);
                }
            }
            list.AddRange(reportKeys.Select(ByPps).Where(dsc => dsc != null));
            return new DataSetContainerList { List = list.ToArray() };
        }

        public DataSetContainer getReport(decimal ppsKey)
        {
            return ByPps(ppsKey) ?? new DataSetContainer { reportDetail = new ReportDetail() };
        }

        /// <summary>
        /// The current version of each report.
        /// </summary>
        public ReportDetail getReportsByReportKey(decimal[] reportKeys)
        {
            return Reports(row => reportKeys.Contains(row.REPORT_KEY), true);
        }

        /// <summary>
        /// Every stored version of the report, or null when it has none.
        /// </summary>
        public ReportDetail getReportVersionHistory(decimal reportKey)
        {
            ReportDetail history = Reports(row => row.REPORT_KEY == reportKey, false);
            return history.REPORT.Count == 0 ? null : history;
        }

        /// <summary>
        /// The current versions, with DOCUMENT holding a one-page PDF of the report's text.
        /// </summary>
        public ReportDetail getReportsAsPDF(decimal[] reportKeys)
        {
            ReportDetail reports = getReportsByReportKey(reportKeys);
            foreach (ReportDetail.REPORTRow row in reports.REPORT)
            {
                string text = !row.IsDOCUMENT_TEXTNull() ? row.DOCUMENT_TEXT : row.IsNull("DOCUMENT") ? "" : new PlainDocument(row.DOCUMENT).PlainText;
                row.DOCUMENT = PdfWriter.OnePage(text);
                row.FORMAT = "PDF";
            }
            return reports;
        }

        public void reportApprovedByReportKeys(decimal[] reportKeys)
        {
            lock (mLock)
            {
                ReportDetail stored = Load(new ReportDetail());
                foreach (ReportDetail.REPORTRow row in CurrentVersions(stored).Where(row => reportKeys.Contains(row.REPORT_KEY)))
                {
                    row["STATUS"] = "APPROVED";
                }
                Save(stored);
            }
        }

        /// <summary>
        /// Flags each given version as distributed; false where that version is not stored.
        /// </summary>
        public bool[] SetReportsVersionDistributed(decimal[] reportKeys, decimal[] versions, DocumentDistributionDetails details)
        {
            lock (mLock)
            {
                ReportDetail stored = Load(new ReportDetail());
                bool[] result = new bool[reportKeys.Length];
                for (int i = 0; i < reportKeys.Length; i++)
                {
                    DataRow row = stored.REPORT.Rows.Find(new object[] { reportKeys[i], versions[i] });
                    if (row != null)
                    {
                        row["DISTRIBUTED"] = "Y";
                        result[i] = true;
                    }
                }
                Save(stored);
                return result;
            }
        }

        public int ManuallyDistributeReports(DataSetContainer[] dscs, DocumentDistributionDetails details)
        {
            return Distribute(dscs, details, null);
        }

        public int DistributeReportsByAppServer(DataSetContainer[] dscs, DocumentDistributionDetails details, decimal taskQueueKey)
        {
            return Distribute(dscs, details, taskQueueKey);
        }

        /// <summary>
        /// Records one distribution per chosen carbon copy whose address is known; returns how
        /// many were recorded.
        /// </summary>
        public int DistributeSelectedCarbonCopies(DataSetContainer dsc, DocumentDistributionDetails details, decimalDecimalKeyValuePair[] ccAddrResIds)
        {
            Address addresses = Load(new Address());
            DocumentArchive archive = new DocumentArchive();
            int done = 0;
            foreach (decimalDecimalKeyValuePair cc in ccAddrResIds)
            {
                Address.ADDRESSRow address = addresses.ADDRESS.FindByADDRESS_KEY(cc.Key);
                if (address != null)
                {
                    DataRow row = AddDistribution(archive, dsc.reportDetail.REPORT[0], address.NAME, details.Copies, null);
                    row["ADDRESS_KEY"] = cc.Key;
                    row["RESOURCE_ID"] = cc.Value;
                    done++;
                }
            }
            PostDocumentTransaction(archive);
            return done;
        }

        /// <summary>
        /// Records one distribution per container whose report version is stored; returns how
        /// many were recorded.
        /// </summary>
        private int Distribute(DataSetContainer[] dscs, DocumentDistributionDetails details, decimal? taskQueueKey)
        {
            ReportDetail stored = Load(new ReportDetail());
            DocumentArchive archive = new DocumentArchive();
            int done = 0;
            foreach (DataSetContainer dsc in dscs)
            {
                if (dsc != null && dsc.reportDetail != null && dsc.reportDetail.REPORT.Count > 0 &&
                    stored.REPORT.Rows.Find(new object[] { dsc.reportDetail.REPORT[0].REPORT_KEY, dsc.reportDetail.REPORT[0].VERSION }) != null)
                {
                    AddDistribution(archive, dsc.reportDetail.REPORT[0], details.SendTo, details.Copies, taskQueueKey);
                    done++;
                }
            }
            PostDocumentTransaction(archive);
            return done;
        }

        private static DataRow AddDistribution(DocumentArchive archive, ReportDetail.REPORTRow report, string sendTo, int copies, decimal? taskQueueKey)
        {
            DocumentArchive.DOCUMENT_ARCHIVERow archiveRow = archive.DOCUMENT_ARCHIVE.NewDOCUMENT_ARCHIVERow();
            archiveRow.CREATION_DATE = DateTime.Now;
            archiveRow["REPORT_KEY"] = report.REPORT_KEY;
            archiveRow["VERSION"] = report.VERSION;
            archiveRow["TASK_QUEUE_KEY"] = (object)taskQueueKey ?? DBNull.Value;
            archive.DOCUMENT_ARCHIVE.AddDOCUMENT_ARCHIVERow(archiveRow);
            DocumentArchive.DOC_ARCHIVE_DISTRIBUTIONRow row = archive.DOC_ARCHIVE_DISTRIBUTION.NewDOC_ARCHIVE_DISTRIBUTIONRow();
            row.DOCUMENT_ARCHIVE_KEY = archiveRow.DOCUMENT_ARCHIVE_KEY;
            row.SENT_TO = sendTo;
            row.COPIES = copies;
            archive.DOC_ARCHIVE_DISTRIBUTION.AddDOC_ARCHIVE_DISTRIBUTIONRow(row);
            return row;
        }

        private DataSetContainer ByPps(decimal ppsKey)
        {
            DataRow pps = Load(new PPSDetail()).PPS.Rows.Find(ppsKey);
            if (pps == null) return null;
            DataSetContainer dsc = Container((decimal)pps["ORDER_KEY"]);
            dsc.reportDetail = Reports(row => (decimal)row["PPS_KEY"] == ppsKey, true);
            return dsc;
        }

        /// <summary>
        /// The data of one order: its clinical rows, its current reports and its patient.
        /// </summary>
        private DataSetContainer Container(decimal orderKey)
        {
            DataSetContainer dsc = new DataSetContainer();
            dsc.orderDetail = Pick(Load(new OrderDetail()), "ORDER_KEY", orderKey);
            dsc.ppsDetail = Pick(Load(new PPSDetail()), "ORDER_KEY", orderKey);
            dsc.spsDetail = Pick(Load(new SPSDetail()), "ORDER_KEY", orderKey);
            dsc.findingDetail = Pick(Load(new FindingDetail()), "ORDER_KEY", orderKey);
            dsc.reportDetail = Reports(row => (decimal)row["ORDER_KEY"] == orderKey, true);
            decimal[] persons = dsc.orderDetail.ORDERS.Rows.Cast<DataRow>().Select(row => (decimal)row["PERSON_KEY"]).ToArray();
            dsc.patientDetail = Pick(Load(new PatientDetail()), "PERSON_KEY", persons);
            return dsc;
        }

        private ReportDetail Reports(Func<ReportDetail.REPORTRow, bool> pick, bool currentOnly)
        {
            ReportDetail stored = Load(new ReportDetail());
            ReportDetail result = new ReportDetail();
            IEnumerable<ReportDetail.REPORTRow> rows = currentOnly ? CurrentVersions(stored) : stored.REPORT.Rows.Cast<ReportDetail.REPORTRow>();
            foreach (ReportDetail.REPORTRow row in rows.Where(pick))
            {
                result.REPORT.ImportRow(row);
            }
            List<decimal> keys = result.REPORT.Rows.Cast<ReportDetail.REPORTRow>().Select(row => row.REPORT_KEY).ToList();
            foreach (DataRow cc in stored.REPORT_CC.Rows.Cast<DataRow>().Where(cc => keys.Contains((decimal)cc["REPORT_KEY"])))
            {
                result.REPORT_CC.ImportRow(cc);
            }
            return result;
        }

        private static IEnumerable<ReportDetail.REPORTRow> CurrentVersions(ReportDetail reports)
        {
            return reports.REPORT.Rows.Cast<ReportDetail.REPORTRow>().GroupBy(row => row.REPORT_KEY).Select(g => g.OrderBy(row => row.VERSION).Last());
        }

        /// <summary>
        /// A new set of the same type holding the rows whose column has one of the values.
        /// </summary>
        private static T Pick<T>(T source, string column, params decimal[] values) where T : DataSet, new()
        {
            T result = new T();
            foreach (DataTable table in source.Tables)
            {
                foreach (DataRow row in table.Rows)
                {
                    if (!row.IsNull(column) && values.Contains((decimal)row[column]))
                    {
                        result.Tables[table.TableName].ImportRow(row);
                    }
                }
            }
            return result;
        }

        private T Load<T>(T dataSet) where T : DataSet
        {
            lock (mLock)
            {
                string file = Path.Combine(DataPath, dataSet.DataSetName + ".xml");
                if (File.Exists(file)) dataSet.ReadXml(file);
                return dataSet;
            }
        }

        private void Save(DataSet dataSet)
        {
            Directory.CreateDirectory(DataPath);
            dataSet.WriteXml(Path.Combine(DataPath, dataSet.DataSetName + ".xml"));
        }
    }
}
