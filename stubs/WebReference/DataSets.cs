// Stand-in for the RIS application server's web reference: the typed DataSets it exchanges,
// with the tables and columns that the library and the server replacement use.
using System;
using System.Data;

namespace Velneto.RISr2.Datastore.WebReference
{
    public class ReportDetail : TypedDataSet
    {
        public REPORTDataTable REPORT { get; private set; }
        public REPORT_CCDataTable REPORT_CC { get; private set; }

        public ReportDetail() : base("ReportDetail")
        {
            REPORT = Add(new REPORTDataTable());
            REPORT_CC = Add(new REPORT_CCDataTable());
        }

        public class REPORTDataTable : TypedTable<REPORTRow>
        {
            public REPORTDataTable() : base("REPORT", "REPORT_KEY VERSION ORDER_KEY PPS_KEY FORMAT$ DOCUMENT# MAP$ DOCUMENT_TEXT$ APPROVED_BY_RESOURCE_ID_KEY APPROVED_DATE@ FINALIZATION_STATE INTERPRETATION_TYPE_KEY STATUS$ DISTRIBUTED$", "REPORT_KEY", "VERSION") { }
        }

        public class REPORTRow : TypedRow
        {
            internal REPORTRow(DataRowBuilder rb) : base(rb) { }
            public decimal REPORT_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public decimal VERSION { get { return Get<decimal>(); } set { Set(value); } }
            public string FORMAT { get { return Get<string>(); } set { Set(value); } }
            public byte[] DOCUMENT { get { return Get<byte[]>(); } set { Set(value); } }
            public string MAP { get { return IsNull("MAP") ? null : Get<string>(); } set { Set(value); } }
            public string DOCUMENT_TEXT { get { return Get<string>(); } set { Set(value); } }
            public decimal APPROVED_BY_RESOURCE_ID_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public DateTime APPROVED_DATE { get { return Get<DateTime>(); } set { Set(value); } }
            public decimal FINALIZATION_STATE { get { return Get<decimal>(); } set { Set(value); } }
            public decimal INTERPRETATION_TYPE_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public bool IsDOCUMENT_TEXTNull() { return IsNull("DOCUMENT_TEXT"); }
            public bool IsAPPROVED_BY_RESOURCE_ID_KEYNull() { return IsNull("APPROVED_BY_RESOURCE_ID_KEY"); }
            public bool IsFINALIZATION_STATENull() { return IsNull("FINALIZATION_STATE"); }
            public bool IsINTERPRETATION_TYPE_KEYNull() { return IsNull("INTERPRETATION_TYPE_KEY"); }
        }

        public class REPORT_CCDataTable : TypedTable<REPORT_CCRow>
        {
            public REPORT_CCDataTable() : base("REPORT_CC", "REPORT_KEY ADDRESS_KEY RESOURCE_ID") { }
        }

        public class REPORT_CCRow : TypedRow
        {
            internal REPORT_CCRow(DataRowBuilder rb) : base(rb) { }
            public decimal ADDRESS_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public decimal RESOURCE_ID { get { return Get<decimal>(); } set { Set(value); } }
        }
    }

    public class PPSDetail : TypedDataSet
    {
        public PPSDataTable PPS { get; private set; }
        public INTERPRETATION_RESOLUTIONDataTable INTERPRETATION_RESOLUTION { get; private set; }

        public PPSDetail() : base("PPSDetail")
        {
            PPS = Add(new PPSDataTable());
            INTERPRETATION_RESOLUTION = Add(new INTERPRETATION_RESOLUTIONDataTable());
        }

        public class PPSDataTable : TypedTable<PPSRow>
        {
            public PPSDataTable() : base("PPS", "PPS_KEY ORDER_KEY PPS_CODE_KEY MODALITY_KEY BIRADS_KEY", "PPS_KEY") { }
        }

