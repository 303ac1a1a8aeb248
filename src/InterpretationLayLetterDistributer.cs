using Velneto.RISr2.Configuration;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.r2Common.ControlIntercept;
using Velneto.RISr2.r2Common.Utils;
using Velneto.RISr2.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velneto.RISr2.DocumentDistribution
{
    /// <summary>
    /// Lay letter distributer for the EAMER mammography workflow. Letters are chosen from the
    /// study's interpretation type, not from BIRADS.
    /// </summary>
    public class InterpretationLayLetterDistributer : LetterDistributer
    {
        /// <summary>
        /// Checks whether is possible to resolve any documents for Laylette for this study. Based on data in InterpretationType.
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
                if (GUIConfiguration.getInstance().MammographyFlowInUse != "EAMER_MM")
                {
                    OutputMessage = GUIIntercept.ApplyTranslation("EAMER mammography workflow is not active.");
                    result = ResultType.Fail;
                    return -1;
                }

                // Passes if either source is usable: an interpretation resolution row in
                // ppsDetail, or an interpretation type on the first report row. Resolve repeats
                // this same test and returns an empty list when it fails.
                if ((aDSC.ppsDetail == null || aDSC.ppsDetail.INTERPRETATION_RESOLUTION.Count == 0) && //verify that not the previously added data
                    (aDSC.reportDetail == null || aDSC.reportDetail.REPORT.Count == 0 || aDSC.reportDetail.REPORT[0].IsINTERPRETATION_TYPE_KEYNull()))
                {
                    OutputMessage = GUIIntercept.ApplyTranslation("Interpretation Type is not set for the study.");
                    result = ResultType.Fail;
                    return -1;
                }

                // With no caller-supplied key, the configured interpretation lay letter type is
                // used. A config value that does not parse fails here instead of in the base
                // validation.
                if (docTypeKey == null)
                {
                    decimal dKey;
                    bool success = decimal.TryParse(GUIConfiguration.getInstance().DocumentTypeInterpretationLayLetter, out dKey);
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
                // Any exception becomes a failure with -1 and the full exception text as the
                // message.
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
                List<decimal> documentKeys = new List<decimal>();

                //do not resolve when conditions are not fulfilled
                if ((aDSC.ppsDetail == null || aDSC.ppsDetail.INTERPRETATION_RESOLUTION.Count == 0) && //verify that not the previously added data
                    (aDSC.reportDetail == null || aDSC.reportDetail.REPORT.Count == 0 || aDSC.reportDetail.REPORT[0].IsINTERPRETATION_TYPE_KEYNull()))
                {
                    // An empty list means there is nothing to send, which differs from null. Null
                    // is returned only after an exception.
                    return documentKeys;
                }

                //check for choosen interpretation type
                List<Document.DOCUMENTRow> documentRows = null;
                // A resolution row in ppsDetail takes priority over the report's interpretation
                // type. The report is used only when that row is absent.
                if (aDSC.ppsDetail != null && aDSC.ppsDetail.INTERPRETATION_RESOLUTION.Count > 0)
                {
                    //we have new ds with PPI interpretation type setting 
                    if (!aDSC.ppsDetail.INTERPRETATION_RESOLUTION[0].IsINTERPRETATION_LETTER_KEYNull() && DistributionUtils.IsValidInterpretationLetterKey(aDSC.ppsDetail.INTERPRETATION_RESOLUTION[0].INTERPRETATION_LETTER_KEY, aDSC))
                    {
                        // A stored letter key that still passes validation is reused as the only
                        // result, and no document search is done.
                        documentKeys.Add(aDSC.ppsDetail.INTERPRETATION_RESOLUTION[0].INTERPRETATION_LETTER_KEY);
                    }
                    else
                    {
                        //strore new selection
                        documentRows = DistributionUtils.FindInterpretationDocument(aDSC.ppsDetail.INTERPRETATION_RESOLUTION[0].INTERPRETATION_TYPE_KEY, docTypeKey, aDSC);
                    }
                }
                else if (aDSC.reportDetail != null && aDSC.reportDetail.REPORT.Count > 0 && !aDSC.reportDetail.REPORT[0].IsINTERPRETATION_TYPE_KEYNull())//No DS defined but valid for now, look for doc
                {
                    //interpretatio type from report
                    documentRows = DistributionUtils.FindInterpretationDocument(aDSC.reportDetail.REPORT[0].INTERPRETATION_TYPE_KEY, docTypeKey, aDSC);

                }

                // documentRows stays null when a stored letter key was reused, so only that key is
                // returned.
                if (documentRows != null)
                {
                    foreach (Document.DOCUMENTRow documentRow in documentRows)
                        documentKeys.Add(documentRow.DOCUMENT_KEY);
                }
                return documentKeys;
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
