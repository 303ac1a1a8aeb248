/*
 * Distributes reminder letters for the newer US mammography flow, driven by the order's first
 * follow-up row, the letter stream. Validate requires this flow and a follow-up row, and defaults
 * the type to the stream's next letter type. After the base validation, a different requested type
 * must be defined for the stream's original BIRADS. Asking for one with a later interval than the
 * next letter gives a Warning. Resolve returns the active documents of the type whose auto text is
 * linked to that original BIRADS, filtered by the language clause from DistributionUtils.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velneto.RISr2.DocumentDistribution;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.r2Common.ControlIntercept;
using Velneto.RISr2.Datastore;
using System.Data;
using Velneto.RISr2.Configuration;
using Velneto.RISr2.r2Common.Utils;
using Velneto.RISr2.Logging;

namespace Velneto.RISr2.DocumentDistribution
{
    public class ReminderLetterDistributer : LetterDistributer
    {
        #region ILetterDistributer Members

        public override decimal Validate(decimal? docTypeKey, Datastore.WebReference.DataSetContainer aDSC, out string OutputMessage, out ResultType result)
        {
            OutputMessage = "";
            result = ResultType.Success;

            try
            {
                //Check if US MFlow is active
                if (GUIConfiguration.getInstance().MammographyFlowInUse != "MF_US_MM")
                {
                    // Only MF_US_MM passes, the flow value that the old lay-letter distributer
                    // rejects.
                    OutputMessage = GUIIntercept.ApplyTranslation("New US mammography workflow is not active.");
                    result = ResultType.Fail;
                    return -1;
                }

                // Only the first ORDER_FOLLOWUP row is used from here on; without one there is no
                // stream to follow.
                if (aDSC.orderDetail == null || aDSC.orderDetail.ORDER_FOLLOWUP.Count == 0)
                {
                    OutputMessage = GUIIntercept.ApplyTranslation("Letter stream does not exist.");
                    result = ResultType.Fail;
                    return -1;
                }

                if (docTypeKey == null)
                {
                    // The default is the stream's next letter type, which the check below then
                    // accepts without further lookups.
                    docTypeKey = aDSC.orderDetail.ORDER_FOLLOWUP[0].NEXT_LETTER_DOCUMENT_TYPE;
                }

                docTypeKey = base.Validate(docTypeKey, aDSC, out OutputMessage, out result);

                // Any message from the base validation, fail or warning, ends here with the base's
                // key and result.
                if (!string.IsNullOrEmpty(OutputMessage))
                {
                    return (decimal)docTypeKey;
                }


                // Requesting the stream's own next type needs no BIRADS check.
                if (docTypeKey == aDSC.orderDetail.ORDER_FOLLOWUP[0].NEXT_LETTER_DOCUMENT_TYPE)
                {
                    return (decimal)docTypeKey;
                }

                // Otherwise, both the requested type and the next letter type need an active
                // BIRADS_X_DOCUMENT_TYPE row for the stream's original BIRADS.
                Birads birads = new Birads();
                birads = (Birads)RISDataStore.getInstance().getLookupTable(birads.DataSetName);
                Birads.BIRADS_X_DOCUMENT_TYPERow[] originalBiradsRow = (Birads.BIRADS_X_DOCUMENT_TYPERow[])
                    birads.BIRADS_X_DOCUMENT_TYPE.Select("BIRADS_KEY = " + aDSC.orderDetail.ORDER_FOLLOWUP[0].ORIGINAL_BIRADS_KEY
                    + " AND DOCUMENT_TYPE_KEY = " + docTypeKey + " AND ACTIVE = 'Y'");

                if (originalBiradsRow.Length == 0)
                {
                    OutputMessage = GUIIntercept.ApplyTranslation("Document type is not defined for the letter stream's BIRADS.");
                    result = ResultType.Fail;
                    return -1;
                }

                Birads.BIRADS_X_DOCUMENT_TYPERow[] nextBiradsRow = (Birads.BIRADS_X_DOCUMENT_TYPERow[])
                    birads.BIRADS_X_DOCUMENT_TYPE.Select("BIRADS_KEY = " + aDSC.orderDetail.ORDER_FOLLOWUP[0].ORIGINAL_BIRADS_KEY
                    + " AND DOCUMENT_TYPE_KEY = " + aDSC.orderDetail.ORDER_FOLLOWUP[0].NEXT_LETTER_DOCUMENT_TYPE + " AND ACTIVE = 'Y'");

                if (nextBiradsRow.Length == 0)
                {
                    OutputMessage = GUIIntercept.ApplyTranslation("Next letter stream's document type is not defined for the letter stream's BIRADS.");
                    result = ResultType.Fail;
                    return -1;
                }

                // Requested interval 60 against next-letter interval 30 gives a Warning, yet still
                // returns the requested key; equal or smaller intervals pass without a message.
                if (originalBiradsRow[0].INTERVAL > nextBiradsRow[0].INTERVAL)
                {
                    OutputMessage = GUIIntercept.ApplyTranslation("The requested letter must be distributed after the letter that is defined in the letter stream.");
                    result = ResultType.Warning;
                    return (decimal)docTypeKey;
                }

                return (decimal)docTypeKey;
            }
            catch (Exception ex)
            {
                // Exception text becomes the message, with Fail and -1.
                Logger.Log(124485, " Exception: " + ex.ToString());
                OutputMessage = ex.ToString();
                result = ResultType.Fail;
                return -1;
            }
        }

        /// <summary>
        /// List contains the Resolved document keys.
        /// Returns the active documents of the document type that are linked to the
        /// letter stream's original BIRADS, filtered by the patient's language.
        /// </summary>
        public override List<decimal> Resolve(decimal docTypeKey, Datastore.WebReference.DataSetContainer aDSC, out string OutputMessage, out ResultType result)
        {
            // Only an exception changes these, so an empty list with Success means nothing
            // matched.
            OutputMessage = "";
            result = ResultType.Success;

            try
            {
                List<decimal> resolvedDocKeys = new List<decimal>();

                Birads birads = new Birads();
                birads = (Birads)RISDataStore.getInstance().getLookupTable(birads.DataSetName);

                // BIRADS comes from the stream's ORIGINAL_BIRADS_KEY rather than a PPS row, and
                // unlike the old lay-letter Resolve no code or series links are checked.
                Birads.BIRADS_X_AUTO_TEXTRow[] autoTexts = (Birads.BIRADS_X_AUTO_TEXTRow[])birads.BIRADS_X_AUTO_TEXT.Select(
                    birads.BIRADS_X_AUTO_TEXT.DOCUMENT_TYPE_KEYColumn + " = " + docTypeKey +
                    " AND " + birads.BIRADS_X_AUTO_TEXT.BIRADS_KEYColumn + " = " + aDSC.orderDetail.ORDER_FOLLOWUP[0].ORIGINAL_BIRADS_KEY + DistributionUtils.GetLanguageFilter(docTypeKey,aDSC));

                Document document = new Document();
                document = (Document)RISDataStore.getInstance().getLookupTable(document.DataSetName);

                foreach (Birads.BIRADS_X_AUTO_TEXTRow abText in autoTexts)
                {
                    Document.DOCUMENTRow[] documentRows = (Document.DOCUMENTRow[])document.DOCUMENT.Select(
                        document.DOCUMENT.DOCUMENT_TYPE_KEYColumn + " = " + docTypeKey + " AND " +
                        document.DOCUMENT.AUTO_TEXT_KEYColumn + " = " + abText.AUTO_TEXT_KEY + " AND ACTIVE = 'Y'" + DistributionUtils.GetLanguageFilter(docTypeKey, aDSC));


                    foreach (Document.DOCUMENTRow documentRow in documentRows)
                    {
                        // Keeps each document key once when several auto texts lead to the same
                        // document.
                        if (!resolvedDocKeys.Contains(documentRow.DOCUMENT_KEY))
                        {
                            resolvedDocKeys.Add(documentRow.DOCUMENT_KEY);
                        }
                    }
                }

                return resolvedDocKeys;
            }
            catch (Exception ex)
            {
                // Failure returns null rather than an empty list.
                Logger.Log(124465, "Document type key: " + docTypeKey.ToString() + " Exception: " + ex.ToString());
                OutputMessage = ex.ToString();
                result = ResultType.Fail;
                return null;
            }
        }

        #endregion
    }
}