        public class PPSRow : TypedRow
        {
            internal PPSRow(DataRowBuilder rb) : base(rb) { }
            public decimal PPS_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public decimal PPS_CODE_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public decimal MODALITY_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public decimal BIRADS_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public bool IsPPS_CODE_KEYNull() { return IsNull("PPS_CODE_KEY"); }
            public bool IsMODALITY_KEYNull() { return IsNull("MODALITY_KEY"); }
            public bool IsBIRADS_KEYNull() { return IsNull("BIRADS_KEY"); }
        }

        public class INTERPRETATION_RESOLUTIONDataTable : TypedTable<INTERPRETATION_RESOLUTIONRow>
        {
            public INTERPRETATION_RESOLUTIONDataTable() : base("INTERPRETATION_RESOLUTION", "ORDER_KEY INTERPRETATION_LETTER_KEY INTERPRETATION_TYPE_KEY") { }
        }

        public class INTERPRETATION_RESOLUTIONRow : TypedRow
        {
            internal INTERPRETATION_RESOLUTIONRow(DataRowBuilder rb) : base(rb) { }
            public decimal INTERPRETATION_LETTER_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public decimal INTERPRETATION_TYPE_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public bool IsINTERPRETATION_LETTER_KEYNull() { return IsNull("INTERPRETATION_LETTER_KEY"); }
        }
    }

    public class SPSDetail : TypedDataSet
    {
        public SPSDataTable SPS { get; private set; }
        public SPS_X_PPSDataTable SPS_X_PPS { get; private set; }
        public REQUESTED_PROCEDUREDataTable REQUESTED_PROCEDURE { get; private set; }

        public SPSDetail() : base("SPSDetail")
        {
            SPS = Add(new SPSDataTable());
            SPS_X_PPS = Add(new SPS_X_PPSDataTable());
            REQUESTED_PROCEDURE = Add(new REQUESTED_PROCEDUREDataTable());
        }

        public class SPSDataTable : TypedTable<SPSRow>
        {
            public SPSDataTable() : base("SPS", "SPS_ID ORDER_KEY SPS_CODE_KEY") { }
        }

        public class SPSRow : TypedRow
        {
            internal SPSRow(DataRowBuilder rb) : base(rb) { }
            public decimal SPS_CODE_KEY { get { return Get<decimal>(); } set { Set(value); } }
        }

        public class SPS_X_PPSDataTable : TypedTable<SPS_X_PPSRow>
        {
            public SPS_X_PPSDataTable() : base("SPS_X_PPS", "SPS_ID PPS_KEY ORDER_KEY") { }
        }

        public class SPS_X_PPSRow : TypedRow
        {
            internal SPS_X_PPSRow(DataRowBuilder rb) : base(rb) { }
            public decimal SPS_ID { get { return Get<decimal>(); } set { Set(value); } }
        }

        public class REQUESTED_PROCEDUREDataTable : TypedTable<REQUESTED_PROCEDURERow>
        {
            public REQUESTED_PROCEDUREDataTable() : base("REQUESTED_PROCEDURE", "REQUESTED_PROCEDURE_ID ORDER_KEY RP_CODE_KEY STUDY_SERIES_KEY") { }
        }

        public class REQUESTED_PROCEDURERow : TypedRow
        {
            internal REQUESTED_PROCEDURERow(DataRowBuilder rb) : base(rb) { }
            public decimal REQUESTED_PROCEDURE_ID { get { return Get<decimal>(); } set { Set(value); } }
            public decimal RP_CODE_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public decimal STUDY_SERIES_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public bool IsSTUDY_SERIES_KEYNull() { return IsNull("STUDY_SERIES_KEY"); }
        }
    }

    public class OrderDetail : TypedDataSet
    {
        public ORDERSDataTable ORDERS { get; private set; }
        public ORDER_FOLLOWUPDataTable ORDER_FOLLOWUP { get; private set; }
        public ORDERED_PROCEDURE_ITEMDataTable ORDERED_PROCEDURE_ITEM { get; private set; }

        public OrderDetail() : base("OrderDetail")
        {
            ORDERS = Add(new ORDERSDataTable());
            ORDER_FOLLOWUP = Add(new ORDER_FOLLOWUPDataTable());
            ORDERED_PROCEDURE_ITEM = Add(new ORDERED_PROCEDURE_ITEMDataTable());
        }

