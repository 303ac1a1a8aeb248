/*
 * Distributes lay letters for the older US mammography flow. Validate checks that this flow is
 * configured and that the study's first PPS row has a BIRADS key. If no type is given, it uses the
 * configured lay-letter document type, then defers to the base validation. Resolve collects PPS
 * codes, requested procedure codes and study series keys from the container. It then follows the
 * BIRADS auto texts for the type to the active documents in the patient's language, and returns
 * every document linked to any collected value. Exceptions are logged and surface as a Fail
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velneto.RISr2.DocumentDistribution;
using Velneto.RISr2.Logging;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.Configuration;
using Velneto.RISr2.r2Common.Utils;
using Velneto.RISr2.Datastore;
using Velneto.RISr2.r2Common.ControlIntercept;
using System.Data;

namespace Velneto.RISr2.DocumentDistribution
{
    class OldLayLetterDistributer : LetterDistributer
    {
        #region ILetterDistributer Members

        /// <summary>
        /// Returns the document type key to use, or -1 with Fail and a translated message when a
        /// local check fails; once those checks pass, key, message and result all come from the
        /// base Validate.
        /// </summary>
        public override decimal Validate(decimal? docTypeKey, Datastore.WebReference.DataSetContainer aDSC, out string OutputMessage, out ResultType result)
        {
            OutputMessage = "";
            result = ResultType.Success;

            try
            {
                //Check if US MFlow is active
                if (GUIConfiguration.getInstance().MammographyFlowInUse != "US_MM")
                {
                    // Only the configuration value US_MM passes; any other flow fails here before
                    // the container is inspected.
                    OutputMessage = GUIIntercept.ApplyTranslation("Old US mammography workflow is not active.");
                    result = ResultType.Fail;
                    return -1;
                }
                
                //Check if a screening study
                if (aDSC.ppsDetail == null || aDSC.ppsDetail.PPS.Count == 0 || aDSC.ppsDetail.PPS[0].IsBIRADS_KEYNull())
                {
                    // Reached when there is no PPS detail, no PPS row, or no BIRADS key on the
                    // first PPS row; Resolve later uses only that first row's BIRADS.
                    OutputMessage = GUIIntercept.ApplyTranslation("BIRADS is not set for the study.");
                    result = ResultType.Fail;
                    return -1;
                }

                // With no type given, the configured lay-letter type is parsed as a decimal; a
                // non-numeric setting fails with -1.
                if (docTypeKey == null)
                {
                    decimal layLetterDocType;
                    bool parseResult = decimal.TryParse(GUIConfiguration.getInstance().DocumentTypeLayLetter, out layLetterDocType);
                    if (parseResult)
                    {
                        docTypeKey = layLetterDocType;
                    }
                    else
                    {
                        OutputMessage = GUIIntercept.ApplyTranslation("Not valid document type.");
                        result = ResultType.Fail;
                        return -1;
                    }
                }

                // The base call assigns both out parameters, so whatever it reports, including a
                // Fail, replaces the Success set above.
                docTypeKey = base.Validate(docTypeKey, aDSC, out OutputMessage, out result);

                return (decimal)docTypeKey;
            }
            catch (Exception ex)
            {
                // Any exception, for example from a null aDSC, is logged and becomes the message
                // as full exception text, with Fail and -1.
                Logger.Log(124485, " Exception: " + ex.ToString());
                OutputMessage = ex.ToString();
                result = ResultType.Fail;
                return -1;
            }
        }

        /// <summary>
        /// List contains the Resolved document keys.
		/// 1. Builds a PPS code list 
        /// 2. Builds a Procedure code list
        /// 3. Builds a Study_Series_key list
        /// 4. Check if any document (for the abstraction type, BIRADS key) matches with the list
        /// 5. There can be several documents associated, return all
        /// </summary>
        public override List<decimal> Resolve(decimal docTypeKey, Datastore.WebReference.DataSetContainer aDSC, out string OutputMessage, out ResultType result)
        {
            // Only an exception changes these, so an empty list with Success means no document
            // matched.
            OutputMessage = "";
            result = ResultType.Success;

            try
            {
                List<decimal> resolvedDocKeys = new List<decimal>();

                //PPS code list
                List<decimal> ppsCodeList = new List<decimal>();
                //Study series key list
                List<decimal> studySeriesKeyList = new List<decimal>();

                //Fill PPS code list
                for (int ppsIndex = 0; ppsIndex < aDSC.ppsDetail.PPS.Rows.Count; ppsIndex++)
                {
                    // This relies on ppsDetail being present, as Validate checks; a PPS row with
                    // its own code key contributes it directly.
                    if (!aDSC.ppsDetail.PPS[ppsIndex].IsPPS_CODE_KEYNull())
                    {
                        ppsCodeList.Add(aDSC.ppsDetail.PPS[ppsIndex].PPS_CODE_KEY);
                    }
                    else
                    {
                        // Without a code key, the PPS falls back to the first SPS_X_PPS link for
                        // its PPS_KEY and then to the first SPS row with that SPS_ID, whose SPS
                        // code is used; for PPS_KEY 12 the filter reads "PPS_KEY = 12".
                        SPSDetail.SPS_X_PPSRow[] spsXppsRows = (SPSDetail.SPS_X_PPSRow[])aDSC.spsDetail.SPS_X_PPS.Select("PPS_KEY = " + aDSC.ppsDetail.PPS[ppsIndex].PPS_KEY);

                        // With no link or no SPS row, this PPS contributes no code and the loop
                        // moves on.
                        if (spsXppsRows.Length > 0)
                        {
                            SPSDetail.SPSRow[] spsRows = (SPSDetail.SPSRow[])aDSC.spsDetail.SPS.Select("SPS_ID = " + spsXppsRows[0].SPS_ID);

                            if (spsRows.Length > 0)
                            {
                                ppsCodeList.Add(spsRows[0].SPS_CODE_KEY);
                            }
                        }
                    }
                }
                //Fill procedure codes
                List<decimal> rpCodeList = new List<decimal>();
                // Every requested procedure adds its code, and its study series key only where one
                // is set; the lists are used only for Contains, so duplicates do no harm.
                foreach (SPSDetail.REQUESTED_PROCEDURERow row in aDSC.spsDetail.REQUESTED_PROCEDURE)
                {
                    rpCodeList.Add(row.RP_CODE_KEY);
                    if (!row.IsSTUDY_SERIES_KEYNull())
                    {
                        studySeriesKeyList.Add(row.STUDY_SERIES_KEY);
                    }
                }

                // The new instance only supplies DataSetName; the shared lookup table from the
                // data store replaces it.
                Birads birads = new Birads();
                birads = (Birads)RISDataStore.getInstance().getLookupTable(birads.DataSetName);
                
                // Filters auto texts on the document type and the first PPS row's BIRADS key, then
                // appends the language clause; docTypeKey 5 and BIRADS key 3 compare those columns
                // to 5 and 3.
                Birads.BIRADS_X_AUTO_TEXTRow[] autoTexts = (Birads.BIRADS_X_AUTO_TEXTRow[])birads.BIRADS_X_AUTO_TEXT.Select(
                    birads.BIRADS_X_AUTO_TEXT.DOCUMENT_TYPE_KEYColumn + " = " + docTypeKey +
                    " AND " + birads.BIRADS_X_AUTO_TEXT.BIRADS_KEYColumn + " = " + aDSC.ppsDetail.PPS[0].BIRADS_KEY + GetLanguageFilter(aDSC));

                Document document = new Document();
                document = (Document)RISDataStore.getInstance().getLookupTable(document.DataSetName);

                // For each auto text, the active documents of the same type and language are
                // checked against the three collected lists.
                foreach (Birads.BIRADS_X_AUTO_TEXTRow abText in autoTexts)
                {
                    Document.DOCUMENTRow[] documentRows = (Document.DOCUMENTRow[])document.DOCUMENT.Select(
                        document.DOCUMENT.DOCUMENT_TYPE_KEYColumn + " = " + docTypeKey + " AND " +
                        document.DOCUMENT.AUTO_TEXT_KEYColumn + " = " + abText.AUTO_TEXT_KEY + " AND ACTIVE = 'Y'" + GetLanguageFilter(aDSC));
                    foreach (Document.DOCUMENTRow documentRow in documentRows)
                    {
                        Document.DOCUMENT_X_SPS_CODERow[] spsCodeRows = documentRow.GetDOCUMENT_X_SPS_CODERows();
                        
                        foreach (Document.DOCUMENT_X_SPS_CODERow spsCodeRow in spsCodeRows)
                        {
                            // A document linked to any collected PPS or SPS code qualifies.
                            if (ppsCodeList.Contains(spsCodeRow.SPS_CODE_KEY))
                            {
                                // The Contains check keeps each document key once even when
                                // several links or auto texts match it.
                                if (!resolvedDocKeys.Contains(documentRow.DOCUMENT_KEY))
                                {
                                    resolvedDocKeys.Add(documentRow.DOCUMENT_KEY);
                                }
                            }
                        }

                        Document.DOCUMENT_X_RP_CODERow[] rpRows = documentRow.GetDOCUMENT_X_RP_CODERows();
                        

                        foreach (Document.DOCUMENT_X_RP_CODERow rpRow in rpRows)
                        {
                            // A requested procedure code match qualifies a document on its own.
                            if (rpCodeList.Contains(rpRow.RP_CODE_KEY))
                            {
                                if (!resolvedDocKeys.Contains(documentRow.DOCUMENT_KEY))
                                {
                                    resolvedDocKeys.Add(documentRow.DOCUMENT_KEY);
                                }
                            }
                        }


                        Document.DOCUMENT_X_STUDY_SERIESRow[] studySeriesRows = documentRow.GetDOCUMENT_X_STUDY_SERIESRows();
                        foreach (Document.DOCUMENT_X_STUDY_SERIESRow studySeriesRow in studySeriesRows)
                        {
                            // A study series key match qualifies a document too.
                            if (studySeriesKeyList.Contains(studySeriesRow.STUDY_SERIES_KEY))
                            {
                                if(!resolvedDocKeys.Contains(documentRow.DOCUMENT_KEY))
                            {
                                resolvedDocKeys.Add(documentRow.DOCUMENT_KEY);
                            }
                            }
                        }
                        
                    }
                }

                // Keys are in the order that the auto-text and document Select calls return rows.
                return resolvedDocKeys;
            }
            catch (Exception ex)
            {
                // Failure returns null rather than an empty list, so callers must check result or
                // null before using the list.
                Logger.Log(124465, "Document type key: " + docTypeKey.ToString() + " Exception: " + ex.ToString());
                OutputMessage = ex.ToString();
                result = ResultType.Fail;
                return null;
            }
        }


        /// <summary>
        /// Builds the trailing AND clause for the Select filters, taking the column name from the
        /// PERSON table's language column.
        /// </summary>
        private string GetLanguageFilter(Datastore.WebReference.DataSetContainer aDSC)
        {
            string filter = string.Empty;
            // When patient-language lay letters are on, the first PERSON row's language is used,
            // with the system default if it is unset. When the setting is off, the default is
            // used. Patient language 2 gives " AND (<column> = 2)".
            if (GUIConfiguration.getInstance().PatientLanguageLayLetters)
            {
                // The first PERSON row must exist; without patient detail this throws and the
                // caller's catch reports Fail.
                if (aDSC.patientDetail.PERSON[0].IsLANGUAGE_KEYNull())
                {
                    filter = " AND (" + aDSC.patientDetail.PERSON.LANGUAGE_KEYColumn.ColumnName + " = " + GUIConfiguration.getInstance().DefaultSystemLanguageKey + ")";
                }
                else
                {
                    filter = " AND (" + aDSC.patientDetail.PERSON.LANGUAGE_KEYColumn.ColumnName + " = " + aDSC.patientDetail.PERSON[0].LANGUAGE_KEY + ")";
                }
            }
            else
            {
                filter = " AND (" + aDSC.patientDetail.PERSON.LANGUAGE_KEYColumn.ColumnName + " = " + GUIConfiguration.getInstance().DefaultSystemLanguageKey + ")";
            }

            return filter;
        }

        #endregion
    }
}
