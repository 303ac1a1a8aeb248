/*
 * Provides static helpers for document distribution: they translate delivery method keys from
 * GUIConfiguration to one-letter codes and back, pick an available delivery method, queue a system
 * email as a document archive transaction, and match interpretation documents or auto-text
 * patterns against the procedures held in a DataSetContainer. The matching methods each gather SPS
 * code keys from PPS rows (falling back through SPS_X_PPS to SPS), plus RP code keys and study
 * series keys from requested procedures. They then filter lookup tables fetched from RISDataStore
 * with DataTable.Select expressions. Those expressions are extended by GetLanguageFilter,
 * GetOrgStructureFilter and GetOrgStructureSort, which all branch on the same three document
 * types: diagnostic report, CRN letter and CRN SMS letter. FreeDSCList disposes the datasets of a
 * container list and empties it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velneto.RISr2.r2Common.Utils;
using Velneto.RISr2.Common;
using System.Data;
using Velneto.RISr2.Datastore;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.Logging;


namespace Velneto.RISr2.DocumentDistribution
{
    /// <summary>
    /// Stateless helper class; every member is static and reads shared configuration through
    /// GUIConfiguration.getInstance() and cached lookup tables through RISDataStore.getInstance().
    /// </summary>
    public static class DistributionUtils
    {
        /// <summary>
        /// One-letter delivery codes produced by DeliveryMethodKeyToCodeTransalator and accepted by
        /// DeliveryMethodCodeToKeyTransalator.
        /// </summary>
        public const string PRINT_DELIVERY_CODE = "P";
        public const string EMAIL_DELIVERY_CODE = "E";
        public const string FAX_DELIVERY_CODE = "F";

        /// <summary>
        /// Public two-letter history category codes.
        /// </summary>
        public const string DIAGNOSTIC_REPORTS_HISTORY_CODE = "DR";
        public const string PATIENT_LETTERS_HISTORY_CODE = "PL";
        public const string ORDER_REQUISITION_HISTORY_CODE = "OR";
        public const string LABELS_HISTORY_CODE = "LB";

        

        /// <summary>
        /// translate distribution method key from SYSTEM_CONFIGURATION to code
        /// </summary>
        /// <param name="distMethod">distribution method key, from SYSTEM_CONFIGURATION</param>
        /// <returns>distribution method code</returns>
        public static string DeliveryMethodKeyToCodeTransalator(decimal distMethod)
        {
            // Stays empty when the key matches none of the three configured keys, so callers get
            // "" for an unknown method; if two configured keys were equal, the earlier branch wins
            // (email, then fax, then print).
            string retVal = string.Empty;

            if (distMethod == GUIConfiguration.getInstance().EmailDeliveryMethodKey)
            {
                retVal = EMAIL_DELIVERY_CODE;
            }
            else if (distMethod == GUIConfiguration.getInstance().FaxDeliveryMethodKey)
            {
                retVal = FAX_DELIVERY_CODE;
            }
            else if (distMethod == GUIConfiguration.getInstance().PrintDeliveryMethodKey)
            {
                retVal = PRINT_DELIVERY_CODE;
            }

            return retVal;
        }

        /// <summary>
        /// Inverse of the key-to-code translation: returns the configured key for "E", "F" or "P",
        /// and null for any other code; a null code also matches no case and yields null.
        /// </summary>
        public static decimal? DeliveryMethodCodeToKeyTransalator(string deliveryMethodCode)
        {
            decimal? retVal = null;
            switch (deliveryMethodCode)
            {
                case EMAIL_DELIVERY_CODE:
                    retVal = GUIConfiguration.getInstance().EmailDeliveryMethodKey;
                    break;
                case FAX_DELIVERY_CODE:
                    retVal = GUIConfiguration.getInstance().FaxDeliveryMethodKey;
                    break;
                case PRINT_DELIVERY_CODE:
                    retVal = GUIConfiguration.getInstance().PrintDeliveryMethodKey;
                    break;
            }
            return retVal;
        }
        /// <summary>
        /// Checks if the default delivery method is avaible for current requisition and reassign another otherwise  
        /// </summary>
        /// <param name="defaultDeliveryMethodCode">default delivery method</param>
        /// <returns></returns>
        public static string GetDefaultAvailableDeliveryMethodCode(string defaultDeliveryMethodCode, string[] availableDeliveryMethodsCodes)
        {
            // A null or empty list leaves the default untouched; otherwise a default not in the
            // list is replaced by the first entry, e.g. default "E" with available {"P","F"}
            // returns "P", and a null default with {"F"} returns "F".
            if (availableDeliveryMethodsCodes != null && availableDeliveryMethodsCodes.Length > 0)
            {
                if (!availableDeliveryMethodsCodes.Contains(defaultDeliveryMethodCode))
                {
                    defaultDeliveryMethodCode = availableDeliveryMethodsCodes[0];
                }
            }
            return defaultDeliveryMethodCode;
        }

        public static void EmailSystemMessage(string sendTo, string subject, string body)
        {
            // The recipient is checked before any rows are built, so an empty address throws a
            // plain Exception and nothing is posted.
            if (string.IsNullOrEmpty(sendTo))
            {
                throw new Exception("SendTo is null/empty");
            }
            // Builds a fresh DocumentArchive dataset holding one archive row and one email
            // distribution row, then hands the whole dataset to the datastore in a single
            // PostDocumentTransaction call.
            DocumentArchive DA = new DocumentArchive();

            DocumentArchive.DOCUMENT_ARCHIVERow DA_row = DA.DOCUMENT_ARCHIVE.NewDOCUMENT_ARCHIVERow();
            DocumentArchive.DOC_ARCHIVE_DISTRIBUTIONRow DAD_row = DA.DOC_ARCHIVE_DISTRIBUTION.NewDOC_ARCHIVE_DISTRIBUTIONRow();

            DA_row.CREATION_DATE = DateTime.Now;
            // Links the distribution row to the archive row by copying the key the archive row
            // received when it was created; this must follow NewDOCUMENT_ARCHIVERow so both rows
            // carry the same key.
            DAD_row.DOCUMENT_ARCHIVE_KEY = DA_row.DOCUMENT_ARCHIVE_KEY;
            // Marks the distribution as email by using the configured email delivery method key
            // rather than the "E" code.
            DAD_row.PREFERRED_DELIVERY_METHOD_KEY = GUIConfiguration.getInstance().EmailDeliveryMethodKey;

            DAD_row.COPIES = 1;
            DAD_row.SENT_TO = sendTo;
            DAD_row.SUBJECT = subject;
            DAD_row.BODY = body;

            // The parent archive row is added before the distribution row that refers to its key.
            DA.DOCUMENT_ARCHIVE.AddDOCUMENT_ARCHIVERow(DA_row);
            DA.DOC_ARCHIVE_DISTRIBUTION.AddDOC_ARCHIVE_DISTRIBUTIONRow(DAD_row);
            RISDataStore.getInstance().PostDocumentTransaction(DA);


        }

        /// <summary>
        /// Simple value pair of a file name and a map name.
        /// </summary>
        public struct DiagnosticReportFiles
        {
            public string FileName { get; set; }

            public string MapName { get; set; }
        }

        /// <summary>
        /// Returns active DOCUMENT rows of the given type whose auto text is tied to the
        /// interpretation type and which are linked to the container's procedures by SPS code, RP
        /// code or study series. It returns an empty list when no auto text is configured, and null
        /// when any exception occurs.
        /// </summary>
        public static List<Document.DOCUMENTRow> FindInterpretationDocument(decimal interpretationTypeKey, decimal DocumentTypeKey, DataSetContainer aDSC)
        {
            try
            {
                var interpretationLetters = new List<Document.DOCUMENTRow>();
                var spsCodeKeyList = new List<decimal>();

                //collect all sps code from the PPS
                for (int ppsCount = 0; ppsCount < aDSC.ppsDetail.PPS.Rows.Count; ppsCount++)
                {
                    // it is possible that the PPS_X_SPS_ID is null in PPS table.
                    // if the PPS_SPS_ID is null, then we need to find SPS in SPS_X_PPS table
                    if (!aDSC.ppsDetail.PPS[ppsCount].IsPPS_CODE_KEYNull())
                    {
                        // add the code in
                        spsCodeKeyList.Add(aDSC.ppsDetail.PPS[ppsCount].PPS_CODE_KEY);  
                    }
                    else
                    {
                        //get the SPS_X_PPS to find out what SPS is mapped to this PPS.
                        SPSDetail.SPS_X_PPSRow[] spsXppsRows = (SPSDetail.SPS_X_PPSRow[])aDSC.spsDetail.SPS_X_PPS.Select("PPS_KEY = " + aDSC.ppsDetail.PPS[ppsCount].PPS_KEY);
                        // Only the first SPS_X_PPS mapping for the PPS is followed; a PPS with no
                        // code key and no mapping, or with a mapping to a missing SPS, contributes
                        // no code.
                        if (spsXppsRows.Length > 0)
                        {
                            //use the same SPS ID to find the SPS.
                            SPSDetail.SPSRow[] spsRow = (SPSDetail.SPSRow[])aDSC.spsDetail.SPS.Select("SPS_ID = " + spsXppsRows[0].SPS_ID);
                            if (spsRow.Length > 0)
                            {
                                //get the code and add it in the return list.
                                spsCodeKeyList.Add(spsRow[0].SPS_CODE_KEY);
                            }
                        }
                    }
                }

                // collect info from requested procedures
                var rpCodeList = new List<decimal>();
                // Every requested procedure adds its RP code, but series keys are added only when
                // present; duplicates are harmless because the lists are only probed with
                // Contains.
                var seriesKeyList = new List<decimal>();
                foreach (SPSDetail.REQUESTED_PROCEDURERow rpRow in aDSC.spsDetail.REQUESTED_PROCEDURE)
                {
                    rpCodeList.Add(rpRow.RP_CODE_KEY);
                    if (!rpRow.IsSTUDY_SERIES_KEYNull())
                    {
                        seriesKeyList.Add(rpRow.STUDY_SERIES_KEY);
                    }
                }

                Logger.LogDebug("FindInterpretationDocument - SPS Codes : " + string.Join(",", spsCodeKeyList.Select(key => key.ToString()).ToArray()), LogHandler.Layers.Document);
                Logger.LogDebug("FindInterpretationDocument - RP Codes : " + string.Join(",", rpCodeList.Select(key => key.ToString()).ToArray()), LogHandler.Layers.Document);
                Logger.LogDebug("FindInterpretationDocument - Series Keys : " + string.Join(",", seriesKeyList.Select(key => key.ToString()).ToArray()), LogHandler.Layers.Document);

                // Get the auto texts for the interpretation type that we are interested in
                InterpretationType autoTexts = new InterpretationType();
                // The new InterpretationType instance only supplies DataSetName; it is replaced by
                // the shared lookup table from the datastore.
                autoTexts = (InterpretationType)RISDataStore.getInstance().getLookupTable(autoTexts.DataSetName);
                // Column objects are concatenated by name, so with DocumentTypeKey 5 and
                // interpretationTypeKey 12 the filter reads "DOCUMENT_TYPE_KEY = 5 AND
                // INTERPRETATION_TYPE_KEY = 12", followed by the patient language clause when the
                // document type needs one.
                InterpretationType.INTERP_TYPE_X_AUTO_TEXTRow[] rows = (InterpretationType.INTERP_TYPE_X_AUTO_TEXTRow[])autoTexts.INTERP_TYPE_X_AUTO_TEXT.Select(autoTexts.INTERP_TYPE_X_AUTO_TEXT.DOCUMENT_TYPE_KEYColumn + " = " + DocumentTypeKey + " AND " + autoTexts.INTERP_TYPE_X_AUTO_TEXT.INTERPRETATION_TYPE_KEYColumn + " = " + interpretationTypeKey + GetLanguageFilter(DocumentTypeKey, aDSC));

                // No configured auto text gives an empty list, not null, so callers can tell
                // "nothing configured" apart from the null returned on error.
                if (rows.Length == 0)
                {
                    Logger.LogWarning("FindInterpretationDocument - No auto text was associated with interpretation type key :" + interpretationTypeKey, LogHandler.Layers.Document);
                    return interpretationLetters;
                }

                Logger.LogDebug("FindInterpretationDocument - Auto texts keys that are associated to interpretation type key " + interpretationTypeKey + " are : " + string.Join(",", rows.Select(key => key.AUTO_TEXT_KEY.ToString()).ToArray()), Velneto.RISr2.Logging.LogHandler.Layers.Document);

                Document document = new Document();
                document = (Document)RISDataStore.getInstance().getLookupTable(document.DataSetName);

                //Locate "active" lay letters for the keys we are interested in
                foreach (InterpretationType.INTERP_TYPE_X_AUTO_TEXTRow autoTextRow in rows)
                {
                    // Each auto text contributes active documents of the requested type, narrowed
                    // by language and org structure; for diagnostic report and CRN types the sort
                    // returns them by ORG_STRUCTURE_KEY descending, which sets their order in the
                    // result.
                    Document.DOCUMENTRow[] documentRows = (Document.DOCUMENTRow[])document.DOCUMENT.Select(document.DOCUMENT.DOCUMENT_TYPE_KEYColumn + " = " + DocumentTypeKey + " AND " + document.DOCUMENT.AUTO_TEXT_KEYColumn + " = " + autoTextRow.AUTO_TEXT_KEY + " AND ACTIVE = 'Y'" + GetLanguageFilter(DocumentTypeKey, aDSC) + GetOrgStructureFilter(DocumentTypeKey, aDSC), GetOrgStructureSort(DocumentTypeKey));

                    Logger.LogDebug("FindInterpretationDocument - Document keys that contain auto text key " + autoTextRow.AUTO_TEXT_KEY + " are : " + string.Join(",", documentRows.Select(key => key.DOCUMENT_KEY.ToString()).ToArray()), Velneto.RISr2.Logging.LogHandler.Layers.Document);

                    foreach (Document.DOCUMENTRow drow in documentRows)
                    {
                        // collect the lay letters based on the sps
                        Document.DOCUMENT_X_SPS_CODERow[] SPSCodeRows = drow.GetDOCUMENT_X_SPS_CODERows();
                        // A document qualifies if any of its SPS, RP or series links matches; the
                        // Contains check on the result keeps it from being added twice, whether
                        // the repeat match comes from another link or from another auto text row.
                        foreach (Document.DOCUMENT_X_SPS_CODERow SPSCodeRow in SPSCodeRows)
                        {
                            if (spsCodeKeyList.Contains(SPSCodeRow.SPS_CODE_KEY) && !interpretationLetters.Contains(drow))
                            {
                                interpretationLetters.Add(drow);
                            }
                        }


                        // find the lay letters based on the rp code
                        var RPCodeRows = drow.GetDOCUMENT_X_RP_CODERows();
                        foreach (var RPCodeRow in RPCodeRows)
                        {
                            if (rpCodeList.Contains(RPCodeRow.RP_CODE_KEY) && !interpretationLetters.Contains(drow))
                            {
                                interpretationLetters.Add(drow);
                            }
                        }

                        //find the lay letters based on the series key.
                        Document.DOCUMENT_X_STUDY_SERIESRow[] StudySeriesRows = drow.GetDOCUMENT_X_STUDY_SERIESRows();
                        foreach (Document.DOCUMENT_X_STUDY_SERIESRow StudySeriesRow in StudySeriesRows)
                        {
                            if (seriesKeyList.Contains(StudySeriesRow.STUDY_SERIES_KEY) && !interpretationLetters.Contains(drow))
                            {
                                interpretationLetters.Add(drow);
                            }
                        }

                    }
                }

                Logger.LogDebug("FindInterpretationDocument - Document keys that are associated to current SPS code/RP code/series key are: " + string.Join(",", interpretationLetters.Select(key => key.DOCUMENT_KEY.ToString()).ToArray()), Logger.Layers.Document);

                return interpretationLetters;
            }
            catch(Exception ex)
            {
                // Any failure, including a missing PERSON or PPS row used by the filter helpers,
                // is logged here and turned into a null result.
                Velneto.RISr2.Logging.Logger.LogError("Interpretation type key: " + interpretationTypeKey.ToString() + " Exception: " + ex, Velneto.RISr2.Logging.LogHandler.Layers.Document);
                return null;
            }
        }

        /// <summary>
        /// Returns at most one AUTO_TEXT_KEY per auto text configured for the interpretation type
        /// on diagnostic reports, keeping only auto texts linked to one of the container's SPS
        /// codes. Unlike FindInterpretationDocument, RP codes and series are not consulted. It
        /// returns an empty list when nothing is configured and null on exception.
        /// </summary>
        public static List<decimal> FindInterpretationReportBody(decimal interpretationTypeKey, DataSetContainer aDSC)
        {

            try
            {
                var bodyPattern = new List<decimal>();
                var spsCodeKeyList = new List<decimal>();
                //collect all sps code from the PPS

                for (int ppsCount = 0; ppsCount < aDSC.ppsDetail.PPS.Rows.Count; ppsCount++)
                {
                    // it is possible that the PPS_X_SPS_ID is null in PPS table.
                    // if the PPS_SPS_ID is null, then we need to find SPS in SPS_X_PPS table
                    if (!aDSC.ppsDetail.PPS[ppsCount].IsPPS_CODE_KEYNull())
                    {
                        // add the code in
                        spsCodeKeyList.Add(aDSC.ppsDetail.PPS[ppsCount].PPS_CODE_KEY);
                    }
                    else
                    {
                        //get the SPS_X_PPS to find out what SPS is mapped to this PPS.
                        SPSDetail.SPS_X_PPSRow[] spsXppsRows = (SPSDetail.SPS_X_PPSRow[])aDSC.spsDetail.SPS_X_PPS.Select("PPS_KEY = " + aDSC.ppsDetail.PPS[ppsCount].PPS_KEY);
                        if (spsXppsRows.Length > 0)
                        {
                            //use the same SPS ID to find the SPS.
                            SPSDetail.SPSRow[] spsRow = (SPSDetail.SPSRow[])aDSC.spsDetail.SPS.Select("SPS_ID = " + spsXppsRows[0].SPS_ID);
                            if (spsRow.Length > 0)
                            {
                                //get the code and add it in the return list.
                                spsCodeKeyList.Add(spsRow[0].SPS_CODE_KEY);
                            }
                        }
                    }
                }

                Velneto.RISr2.Logging.Logger.LogDebug("FindInterpretationReportBody - SPS Codes : " + string.Join(",", spsCodeKeyList.Select(key => key.ToString()).ToArray()), Velneto.RISr2.Logging.LogHandler.Layers.Document);

                InterpretationType autoTexts = new InterpretationType();
                autoTexts = (InterpretationType)RISDataStore.getInstance().getLookupTable(autoTexts.DataSetName);

                // The configured diagnostic report type is converted from its stored form; a
                // non-numeric value throws and ends in the catch, giving null.
                decimal documentTypeKey =Convert.ToDecimal( GUIConfiguration.getInstance().DocumentTypeDiagnosticReport);

                // Because the type is the diagnostic report, GetLanguageFilter returns an empty
                // string here and no language clause is added.
                InterpretationType.INTERP_TYPE_X_AUTO_TEXTRow[] rows = (InterpretationType.INTERP_TYPE_X_AUTO_TEXTRow[])autoTexts.INTERP_TYPE_X_AUTO_TEXT.Select(autoTexts.INTERP_TYPE_X_AUTO_TEXT.DOCUMENT_TYPE_KEYColumn + " = " + documentTypeKey + " AND " + autoTexts.INTERP_TYPE_X_AUTO_TEXT.INTERPRETATION_TYPE_KEYColumn + " = " + interpretationTypeKey + GetLanguageFilter(documentTypeKey, aDSC));

                if (rows.Length == 0)
                {
                    Velneto.RISr2.Logging.Logger.LogWarning("FindInterpretationReportBody - No auto text was associated with interpretation type key :" + interpretationTypeKey, Velneto.RISr2.Logging.LogHandler.Layers.Document);
                    return bodyPattern;
                }
                Velneto.RISr2.Logging.Logger.LogDebug("FindInterpretationReportBody - Auto texts keys that are associated to interpretation type key " + interpretationTypeKey + " are : " + string.Join(",", rows.Select(key => key.AUTO_TEXT_KEY.ToString()).ToArray()), Velneto.RISr2.Logging.LogHandler.Layers.Document);

                AutoText autotext = new AutoText();
                autotext = (AutoText)RISDataStore.getInstance().getLookupTable(autotext.DataSetName);
                //The patterns list is already ordered properly so we don't need to operate.  Just need to locate proper pattern
                foreach (InterpretationType.INTERP_TYPE_X_AUTO_TEXTRow autoTextRow in rows)
                {

                    // Filters AUTO_TEXT_X_SPS using the AUTO_TEXT table's key column name, which
                    // depends on both tables naming the key column the same way.
                    AutoText.AUTO_TEXT_X_SPSRow[] atXspsRows = (AutoText.AUTO_TEXT_X_SPSRow[])autotext.AUTO_TEXT_X_SPS.Select(autotext.AUTO_TEXT.AUTO_TEXT_KEYColumn + " = " + autoTextRow.AUTO_TEXT_KEY);
                    foreach (var atXspsRow in atXspsRows)
                    {
                        // Every row selected above shares the same AUTO_TEXT_KEY, so the first SPS
                        // match is enough and the break stops the search; e.g. auto texts 7 and 9
                        // with only 7 linked to a present SPS code yield [7], in the order the
                        // auto text rows were returned.
                        if (spsCodeKeyList.Contains(atXspsRow.SPS_CODE_KEY) && !bodyPattern.Contains(atXspsRow.AUTO_TEXT_KEY))
                        {
                            bodyPattern.Add(atXspsRow.AUTO_TEXT_KEY);
                            break;
                        }
                    }

                    

                }

                Velneto.RISr2.Logging.Logger.LogDebug("FindInterpretationReportBody - Document keys that are associated to current SPS code/RP code/series key are: " + string.Join(",", bodyPattern.Select(key => key.ToString()).ToArray()), Velneto.RISr2.Logging.LogHandler.Layers.Document);

                return bodyPattern;
            }
            catch (Exception ex)
            {
                Velneto.RISr2.Logging.Logger.LogError("FindInterpretationReportBody - Interpretation type key: " + interpretationTypeKey.ToString() + " Exception: " + ex.ToString(), Velneto.RISr2.Logging.LogHandler.Layers.Document);
                return null;
            }

        }

        /// <summary>
        /// A missing key counts as valid. Otherwise the key must name an active document of the
        /// configured interpretation lay letter type that is linked to the container by SPS code,
        /// RP code or study series. Exceptions are logged as warnings and give false.
        /// </summary>
        public static bool IsValidInterpretationLetterKey(decimal? interpretationLetterKey, DataSetContainer aDSC)
        {
            try
            {
                if (!interpretationLetterKey.HasValue)
                {
                    Velneto.RISr2.Logging.Logger.LogDebug("IsValidInterpretationLetterKey - interpretation letter key is empty", Velneto.RISr2.Logging.LogHandler.Layers.Document);
                    return true;
                }

                decimal interpretationLetterDocumentTypeKey = 0;
                decimal tempVariable = 0;

                // If the configured type is not numeric, the type key stays 0, and the select
                // below then matches only documents whose type key is 0.
                if (decimal.TryParse(GUIConfiguration.getInstance().DocumentTypeInterpretationLayLetter, out tempVariable))
                    interpretationLetterDocumentTypeKey = tempVariable;
                else
                    Velneto.RISr2.Logging.Logger.LogWarning("IsValidInterpretationLetterKey - DocumentTypeInterpretationLayLetter configuration has invalid value.", Velneto.RISr2.Logging.LogHandler.Layers.Document);

                Document document = new Document();
                document = (Document)RISDataStore.getInstance().getLookupTable(document.DataSetName);
                // Only the key, active flag and document type are checked here; no language or
                // org-structure clause is added, unlike FindInterpretationDocument.
                Document.DOCUMENTRow[] documents = (Document.DOCUMENTRow[])document.DOCUMENT.Select(document.DOCUMENT.DOCUMENT_KEYColumn + " = " + interpretationLetterKey + " and " + document.DOCUMENT.ACTIVEColumn + "= 'Y' and "+ document.DOCUMENT.DOCUMENT_TYPE_KEYColumn+" = " + interpretationLetterDocumentTypeKey);

                // A key that is inactive, of another type or absent from the lookup table fails
                // right away, before any procedure data is gathered.
                if (documents.Length == 0)
                {
                    Velneto.RISr2.Logging.Logger.LogWarning("IsValidInterpretationLetterKey - interpretation letter key is a not valid interpretation lay letter or does not match patient language. interpretation type key :" + interpretationLetterKey.Value, Velneto.RISr2.Logging.LogHandler.Layers.Document);
                    return false;
                }

                var spsCodeKeyList = new List<decimal>();

                //collect all sps code from the PPS
                for (int ppsCount = 0; ppsCount < aDSC.ppsDetail.PPS.Rows.Count; ppsCount++)
                {
                    // it is possible that the PPS_X_SPS_ID is null in PPS table.
                    // if the PPS_SPS_ID is null, then we need to find SPS in SPS_X_PPS table
                    if (!aDSC.ppsDetail.PPS[ppsCount].IsPPS_CODE_KEYNull())
                    {
                        // add the code in
                        spsCodeKeyList.Add(aDSC.ppsDetail.PPS[ppsCount].PPS_CODE_KEY);
                    }
                    else
                    {
                        //get the SPS_X_PPS to find out what SPS is mapped to this PPS.
                        SPSDetail.SPS_X_PPSRow[] spsXppsRows = (SPSDetail.SPS_X_PPSRow[])aDSC.spsDetail.SPS_X_PPS.Select("PPS_KEY = " + aDSC.ppsDetail.PPS[ppsCount].PPS_KEY);
                        if (spsXppsRows.Length > 0)
                        {
                            //use the same SPS ID to find the SPS.
                            SPSDetail.SPSRow[] spsRow = (SPSDetail.SPSRow[])aDSC.spsDetail.SPS.Select("SPS_ID = " + spsXppsRows[0].SPS_ID);
                            if (spsRow.Length > 0)
                            {
                                //get the code and add it in the return list.
                                spsCodeKeyList.Add(spsRow[0].SPS_CODE_KEY);
                            }
                        }
                    }
                }

                // collect info from requested procedures
                var rpCodeList = new List<decimal>();
                var seriesKeyList = new List<decimal>();
                foreach (SPSDetail.REQUESTED_PROCEDURERow rpRow in aDSC.spsDetail.REQUESTED_PROCEDURE)
                {
                    rpCodeList.Add(rpRow.RP_CODE_KEY);
                    if (!rpRow.IsSTUDY_SERIES_KEYNull())
                    {
                        seriesKeyList.Add(rpRow.STUDY_SERIES_KEY);
                    }
                }

                Logger.LogDebug("IsValidInterpretationLetterKey - SPS Codes : " + string.Join(",", spsCodeKeyList.Select(key => key.ToString()).ToArray()), LogHandler.Layers.Document);
                Logger.LogDebug("IsValidInterpretationLetterKey - RP Codes : " + string.Join(",", rpCodeList.Select(key => key.ToString()).ToArray()), LogHandler.Layers.Document);
                Logger.LogDebug("IsValidInterpretationLetterKey - Series Keys : " + string.Join(",", seriesKeyList.Select(key => key.ToString()).ToArray()), LogHandler.Layers.Document);

                //Locate "active" lay letters for the keys we are interested in
                Document.DOCUMENT_X_SPS_CODERow[] SPSCodeRows = documents[0].GetDOCUMENT_X_SPS_CODERows();
                foreach (Document.DOCUMENT_X_SPS_CODERow SPSCodeRow in SPSCodeRows)
                {
                    if (spsCodeKeyList.Contains(SPSCodeRow.SPS_CODE_KEY))
                    {
                        Velneto.RISr2.Logging.Logger.LogDebug("IsValidInterpretationLetterKey - interpretation letter key is valid. interpretation type key :" + interpretationLetterKey.Value, Velneto.RISr2.Logging.LogHandler.Layers.Document);
                        return true;
                    }
                }

                var RPCodeRows = documents[0].GetDOCUMENT_X_RP_CODERows();
                foreach (var RPCodeRow in RPCodeRows)
                {
                    if (rpCodeList.Contains(RPCodeRow.RP_CODE_KEY))
                    {
                        Velneto.RISr2.Logging.Logger.LogDebug("IsValidInterpretationLetterKey - interpretation letter key is valid. interpretation type key :" + interpretationLetterKey.Value, Velneto.RISr2.Logging.LogHandler.Layers.Document);
                        return true;
                    }
                }

                Document.DOCUMENT_X_STUDY_SERIESRow[] StudySeriesRows = documents[0].GetDOCUMENT_X_STUDY_SERIESRows();
                foreach (Document.DOCUMENT_X_STUDY_SERIESRow StudySeriesRow in StudySeriesRows)
                {
                    if (seriesKeyList.Contains(StudySeriesRow.STUDY_SERIES_KEY))
                    {
                        Velneto.RISr2.Logging.Logger.LogDebug("IsValidInterpretationLetterKey - interpretation letter key is valid. interpretation type key :" + interpretationLetterKey.Value, Velneto.RISr2.Logging.LogHandler.Layers.Document);
                        return true;
                    }
                }

                // Reached only when the document exists but none of its three link kinds matches
                // the container's procedures.
                Velneto.RISr2.Logging.Logger.LogWarning("IsValidInterpretationLetterKey - interpretation letter key is is not associated with selected study. interpretation type key :" + interpretationLetterKey.Value, Velneto.RISr2.Logging.LogHandler.Layers.Document);

                return false;
            }
            catch (Exception ex)
            {
                // Errors are treated as "not valid" rather than rethrown.
                Velneto.RISr2.Logging.Logger.LogWarning("IsValidInterpretationLetterKey - Exception : "+ex, Velneto.RISr2.Logging.LogHandler.Layers.Document);
                return false;
            }
        }

        /// <summary>
        /// Builds a Select clause restricting rows to the patient's language or to rows with no
        /// language. Diagnostic reports and both CRN letter types get an empty string, meaning no
        /// language restriction. The column name comes from the PERSON table, so the clause works
        /// only on tables whose language column has the same name.
        /// </summary>
        public static string GetLanguageFilter(decimal DocumentTypeKey, DataSetContainer aDSC)
        {
            string languageFilter = string.Empty;

            if (
                DocumentTypeKey != Convert.ToDecimal(GUIConfiguration.getInstance().DocumentTypeDiagnosticReport)
                &&
                DocumentTypeKey != GUIConfiguration.getInstance().DocumentTypeCRNLetter
                && DocumentTypeKey != GUIConfiguration.getInstance().DocumentTypeCRNSmsLetter
                )
            {
                // Reads the first PERSON row, so the container must hold at least one person for
                // other document types; otherwise the index throws and the caller's catch handles
                // it.
                if (aDSC.patientDetail.PERSON[0].IsLANGUAGE_KEYNull())
                {
                    // A patient with no language falls back to the configured default system
                    // language, e.g. default key 1 gives " AND (LANGUAGE_KEY = 1 OR LANGUAGE_KEY
                    // IS NULL)".
                    languageFilter = " AND (" + aDSC.patientDetail.PERSON.LANGUAGE_KEYColumn.ColumnName + " = " + GUIConfiguration.getInstance().DefaultSystemLanguageKey + " OR " + aDSC.patientDetail.PERSON.LANGUAGE_KEYColumn.ColumnName + " IS NULL)";
                }
                else
                {
                    //only print patient specific i.e. language, lay letters
                    languageFilter = " AND (" + aDSC.patientDetail.PERSON.LANGUAGE_KEYColumn.ColumnName + " = " + aDSC.patientDetail.PERSON[0].LANGUAGE_KEY + " OR " + aDSC.patientDetail.PERSON.LANGUAGE_KEYColumn.ColumnName + " IS NULL)";
                }
            }

            
            Velneto.RISr2.Logging.Logger.LogDebug("GetLanguageFilter - LanguageFilter : " + languageFilter, Logger.Layers.Document);

            return languageFilter;
        }

        /// <summary>
        /// For diagnostic reports and both CRN letter types, builds a clause that keeps rows
        /// belonging to the modality's org structure (or its hierarchy) and rows with no org
        /// structure. Other types, a first PPS without a modality, or a modality key missing from
        /// the lookup table all yield an empty string.
        /// </summary>
        public static string GetOrgStructureFilter(decimal DocumentTypeKey, DataSetContainer aDSC)
        {
            string OrgStructureFilter = string.Empty;
            
            

            Velneto.RISr2.Logging.Logger.LogDebug("GetOrgStrurctureFilter - DocumentTypeKey : " + DocumentTypeKey, LogHandler.Layers.Document);

            if (DocumentTypeKey == Convert.ToDecimal(GUIConfiguration.getInstance().DocumentTypeDiagnosticReport)
                ||
                DocumentTypeKey == GUIConfiguration.getInstance().DocumentTypeCRNLetter
                || DocumentTypeKey == GUIConfiguration.getInstance().DocumentTypeCRNSmsLetter
                )
            {
                Modality.MODALITYRow modality = null;

                // Only the first PPS row's modality is used, so for these types the container must
                // hold at least one PPS row.
                if (!aDSC.ppsDetail.PPS[0].IsMODALITY_KEYNull())
                {
                    Modality modalityTable = new Modality();
                    modalityTable = (Modality)RISDataStore.getInstance().getLookupTable(modalityTable.DataSetName);
                    modality = modalityTable.MODALITY.FindByMODALITY_KEY(aDSC.ppsDetail.PPS[0].MODALITY_KEY);

                    string depts=string.Empty;
                    if(modality!=null)
                    {
                        // The hierarchy string is spliced verbatim into an IN (...) list below, so
                        // it must already be in a form valid inside that list.
                        depts = OrganizationStructureHelper.GetOrgHeirarchyFromSon(modality.ORG_STRUCTURE_KEY);

                        // With the flag off, a modality in org structure 40 gives " AND
                        // (ORG_STRUCTURE_KEY = 40 OR ORG_STRUCTURE_KEY is null)"; with it on, the
                        // equality becomes membership in the hierarchy list.
                        if (GUIConfiguration.getInstance().IncludeOrgStructureHeirarchyInTemplates)                    
                            OrgStructureFilter = " AND (" + modalityTable.MODALITY.ORG_STRUCTURE_KEYColumn.ColumnName + " in (" + depts + ") OR " + modalityTable.MODALITY.ORG_STRUCTURE_KEYColumn.ColumnName + " is null)";                    
                        else
                            OrgStructureFilter = " AND (" + modalityTable.MODALITY.ORG_STRUCTURE_KEYColumn.ColumnName + " = " + modality.ORG_STRUCTURE_KEY + " OR " + modalityTable.MODALITY.ORG_STRUCTURE_KEYColumn.ColumnName + " is null)";
                    }
                    
                }
            }

            Velneto.RISr2.Logging.Logger.LogDebug("GetOrgStrurctureFilter - OrgStructureFilter : " + OrgStructureFilter, LogHandler.Layers.Document);

            return OrgStructureFilter;
        }

        /// <summary>
        /// Returns a Select sort string for the same three document types that receive the
        /// org-structure filter, and an empty string, meaning the table's own order, for every
        /// other type.
        /// </summary>
        public static string GetOrgStructureSort(decimal DocumentTypeKey)
        {
            string OrgStructureSort = string.Empty;

            Velneto.RISr2.Logging.Logger.LogDebug("GetOrgStructureSort - DocumentTypeKey : " + DocumentTypeKey, LogHandler.Layers.Document);

            if (DocumentTypeKey == Convert.ToDecimal(GUIConfiguration.getInstance().DocumentTypeDiagnosticReport)
                ||
                DocumentTypeKey == GUIConfiguration.getInstance().DocumentTypeCRNLetter
                || DocumentTypeKey == GUIConfiguration.getInstance().DocumentTypeCRNSmsLetter
                )
            {
                // Pairs with GetOrgStructureFilter: among the rows that pass that filter, those
                // with higher org-structure keys come first.
                OrgStructureSort = "ORG_STRUCTURE_KEY DESC";
            }

            Velneto.RISr2.Logging.Logger.LogDebug("GetOrgStructureSort - OrgStructureSort : " + OrgStructureSort, LogHandler.Layers.Document);

            return OrgStructureSort;
        }

        #region DataSet container
        /// <summary>
        /// Disposes the fourteen datasets of each non-null container, clears each slot, and finally
        /// sets List to null, so the list object must be given a new array before it can be reused;
        /// a null list or null List is ignored.
        /// </summary>
        public static void FreeDSCList(DataSetContainerList dscList)
        {
            if (dscList != null && dscList.List != null)
            {
                for (int i = 0; i < dscList.List.Length; i++)
                {
                    DataSetContainer dsc = dscList.List[i];
                    if (dsc != null)
                    {
                        FreeDataSet(dsc.reportDetail);
                        FreeDataSet(dsc.ppsDetail);
                        FreeDataSet(dsc.dictationDetail);
                        FreeDataSet(dsc.findingDetail);
                        FreeDataSet(dsc.messageDetail);
                        FreeDataSet(dsc.orderDetail);
                        FreeDataSet(dsc.orderRulesDetail);
                        FreeDataSet(dsc.pathologyDetail);
                        FreeDataSet(dsc.patientDetail);
                        FreeDataSet(dsc.patientFolderDetail);
                        FreeDataSet(dsc.scanDocumentDetail);
                        FreeDataSet(dsc.scanDocumentList);
                        FreeDataSet(dsc.spsDetail);
                        FreeDataSet(dsc.visitDetail);
                        // Clearing the slot drops the list's reference to the container so its
                        // disposed datasets are not reached through it again.
                        dscList.List[i] = null;
                    }
                }
                dscList.List = null;
            }
        }

        /// <summary>
        /// Null-tolerant dispose, since any dataset of a container may never have been loaded.
        /// </summary>
        private static void FreeDataSet(DataSet ds)
        {
            if (ds != null)
            {
                ds.Dispose();
            }
        }
        #endregion
    }

    
}