        public class ORDERSDataTable : TypedTable<ORDERSRow>
        {
            public ORDERSDataTable() : base("ORDERS", "ORDER_KEY PERSON_KEY FOLLOWUP_TYPE_KEY FOLLOWUP_PPS_KEY", "ORDER_KEY") { }
        }

        public class ORDERSRow : TypedRow
        {
            internal ORDERSRow(DataRowBuilder rb) : base(rb) { }
            public decimal ORDER_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public decimal FOLLOWUP_TYPE_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public bool IsFOLLOWUP_TYPE_KEYNull() { return IsNull("FOLLOWUP_TYPE_KEY"); }
            public bool IsFOLLOWUP_PPS_KEYNull() { return IsNull("FOLLOWUP_PPS_KEY"); }
        }

        public class ORDER_FOLLOWUPDataTable : TypedTable<ORDER_FOLLOWUPRow>
        {
            public ORDER_FOLLOWUPDataTable() : base("ORDER_FOLLOWUP", "ORDER_KEY NEXT_LETTER_DOCUMENT_TYPE ORIGINAL_BIRADS_KEY") { }
        }

        public class ORDER_FOLLOWUPRow : TypedRow
        {
            internal ORDER_FOLLOWUPRow(DataRowBuilder rb) : base(rb) { }
            public decimal NEXT_LETTER_DOCUMENT_TYPE { get { return Get<decimal>(); } set { Set(value); } }
            public decimal ORIGINAL_BIRADS_KEY { get { return Get<decimal>(); } set { Set(value); } }
        }

        public class ORDERED_PROCEDURE_ITEMDataTable : TypedTable<ORDERED_PROCEDURE_ITEMRow>
        {
            public ORDERED_PROCEDURE_ITEMDataTable() : base("ORDERED_PROCEDURE_ITEM", "ORDER_KEY SPS_CODE_KEY RP_CODE_KEY") { }
        }

        public class ORDERED_PROCEDURE_ITEMRow : TypedRow
        {
            internal ORDERED_PROCEDURE_ITEMRow(DataRowBuilder rb) : base(rb) { }
            public decimal SPS_CODE_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public decimal RP_CODE_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public bool IsSPS_CODE_KEYNull() { return IsNull("SPS_CODE_KEY"); }
            public bool IsRP_CODE_KEYNull() { return IsNull("RP_CODE_KEY"); }
        }
    }

    public class PatientDetail : TypedDataSet
    {
        public PERSONDataTable PERSON { get; private set; }

        public PatientDetail() : base("PatientDetail")
        {
            PERSON = Add(new PERSONDataTable());
        }

        public class PERSONDataTable : TypedTable<PERSONRow>
        {
            public PERSONDataTable() : base("PERSON", "PERSON_KEY LANGUAGE_KEY FIRST_NAME$ LAST_NAME$", "PERSON_KEY") { }
            public DataColumn LANGUAGE_KEYColumn { get { return Columns["LANGUAGE_KEY"]; } }
        }

        public class PERSONRow : TypedRow
        {
            internal PERSONRow(DataRowBuilder rb) : base(rb) { }
            public decimal LANGUAGE_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public bool IsLANGUAGE_KEYNull() { return IsNull("LANGUAGE_KEY"); }
        }
    }

    public class FindingDetail : TypedDataSet
    {
        public FINAL_ASSESMENTDataTable FINAL_ASSESMENT { get; private set; }

        public FindingDetail() : base("FindingDetail")
        {
            FINAL_ASSESMENT = Add(new FINAL_ASSESMENTDataTable());
        }

        public class FINAL_ASSESMENTDataTable : TypedTable<FINAL_ASSESMENTRow>
        {
            public FINAL_ASSESMENTDataTable() : base("FINAL_ASSESMENT", "ORDER_KEY BIRADS_KEY") { }
        }

