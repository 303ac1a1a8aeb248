/*
 * Checks that a recall letter may be produced for an order, then hands the decision to the base
 * LetterDistributer validation. Each failed check sets a translated message and a Fail result and
 * returns -1. The checks run in order: the US mammography flow is active, the first order is a
 * recall of the configured follow-up type, and the document type key is in the configured recall
 * letter list. When no key is passed, the first configured entry is parsed and used instead.
 */
using System;
using System.Linq;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.Logging;
using Velneto.RISr2.Configuration;
using Velneto.RISr2.r2Common.Utils;
using Velneto.RISr2.DataWindow.DataWindowBase;
using Velneto.RISr2.Datastore;
using Velneto.RISr2.r2Common.Controls;
using Velneto.RISr2.ReportingController;
using Velneto.RISr2.r2Common.Word;
using Velneto.RISr2.r2Common.Reporting;
using Velneto.RISr2.r2Common.ControlIntercept;
using Velneto.RISr2.DataWindow;
using System.Windows.Forms;
using Velneto.RISr2.r2Common;
using WordProxyInf;

namespace Velneto.RISr2.DocumentDistribution
{
    class RecallLetterDistributer : LetterDistributer
    {
        public override decimal Validate(decimal? docTypeKey, DataSetContainer aDSC, out string OutputMessage, out ResultType result)
        {
            OutputMessage = "";
            result = ResultType.Success;
            try
            {
                if ( GUIConfiguration.getInstance().MammographyFlowInUse != "US_MM")
                {
                    OutputMessage = GUIIntercept.ApplyTranslation("Old US mammography workflow is not active.");
                    result = ResultType.Fail;
                    return -1;
                }


                // Fails unless the first order has both follow-up keys and its type key equals the
                // configured recall exam type; a null orderDetail or an empty ORDERS table fails
                // too.
                if (aDSC.orderDetail == null
                    || aDSC.orderDetail.ORDERS.Count == 0
                    || aDSC.orderDetail.ORDERS[0].IsFOLLOWUP_PPS_KEYNull()
                    || aDSC.orderDetail.ORDERS[0].IsFOLLOWUP_TYPE_KEYNull()
                    || aDSC.orderDetail.ORDERS[0].FOLLOWUP_TYPE_KEY != GUIConfiguration.getInstance().USAMammoRecallExamFollowupTypeKey)
                {
                    OutputMessage = GUIIntercept.ApplyTranslation("This is not a recall order.");
                    result = ResultType.Fail;
                    return -1;
                }

                // Check document type to see if it is a recall letter.
                if (docTypeKey != null)
                {
                    // The key must equal a whole entry of the comma-separated configured list.
                    if (!GUIConfiguration.getInstance().DocumentTypeRecallLetter.Split(',').Select(entry => entry.Trim()).Contains(docTypeKey.Value.ToString()))
                    {
                        // The comparison is textual against trimmed entries, so a key of 7 matches
                        // "7" or " 7 ", but a key with a scale such as 7.00 formats as "7.00" and
                        // is rejected.
                        OutputMessage = GUIIntercept.ApplyTranslation("This is not a recall letter type.");
                        result = ResultType.Fail;
                        return -1;
                    }
                }
                else
                {
                    decimal tempValue;
                    // Only the first entry of the list is parsed; surrounding spaces are allowed,
                    // but an empty or non-numeric first entry leads to "Not valid document type".
                    bool isValidDocType = decimal.TryParse(GUIConfiguration.getInstance().DocumentTypeRecallLetter.Split(new char[] { ',' })[0], out tempValue);
                    if (isValidDocType == true)
                    {
                        docTypeKey = tempValue;
                    }
                    else
                    {
                        OutputMessage = GUIIntercept.ApplyTranslation("Not valid document type.");
                        result = ResultType.Fail;
                        return -1;
                    }

                }
                // The base call overwrites the message and result set above, and its return value
                // becomes the returned key.
                docTypeKey = base.Validate(docTypeKey, aDSC, out OutputMessage, out result);
                return docTypeKey.Value;
            }
            catch (Exception ex)
            {
                // Any exception is logged and converted into a Fail with the complete exception
                // text as the message and -1 returned.
                Logger.Log(124485, " Exception: " + ex.ToString());

                OutputMessage = ex.ToString();
                result = ResultType.Fail;
                return -1;
            }
        }
    }
}
