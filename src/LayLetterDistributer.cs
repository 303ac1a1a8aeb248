/*
 * Picks lay-letter documents for a mammography study in the "MF_US_MM" workflow, driven by the
 * BIRADS final assessment. Validate checks the workflow and that a BIRADS key is present, takes
 * the document type from configuration when none is passed, then defers to the base
 * LetterDistributer. Resolve gathers procedure codes from performed and scheduled steps, requested
 * procedure codes and study series keys. It then finds auto texts linked to the document type and
 * BIRADS key, and keeps the active documents whose links match any of those keys.
 * GetLanguageFilter builds a language clause that both lookups append to their select filters.
 */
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
    public class LayLetterDistributer : LetterDistributer
    {
        /// <summary>
        /// Checks whether is possible to resolve any documents for Laylette for this study. Based on data in BIRADS.
        /// </summary>
        /// <param name="aDSC"></param>
        /// <returns></returns>
        public override decimal Validate(decimal? docTypeKey, DataSetContainer aDSC, out string OutputMessage, out ResultType result)
        {
            // The out parameters are set before the try block, so every early return leaves them
            // defined; Success stands until a check fails.
            OutputMessage = "";
            result = ResultType.Success;
            try
            {
                // Any configured workflow other than "MF_US_MM" ends validation here with -1 and
                // Fail, before the dataset is read at all.
                if (GUIConfiguration.getInstance().MammographyFlowInUse != "MF_US_MM")
                {
                    OutputMessage = GUIIntercept.ApplyTranslation("New US mammography workflow is not active.");
                    result = ResultType.Fail;
                    return -1;
                }

                // First check if BIRADS is set at all
                if (aDSC.findingDetail == null || aDSC.findingDetail.FINAL_ASSESMENT.Count == 0 || aDSC.findingDetail.FINAL_ASSESMENT[0].IsBIRADS_KEYNull())
                {
                    // Three conditions lead here: no finding dataset, no final assessment rows, or
                    // a null BIRADS key on the first assessment row; later rows are not looked at.
                    OutputMessage = GUIIntercept.ApplyTranslation("BIRADS is not set for the study.");
                    result = ResultType.Fail;
                    return -1;
                }

                // A key passed by the caller is used as is; only null falls back to the
                // DocumentTypeLayLetter setting, and a value that does not parse as a decimal
                // returns -1.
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

                // The base Validate overwrites both out parameters and supplies the return value,
                // so a Success from this method is the base class's verdict.
                docTypeKey = base.Validate(docTypeKey, aDSC, out OutputMessage, out result);

                return docTypeKey.Value;
            }
            catch (Exception e)
            {
                // OutputMessage carries the full exception text, and the method still returns -1
                // like the other failure paths.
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
                // An empty list means nothing matched and result stays Success; null is returned
                // only from the catch block.
                List<decimal> documentKeys = new List<decimal>();

                //do not resolve when conditions are not fulfilled
                if (aDSC.findingDetail == null || aDSC.findingDetail.FINAL_ASSESMENT.Count == 0)
                {
                    // Only the presence of assessment rows is checked here; the BIRADS key of row
                    // 0 is read later, when the auto texts are selected.
                    return documentKeys;
                }

                // Holds one code per performed step: its own PPS code key, or, when that is null,
                // the SPS code of the first scheduled step linked through SPS_X_PPS. A step with
                // neither adds nothing.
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
                        // Only the first link row and the first matching SPS row are used, so a
                        // performed step tied to several scheduled steps contributes a single
                        // code.
                        SPSDetail.SPS_X_PPSRow[] spsXppsRows = (SPSDetail.SPS_X_PPSRow[])aDSC.spsDetail.SPS_X_PPS.Select("PPS_KEY = " + aDSC.ppsDetail.PPS[i].PPS_KEY);
                        if (spsXppsRows.Length > 0)
                        {
                            SPSDetail.SPSRow[] spsRows = (SPSDetail.SPSRow[])aDSC.spsDetail.SPS.Select("SPS_ID = " + spsXppsRows[0].SPS_ID);
                            if (spsRows.Length > 0)
                            {
                                ppsCodesKeys.Add(spsRows[0].SPS_CODE_KEY);
                            }
                        }
                    }
                }

                //requested Procedure and study series
                List<decimal> reqProcKeys = new List<decimal>();
                // Every requested procedure adds its RP code key, but only those with a non-null
                // STUDY_SERIES_KEY add a series key.
                List<decimal> seriesKeys = new List<decimal>();

                foreach (SPSDetail.REQUESTED_PROCEDURERow rpRow in aDSC.spsDetail.REQUESTED_PROCEDURE)
                {
                    reqProcKeys.Add(rpRow.RP_CODE_KEY);
                    if (!rpRow.IsSTUDY_SERIES_KEYNull())
                        seriesKeys.Add(rpRow.STUDY_SERIES_KEY);
                }

                //get autotext
                Birads birads = new Birads();
                // The new instance only supplies DataSetName; the data itself comes from the
                // datastore's lookup table of that name.
                birads = (Birads)RISDataStore.getInstance().getLookupTable(birads.DataSetName);
                // With docTypeKey 5 and BIRADS key 2, only auto-text rows of document type 5,
                // BIRADS 2 and the language from GetLanguageFilter are kept. That clause uses the
                // PERSON column name, so the auto-text table must have a column with the same
                // name.
                Birads.BIRADS_X_AUTO_TEXTRow[] autoTexts = (Birads.BIRADS_X_AUTO_TEXTRow[])birads.BIRADS_X_AUTO_TEXT.Select(birads.BIRADS_X_AUTO_TEXT.DOCUMENT_TYPE_KEYColumn + " = " + docTypeKey + " AND " + birads.BIRADS_X_AUTO_TEXT.BIRADS_KEYColumn + " = " + aDSC.findingDetail.FINAL_ASSESMENT[0].BIRADS_KEY + GetLanguageFilter(aDSC));

                //get assigned documents based on criteria
                Document document = new Document();
                document = (Document)RISDataStore.getInstance().getLookupTable(document.DataSetName);
                foreach (Birads.BIRADS_X_AUTO_TEXTRow autoText in autoTexts)
                {
                    // Each auto text narrows the documents to those of the same type and language
                    // that carry its AUTO_TEXT_KEY and are marked ACTIVE = 'Y'.
                    Document.DOCUMENTRow[] documentRows = (Document.DOCUMENTRow[])document.DOCUMENT.Select(document.DOCUMENT.DOCUMENT_TYPE_KEYColumn + " = " + docTypeKey + " AND " + document.DOCUMENT.AUTO_TEXT_KEYColumn + " = " + autoText.AUTO_TEXT_KEY + " AND ACTIVE = 'Y'" + GetLanguageFilter(aDSC));
                    foreach (Document.DOCUMENTRow documentRow in documentRows)
                    {
                        Document.DOCUMENT_X_SPS_CODERow[] spsCodeRows = documentRow.GetDOCUMENT_X_SPS_CODERows();
                        foreach (Document.DOCUMENT_X_SPS_CODERow spsCodeRow in spsCodeRows)
                        {
                            // The Contains check on documentKeys keeps each document key once, even when
                            // several links or auto texts match it.
                            if (ppsCodesKeys.Contains(spsCodeRow.SPS_CODE_KEY) && !documentKeys.Contains(documentRow.DOCUMENT_KEY))
                            {
                                documentKeys.Add(documentRow.DOCUMENT_KEY);
                            }
                        }

                        // A document qualifies through any one of its three link kinds; requested
                        // procedure codes are checked the same way as step codes.
                        Document.DOCUMENT_X_RP_CODERow[] rpCodeRows = documentRow.GetDOCUMENT_X_RP_CODERows();
                        foreach (Document.DOCUMENT_X_RP_CODERow rpCodeRow in rpCodeRows)
                        {
                            if (reqProcKeys.Contains(rpCodeRow.RP_CODE_KEY) && !documentKeys.Contains(documentRow.DOCUMENT_KEY))
                            {
                                documentKeys.Add(documentRow.DOCUMENT_KEY);
                            }
                        }

                        // Series links are the last chance for a document that no step code or
                        // procedure code matched.
                        Document.DOCUMENT_X_STUDY_SERIESRow[] studySeriesRows = documentRow.GetDOCUMENT_X_STUDY_SERIESRows();
                        foreach (Document.DOCUMENT_X_STUDY_SERIESRow studySeriesRow in studySeriesRows)
                        {
                            if (seriesKeys.Contains(studySeriesRow.STUDY_SERIES_KEY) && !documentKeys.Contains(documentRow.DOCUMENT_KEY))
                            {
                                documentKeys.Add(documentRow.DOCUMENT_KEY);
                            }
                        }
                    }
                }

                // Keys come out in the order of auto text, then document, then the first link that
                // matched.
                return documentKeys;
            }
            catch (Exception e)
            {
                // Unlike Validate, the log entry includes the document type key, and null is
                // returned so callers can tell failure from an empty match.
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
            string LanguageFilter = string.Empty;

            // The patient's language is used only when PatientLanguageLayLetters is on and PERSON
            // row 0 has a language key; otherwise the default system language key is used. For
            // example, with the setting on and a patient language key of 3, the result is " AND
            // (<column> = 3)".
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

            // The clause is never empty and always starts with " AND ", so callers append it
            // straight after an existing condition.
            return LanguageFilter;
        }
    }


}