        public class FINAL_ASSESMENTRow : TypedRow
        {
            internal FINAL_ASSESMENTRow(DataRowBuilder rb) : base(rb) { }
            public decimal BIRADS_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public bool IsBIRADS_KEYNull() { return IsNull("BIRADS_KEY"); }
        }
    }

    public class Document : TypedDataSet
    {
        public DOCUMENTDataTable DOCUMENT { get; private set; }
        public DOCUMENT_X_SPS_CODEDataTable DOCUMENT_X_SPS_CODE { get; private set; }
        public DOCUMENT_X_RP_CODEDataTable DOCUMENT_X_RP_CODE { get; private set; }
        public DOCUMENT_X_STUDY_SERIESDataTable DOCUMENT_X_STUDY_SERIES { get; private set; }

        public Document() : base("Document")
        {
            DOCUMENT = Add(new DOCUMENTDataTable());
            DOCUMENT_X_SPS_CODE = Add(new DOCUMENT_X_SPS_CODEDataTable());
            DOCUMENT_X_RP_CODE = Add(new DOCUMENT_X_RP_CODEDataTable());
            DOCUMENT_X_STUDY_SERIES = Add(new DOCUMENT_X_STUDY_SERIESDataTable());
            Relate(DOCUMENT, DOCUMENT_X_SPS_CODE, "DOCUMENT_KEY");
            Relate(DOCUMENT, DOCUMENT_X_RP_CODE, "DOCUMENT_KEY");
            Relate(DOCUMENT, DOCUMENT_X_STUDY_SERIES, "DOCUMENT_KEY");
        }

        public class DOCUMENTDataTable : TypedTable<DOCUMENTRow>
        {
            public DOCUMENTDataTable() : base("DOCUMENT", "DOCUMENT_KEY DOCUMENT_TYPE_KEY AUTO_TEXT_KEY REPORT_TEMPLATE_KEY ACTIVE$ LANGUAGE_KEY ORG_STRUCTURE_KEY", "DOCUMENT_KEY") { }
            public DataColumn DOCUMENT_KEYColumn { get { return Columns["DOCUMENT_KEY"]; } }
            public DataColumn DOCUMENT_TYPE_KEYColumn { get { return Columns["DOCUMENT_TYPE_KEY"]; } }
            public DataColumn AUTO_TEXT_KEYColumn { get { return Columns["AUTO_TEXT_KEY"]; } }
            public DataColumn ACTIVEColumn { get { return Columns["ACTIVE"]; } }
            public DOCUMENTRow FindByDOCUMENT_KEY(decimal DOCUMENT_KEY) { return Find(DOCUMENT_KEY); }
        }

        public class DOCUMENTRow : TypedRow
        {
            internal DOCUMENTRow(DataRowBuilder rb) : base(rb) { }
            public decimal DOCUMENT_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public decimal AUTO_TEXT_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public decimal REPORT_TEMPLATE_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public DOCUMENT_X_SPS_CODERow[] GetDOCUMENT_X_SPS_CODERows() { return (DOCUMENT_X_SPS_CODERow[])GetChildRows("DOCUMENT_DOCUMENT_X_SPS_CODE"); }
            public DOCUMENT_X_RP_CODERow[] GetDOCUMENT_X_RP_CODERows() { return (DOCUMENT_X_RP_CODERow[])GetChildRows("DOCUMENT_DOCUMENT_X_RP_CODE"); }
            public DOCUMENT_X_STUDY_SERIESRow[] GetDOCUMENT_X_STUDY_SERIESRows() { return (DOCUMENT_X_STUDY_SERIESRow[])GetChildRows("DOCUMENT_DOCUMENT_X_STUDY_SERIES"); }
        }

        public class DOCUMENT_X_SPS_CODEDataTable : TypedTable<DOCUMENT_X_SPS_CODERow>
        {
            public DOCUMENT_X_SPS_CODEDataTable() : base("DOCUMENT_X_SPS_CODE", "DOCUMENT_KEY SPS_CODE_KEY") { }
        }

