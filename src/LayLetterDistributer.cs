using Velneto.RISr2.r2Common.ControlIntercept;
using Velneto.RISr2.Datastore;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.Logging;
using Velneto.RISr2.r2Common.Utils;
using Velneto.RISr2.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Velneto.RISr2.DocumentDistribution
{
    /// <summary>
    /// Lay letter distributer for the MF_US_MM mammography workflow. Documents are found through
    /// the BIRADS category of the first final assessment row.
    /// </summary>
    public class LayLetterDistributer : LetterDistributer
    {
        /// <summary>
        /// Checks whether is possible to resolve any documents for Laylette for this study. Based on data in BIRADS.
        /// </summary>
        /// <param name="aDSC"></param>
        /// <returns></returns>
        public override decimal Validate(decimal? docTypeKey, DataSetContainer aDSC, out string OutputMessage, out ResultType result)
        {
            OutputMessage = "";
            result = ResultType.Success;
            try
            {
                // The workflow gate runs first, so no other check is reached when another
                // mammography flow is configured.
                if (GUIConfiguration.getInstance().MammographyFlowInUse != "MF_US_MM")
                {
                    OutputMessage = GUIIntercept.ApplyTranslation("New US mammography workflow is not active.");
                    result = ResultType.Fail;
                    return -1;
                }

                // First check if BIRADS is set at all
                if (aDSC.findingDetail == null || aDSC.findingDetail.FINAL_ASSESMENT.Count == 0 || aDSC.findingDetail.FINAL_ASSESMENT[0].IsBIRADS_KEYNull())
                {
                    OutputMessage = GUIIntercept.ApplyTranslation("BIRADS is not set for the study."); ;
                    result = ResultType.Fail;
                    return -1;
                }

                // With no caller-supplied key, the configured lay letter document type is used. A
                // config value that does not parse fails here.
                if (docTypeKey == null)
                {
                    decimal dKey;
                    bool success = decimal.TryParse(GUIConfiguration.getInstance().DocumentTypeLayLetter, out dKey);
                    if (success)
                    {
                        docTypeKey = dKey;
                    }
                    else
                    {
                        OutputMessage = GUIIntercept.ApplyTranslation("Not valid document type.");
                        result = ResultType.Fail;
                        return -1;
                    }
                }

                // The base class overwrites OutputMessage and result, so the messages set above
                // only survive on the early returns.
                docTypeKey = base.Validate(docTypeKey, aDSC, out OutputMessage, out result);

                return docTypeKey.Value;
            }
            catch (Exception e)
            {
                Logger.Log(124485m, " Exception: " + e.ToString());
                OutputMessage = e.ToString();
                result = ResultType.Fail;
                return -1;
            }

        }

        /// <summary>
        /// Returns list with DocTypekeys for LayLetters
        /// </summary>
        /// <param name="aDSC"></param>
        /// <returns></returns>
        public override List<decimal> Resolve(decimal docTypeKey, DataSetContainer aDSC, out string OutputMessage, out ResultType result)
        {
            OutputMessage = "";
            result = ResultType.Success;
            try
            {
                List<decimal> ddkeys = new List<decimal>();

                //do not resolve when conditions are not fulfilled
                if (aDSC.findingDetail == null || aDSC.findingDetail.FINAL_ASSESMENT.Count == 0)
                {
                    return ddkeys;
                }

                // Procedure code keys are collected per PPS row. When a row has no code of its
                // own, the code of its linked SPS is used instead, through the first matching
                // SPS_X_PPS row and the first matching SPS row. Example: a PPS with no code,
                // linked to an SPS with code 12, adds 12.
                List<decimal> ppsCodesKeys = new List<decimal>();
                //prilozene postupy
                for (int i = 0; i < aDSC.ppsDetail.PPS.Rows.Count; i++)
                {
                    if (!aDSC.ppsDetail.PPS[i].IsPPS_CODE_KEYNull())
                    {
                        ppsCodesKeys.Add(aDSC.ppsDetail.PPS[i].PPS_CODE_KEY);
                    }
                    else
                    {
                        SPSDetail.SPS_X_PPSRow[] sxp = (SPSDetail.SPS_X_PPSRow[])(aDSC.spsDetail.SPS_X_PPS).Select("PPS_KEY = " + aDSC.ppsDetail.PPS[i].PPS_KEY);
                        if (sxp.Length > 0)
                        {
                            SPSDetail.SPSRow[] sr = (SPSDetail.SPSRow[])(aDSC.spsDetail.SPS).Select("SPS_ID = " + sxp[0].SPS_ID);
                            if (sr.Length > 0)
                            {
                                ppsCodesKeys.Add(sr[0].SPS_CODE_KEY);
                            }
                        }
                    }
                }

                //requested Procedure and study series
                List<decimal> reqProcKeys = new List<decimal>();
                List<decimal> seriesKeys = new List<decimal>();

                // Every requested procedure adds its code. Its study series is added only when one
                // is set.
                foreach (SPSDetail.REQUESTED_PROCEDURERow rsr in aDSC.spsDetail.REQUESTED_PROCEDURE)
                {
                    reqProcKeys.Add(rsr.RP_CODE_KEY);
                    if (!rsr.IsSTUDY_SERIES_KEYNull())
                        seriesKeys.Add(rsr.STUDY_SERIES_KEY);
                }

                //get autotext
                Birads birads = new Birads();
                birads = (Birads)RISDataStore.getInstance().getLookupTable(birads.DataSetName);
                // BIRADS to auto-text links are filtered by document type, the first assessment's
                // BIRADS key and language. Each matching auto text then selects active documents
                // of the same type and language.
                Birads.BIRADS_X_AUTO_TEXTRow[] bar = (Birads.BIRADS_X_AUTO_TEXTRow[])((birads.BIRADS_X_AUTO_TEXT).Select(birads.BIRADS_X_AUTO_TEXT.DOCUMENT_TYPE_KEYColumn + " = " + docTypeKey + " AND " + birads.BIRADS_X_AUTO_TEXT.BIRADS_KEYColumn + " = " + aDSC.findingDetail.FINAL_ASSESMENT[0].BIRADS_KEY + GetLanguageFilter(aDSC)));

                //get assigned documents based on criteria
                Velneto.RISr2.Datastore.WebReference.Document doc = new Velneto.RISr2.Datastore.WebReference.Document();
                doc = (Velneto.RISr2.Datastore.WebReference.Document)RISDataStore.getInstance().getLookupTable(doc.DataSetName);
                foreach (Birads.BIRADS_X_AUTO_TEXTRow brw in bar)
                {
                    // The language filter is applied again on the documents themselves, because
                    // the auto-text match alone does not limit them to one language.
                    Velneto.RISr2.Datastore.WebReference.Document.DOCUMENTRow[] drr = (Velneto.RISr2.Datastore.WebReference.Document.DOCUMENTRow[])(doc.DOCUMENT).Select(doc.DOCUMENT.DOCUMENT_TYPE_KEYColumn + " = " + docTypeKey + " AND " + doc.DOCUMENT.AUTO_TEXT_KEYColumn + " = " + brw.AUTO_TEXT_KEY + " AND ACTIVE = 'Y'" + GetLanguageFilter(aDSC));
                    foreach (Velneto.RISr2.Datastore.WebReference.Document.DOCUMENTRow dr in drr)
                    {
                        // A document qualifies if any one of its SPS codes, RP codes or study
                        // series matches this study. The three checks are alternatives, not all
                        // required.
                        Velneto.RISr2.Datastore.WebReference.Document.DOCUMENT_X_SPS_CODERow[] sps_codes = dr.GetDOCUMENT_X_SPS_CODERows();
                        foreach (Velneto.RISr2.Datastore.WebReference.Document.DOCUMENT_X_SPS_CODERow sps_row in sps_codes)
                        {
                            // The Contains check on ddkeys keeps each document key once, even when
                            // several links or auto texts match it.
                            if (ppsCodesKeys.Contains(sps_row.SPS_CODE_KEY) && !ddkeys.Contains(dr.DOCUMENT_KEY))
                            {
                                ddkeys.Add(dr.DOCUMENT_KEY);
                            }
                        }

                        Velneto.RISr2.Datastore.WebReference.Document.DOCUMENT_X_RP_CODERow[] rp_codes = dr.GetDOCUMENT_X_RP_CODERows();
                        foreach (Velneto.RISr2.Datastore.WebReference.Document.DOCUMENT_X_RP_CODERow rp_row in rp_codes)
                        {
                            if (reqProcKeys.Contains(rp_row.RP_CODE_KEY) && !ddkeys.Contains(dr.DOCUMENT_KEY))
                            {
                                ddkeys.Add(dr.DOCUMENT_KEY);
                            }
                        }

                        Velneto.RISr2.Datastore.WebReference.Document.DOCUMENT_X_STUDY_SERIESRow[] series = dr.GetDOCUMENT_X_STUDY_SERIESRows();
                        foreach (Velneto.RISr2.Datastore.WebReference.Document.DOCUMENT_X_STUDY_SERIESRow s_row in series)
                        {
                            if (seriesKeys.Contains(s_row.STUDY_SERIES_KEY) && !ddkeys.Contains(dr.DOCUMENT_KEY))
                            {
                                ddkeys.Add(dr.DOCUMENT_KEY);
                            }
                        }
                    }
                }

                return ddkeys;
            }
            catch (Exception e)
            {
                // Returns null on failure, which callers can tell apart from the empty "nothing to
                // send" list.
                Logger.Log(124465m, "Document type key: " + docTypeKey + " Exception: " + e.ToString());
                OutputMessage = e.ToString();
                result = ResultType.Fail;
                return null;
            }
        }

        /// <summary>
        /// Check if patient language setting should be used for distribution
        /// </summary>
        /// <param name="aDSC"></param>
        /// <returns></returns>
        private string GetLanguageFilter(DataSetContainer aDSC)
        {
            // Builds an " AND (...)" clause that is appended to a DataTable.Select filter. The key
            // values are inserted as text, with no quoting.
            string LanguageFilter = string.Empty;

            // The patient's language is used only when the configuration enables it and the first
            // PERSON row has a language key. Otherwise the default system language is used.
            if (GUIConfiguration.getInstance().PatientLanguageLayLetters)
            {
                //against patient language
                if (aDSC.patientDetail.PERSON[0].IsLANGUAGE_KEYNull())
                {
                    //use default system language
                    LanguageFilter = " AND (" + aDSC.patientDetail.PERSON.LANGUAGE_KEYColumn.ColumnName + " = " + GUIConfiguration.getInstance().DefaultSystemLanguageKey + ")";
                }
                else
                {
                    //use patiens lang key
                    LanguageFilter = " AND (" + aDSC.patientDetail.PERSON.LANGUAGE_KEYColumn.ColumnName + " = " + aDSC.patientDetail.PERSON[0].LANGUAGE_KEY + ")";
                }
            }
            else
            {
                //use default system language
                LanguageFilter = " AND (" + aDSC.patientDetail.PERSON.LANGUAGE_KEYColumn.ColumnName + " = " + GUIConfiguration.getInstance().DefaultSystemLanguageKey + ")";
            }

            return LanguageFilter;
        }
    }


}