        public class DOCUMENT_X_SPS_CODERow : TypedRow
        {
            internal DOCUMENT_X_SPS_CODERow(DataRowBuilder rb) : base(rb) { }
            public decimal SPS_CODE_KEY { get { return Get<decimal>(); } set { Set(value); } }
        }

        public class DOCUMENT_X_RP_CODEDataTable : TypedTable<DOCUMENT_X_RP_CODERow>
        {
            public DOCUMENT_X_RP_CODEDataTable() : base("DOCUMENT_X_RP_CODE", "DOCUMENT_KEY RP_CODE_KEY") { }
        }

        public class DOCUMENT_X_RP_CODERow : TypedRow
        {
            internal DOCUMENT_X_RP_CODERow(DataRowBuilder rb) : base(rb) { }
            public decimal RP_CODE_KEY { get { return Get<decimal>(); } set { Set(value); } }
        }

        public class DOCUMENT_X_STUDY_SERIESDataTable : TypedTable<DOCUMENT_X_STUDY_SERIESRow>
        {
            public DOCUMENT_X_STUDY_SERIESDataTable() : base("DOCUMENT_X_STUDY_SERIES", "DOCUMENT_KEY STUDY_SERIES_KEY") { }
        }

        public class DOCUMENT_X_STUDY_SERIESRow : TypedRow
        {
            internal DOCUMENT_X_STUDY_SERIESRow(DataRowBuilder rb) : base(rb) { }
            public decimal STUDY_SERIES_KEY { get { return Get<decimal>(); } set { Set(value); } }
        }
    }

    public class DocumentType : TypedDataSet
    {
        public DOCUMENT_TYPEDataTable DOCUMENT_TYPE { get; private set; }

        public DocumentType() : base("DocumentType")
        {
            DOCUMENT_TYPE = Add(new DOCUMENT_TYPEDataTable());
        }

        public class DOCUMENT_TYPEDataTable : TypedTable<DOCUMENT_TYPERow>
        {
            public DOCUMENT_TYPEDataTable() : base("DOCUMENT_TYPE", "DOCUMENT_TYPE_KEY CODE$ ACTIVE$", "DOCUMENT_TYPE_KEY") { }
            public DOCUMENT_TYPERow FindByDOCUMENT_TYPE_KEY(decimal DOCUMENT_TYPE_KEY) { return Find(DOCUMENT_TYPE_KEY); }
        }

        public class DOCUMENT_TYPERow : TypedRow
        {
            internal DOCUMENT_TYPERow(DataRowBuilder rb) : base(rb) { }
            public decimal DOCUMENT_TYPE_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public string ACTIVE { get { return Get<string>(); } set { Set(value); } }
        }
    }

    public class AutoText : TypedDataSet
    {
        public AUTO_TEXTDataTable AUTO_TEXT { get; private set; }
        public AUTO_TEXT_X_SPSDataTable AUTO_TEXT_X_SPS { get; private set; }

        public AutoText() : base("AutoText")
        {
            AUTO_TEXT = Add(new AUTO_TEXTDataTable());
            AUTO_TEXT_X_SPS = Add(new AUTO_TEXT_X_SPSDataTable());
        }

        public class AUTO_TEXTDataTable : TypedTable<AUTO_TEXTRow>
        {
            public AUTO_TEXTDataTable() : base("AUTO_TEXT", "AUTO_TEXT_KEY DOC# MAP$", "AUTO_TEXT_KEY") { }
            public DataColumn AUTO_TEXT_KEYColumn { get { return Columns["AUTO_TEXT_KEY"]; } }
            public AUTO_TEXTRow FindByAUTO_TEXT_KEY(decimal AUTO_TEXT_KEY) { return Find(AUTO_TEXT_KEY); }
        }

        public class AUTO_TEXTRow : TypedRow
        {
            internal AUTO_TEXTRow(DataRowBuilder rb) : base(rb) { }
            public byte[] DOC { get { return Get<byte[]>(); } set { Set(value); } }
            public string MAP { get { return Get<string>(); } set { Set(value); } }
        }

        public class AUTO_TEXT_X_SPSDataTable : TypedTable<AUTO_TEXT_X_SPSRow>
        {
            public AUTO_TEXT_X_SPSDataTable() : base("AUTO_TEXT_X_SPS", "AUTO_TEXT_KEY SPS_CODE_KEY") { }
        }

        public class AUTO_TEXT_X_SPSRow : TypedRow
        {
            internal AUTO_TEXT_X_SPSRow(DataRowBuilder rb) : base(rb) { }
            public decimal AUTO_TEXT_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public decimal SPS_CODE_KEY { get { return Get<decimal>(); } set { Set(value); } }
        }
    }

    public class ReportTemplate : TypedDataSet
    {
        public REPORT_TEMPLATEDataTable REPORT_TEMPLATE { get; private set; }

        public ReportTemplate() : base("ReportTemplate")
        {
            REPORT_TEMPLATE = Add(new REPORT_TEMPLATEDataTable());
        }

        public class REPORT_TEMPLATEDataTable : TypedTable<REPORT_TEMPLATERow>
        {
            public REPORT_TEMPLATEDataTable() : base("REPORT_TEMPLATE", "REPORT_TEMPLATE_KEY CONTENTS# MAP$", "REPORT_TEMPLATE_KEY") { }
            public REPORT_TEMPLATERow FindByREPORT_TEMPLATE_KEY(decimal REPORT_TEMPLATE_KEY) { return Find(REPORT_TEMPLATE_KEY); }
        }

        public class REPORT_TEMPLATERow : TypedRow
        {
            internal REPORT_TEMPLATERow(DataRowBuilder rb) : base(rb) { }
            public byte[] CONTENTS { get { return Get<byte[]>(); } set { Set(value); } }
            public string MAP { get { return Get<string>(); } set { Set(value); } }
        }
    }

    public class InterpretationType : TypedDataSet
    {
        public INTERP_TYPE_X_AUTO_TEXTDataTable INTERP_TYPE_X_AUTO_TEXT { get; private set; }

        public InterpretationType() : base("InterpretationType")
        {
            INTERP_TYPE_X_AUTO_TEXT = Add(new INTERP_TYPE_X_AUTO_TEXTDataTable());
        }

        public class INTERP_TYPE_X_AUTO_TEXTDataTable : TypedTable<INTERP_TYPE_X_AUTO_TEXTRow>
        {
            public INTERP_TYPE_X_AUTO_TEXTDataTable() : base("INTERP_TYPE_X_AUTO_TEXT", "INTERPRETATION_TYPE_KEY DOCUMENT_TYPE_KEY AUTO_TEXT_KEY LANGUAGE_KEY") { }
            public DataColumn DOCUMENT_TYPE_KEYColumn { get { return Columns["DOCUMENT_TYPE_KEY"]; } }
            public DataColumn INTERPRETATION_TYPE_KEYColumn { get { return Columns["INTERPRETATION_TYPE_KEY"]; } }
        }

        public class INTERP_TYPE_X_AUTO_TEXTRow : TypedRow
        {
            internal INTERP_TYPE_X_AUTO_TEXTRow(DataRowBuilder rb) : base(rb) { }
            public decimal AUTO_TEXT_KEY { get { return Get<decimal>(); } set { Set(value); } }
        }
    }

    public class Modality : TypedDataSet
    {
        public MODALITYDataTable MODALITY { get; private set; }

        public Modality() : base("Modality")
        {
            MODALITY = Add(new MODALITYDataTable());
        }

        public class MODALITYDataTable : TypedTable<MODALITYRow>
        {
            public MODALITYDataTable() : base("MODALITY", "MODALITY_KEY ORG_STRUCTURE_KEY", "MODALITY_KEY") { }
            public DataColumn ORG_STRUCTURE_KEYColumn { get { return Columns["ORG_STRUCTURE_KEY"]; } }
            public MODALITYRow FindByMODALITY_KEY(decimal MODALITY_KEY) { return Find(MODALITY_KEY); }
        }

        public class MODALITYRow : TypedRow
        {
            internal MODALITYRow(DataRowBuilder rb) : base(rb) { }
            public decimal ORG_STRUCTURE_KEY { get { return Get<decimal>(); } set { Set(value); } }
        }
    }

    public class Birads : TypedDataSet
    {
        public BIRADS_X_AUTO_TEXTDataTable BIRADS_X_AUTO_TEXT { get; private set; }
        public BIRADS_X_DOCUMENT_TYPEDataTable BIRADS_X_DOCUMENT_TYPE { get; private set; }

        public Birads() : base("Birads")
        {
            BIRADS_X_AUTO_TEXT = Add(new BIRADS_X_AUTO_TEXTDataTable());
            BIRADS_X_DOCUMENT_TYPE = Add(new BIRADS_X_DOCUMENT_TYPEDataTable());
        }

        public class BIRADS_X_AUTO_TEXTDataTable : TypedTable<BIRADS_X_AUTO_TEXTRow>
        {
            public BIRADS_X_AUTO_TEXTDataTable() : base("BIRADS_X_AUTO_TEXT", "BIRADS_KEY DOCUMENT_TYPE_KEY AUTO_TEXT_KEY LANGUAGE_KEY") { }
            public DataColumn DOCUMENT_TYPE_KEYColumn { get { return Columns["DOCUMENT_TYPE_KEY"]; } }
            public DataColumn BIRADS_KEYColumn { get { return Columns["BIRADS_KEY"]; } }
        }

        public class BIRADS_X_AUTO_TEXTRow : TypedRow
        {
            internal BIRADS_X_AUTO_TEXTRow(DataRowBuilder rb) : base(rb) { }
            public decimal AUTO_TEXT_KEY { get { return Get<decimal>(); } set { Set(value); } }
        }

        public class BIRADS_X_DOCUMENT_TYPEDataTable : TypedTable<BIRADS_X_DOCUMENT_TYPERow>
        {
            public BIRADS_X_DOCUMENT_TYPEDataTable() : base("BIRADS_X_DOCUMENT_TYPE", "BIRADS_KEY DOCUMENT_TYPE_KEY ACTIVE$ INTERVAL") { }
        }

        public class BIRADS_X_DOCUMENT_TYPERow : TypedRow
        {
            internal BIRADS_X_DOCUMENT_TYPERow(DataRowBuilder rb) : base(rb) { }
            public decimal INTERVAL { get { return Get<decimal>(); } set { Set(value); } }
        }
    }

    public class DocumentArchive : TypedDataSet
    {
        public DOCUMENT_ARCHIVEDataTable DOCUMENT_ARCHIVE { get; private set; }
        public DOC_ARCHIVE_DISTRIBUTIONDataTable DOC_ARCHIVE_DISTRIBUTION { get; private set; }

        public DocumentArchive() : base("DocumentArchive")
        {
            DOCUMENT_ARCHIVE = Add(new DOCUMENT_ARCHIVEDataTable());
            DOC_ARCHIVE_DISTRIBUTION = Add(new DOC_ARCHIVE_DISTRIBUTIONDataTable());
        }

        public class DOCUMENT_ARCHIVEDataTable : TypedTable<DOCUMENT_ARCHIVERow>
        {
            public DOCUMENT_ARCHIVEDataTable() : base("DOCUMENT_ARCHIVE", "~DOCUMENT_ARCHIVE_KEY CREATION_DATE@ REPORT_KEY VERSION TASK_QUEUE_KEY", "DOCUMENT_ARCHIVE_KEY") { }
            public DOCUMENT_ARCHIVERow NewDOCUMENT_ARCHIVERow() { return (DOCUMENT_ARCHIVERow)NewRow(); }
            public void AddDOCUMENT_ARCHIVERow(DOCUMENT_ARCHIVERow row) { Rows.Add(row); }
        }

        public class DOCUMENT_ARCHIVERow : TypedRow
        {
            internal DOCUMENT_ARCHIVERow(DataRowBuilder rb) : base(rb) { }
            public decimal DOCUMENT_ARCHIVE_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public DateTime CREATION_DATE { get { return Get<DateTime>(); } set { Set(value); } }
        }

        public class DOC_ARCHIVE_DISTRIBUTIONDataTable : TypedTable<DOC_ARCHIVE_DISTRIBUTIONRow>
        {
            public DOC_ARCHIVE_DISTRIBUTIONDataTable() : base("DOC_ARCHIVE_DISTRIBUTION", "DOCUMENT_ARCHIVE_KEY PREFERRED_DELIVERY_METHOD_KEY COPIES SENT_TO$ SUBJECT$ BODY$ ADDRESS_KEY RESOURCE_ID") { }
            public DOC_ARCHIVE_DISTRIBUTIONRow NewDOC_ARCHIVE_DISTRIBUTIONRow() { return (DOC_ARCHIVE_DISTRIBUTIONRow)NewRow(); }
            public void AddDOC_ARCHIVE_DISTRIBUTIONRow(DOC_ARCHIVE_DISTRIBUTIONRow row) { Rows.Add(row); }
        }

        public class DOC_ARCHIVE_DISTRIBUTIONRow : TypedRow
        {
            internal DOC_ARCHIVE_DISTRIBUTIONRow(DataRowBuilder rb) : base(rb) { }
            public decimal DOCUMENT_ARCHIVE_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public decimal PREFERRED_DELIVERY_METHOD_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public decimal COPIES { get { return Get<decimal>(); } set { Set(value); } }
            public string SENT_TO { get { return Get<string>(); } set { Set(value); } }
            public string SUBJECT { get { return Get<string>(); } set { Set(value); } }
            public string BODY { get { return Get<string>(); } set { Set(value); } }
        }
    }

    /// <summary>
    /// Lookup of the carbon copy recipients' addresses.
    /// </summary>
    public class Address : TypedDataSet
    {
        public ADDRESSDataTable ADDRESS { get; private set; }

        public Address() : base("Address")
        {
            ADDRESS = Add(new ADDRESSDataTable());
        }

        public class ADDRESSDataTable : TypedTable<ADDRESSRow>
        {
            public ADDRESSDataTable() : base("ADDRESS", "ADDRESS_KEY NAME$ ADDRESS_TEXT$", "ADDRESS_KEY") { }
            public ADDRESSRow FindByADDRESS_KEY(decimal ADDRESS_KEY) { return Find(ADDRESS_KEY); }
        }

        public class ADDRESSRow : TypedRow
        {
            internal ADDRESSRow(DataRowBuilder rb) : base(rb) { }
            public string NAME { get { return Get<string>(); } set { Set(value); } }
            public string ADDRESS_TEXT { get { return Get<string>(); } set { Set(value); } }
        }
    }

    /// <summary>
    /// Lookup of the departments, each pointing at its parent.
    /// </summary>
    public class OrgStructure : TypedDataSet
    {
        public ORG_STRUCTUREDataTable ORG_STRUCTURE { get; private set; }

        public OrgStructure() : base("OrgStructure")
        {
            ORG_STRUCTURE = Add(new ORG_STRUCTUREDataTable());
        }

        public class ORG_STRUCTUREDataTable : TypedTable<ORG_STRUCTURERow>
        {
            public ORG_STRUCTUREDataTable() : base("ORG_STRUCTURE", "ORG_STRUCTURE_KEY PARENT_KEY", "ORG_STRUCTURE_KEY") { }
            public ORG_STRUCTURERow FindByORG_STRUCTURE_KEY(decimal ORG_STRUCTURE_KEY) { return Find(ORG_STRUCTURE_KEY); }
        }

        public class ORG_STRUCTURERow : TypedRow
        {
            internal ORG_STRUCTURERow(DataRowBuilder rb) : base(rb) { }
            public decimal PARENT_KEY { get { return Get<decimal>(); } set { Set(value); } }
            public bool IsPARENT_KEYNull() { return IsNull("PARENT_KEY"); }
        }
    }
}
