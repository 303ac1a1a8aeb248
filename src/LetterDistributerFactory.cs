/*
 * Chooses the letter distributer for a document type from nine instances created once in static
 * fields, so every caller that makes the same choice gets the same object. The key's text form is
 * compared with document type keys from the configuration, and for some types the mammography flow
 * and the first order's follow-up fields also decide. GetDocTypeKeyByCode resolves fixed type
 * codes through the document type lookup table. When no rule matches, the result is null.
 */
using System;
using System.Linq;
using Velneto.RISr2.Configuration;
using Velneto.RISr2.Datastore;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.r2Common.Utils;

namespace Velneto.RISr2.DocumentDistribution
{
    public static class LetterDistributerFactory
    {
        private static CorrespondenceLetterDistributer mCorrespondenceLetterDistributer = new CorrespondenceLetterDistributer();
        private static PreparationLetterDistributer mPreparationLetterDistributer = new PreparationLetterDistributer();
        private static FollowupLetterDistributer mFollowupLetterDistributer = new FollowupLetterDistributer();
        private static RecallLetterDistributer mRecallLetterDistributer = new RecallLetterDistributer();
        private static OldLayLetterDistributer mOldLayLetterDistributer = new OldLayLetterDistributer();
        private static LayLetterDistributer mLayLetterDistributer = new LayLetterDistributer();
        private static ReminderLetterDistributer mReminderLetterDistributer = new ReminderLetterDistributer();
        private static InterpretationLayLetterDistributer mInterpretationLayLetterDistributer = new InterpretationLayLetterDistributer();
        private static MassNotificationLetterDistributer mMassNotificationLetterDistributer = new MassNotificationLetterDistributer();

        /// <summary>
        /// Branches are tried top to bottom and the first key that matches decides; if that
        /// branch's inner conditions fail, no later branch is tried and null is returned. Example:
        /// the lay letter key under flow "MF_US_MM" gives LayLetterDistributer, and under any flow
        /// other than the two named it gives null.
        /// </summary>
        public static ILetterDistributer getDistributer( decimal? docTypeKey, DataSetContainer aDSC )
        {
            if( docTypeKey.HasValue )
            {
                // Keys are compared as text with configured strings, for example key 12 with "12".
                if( docTypeKey.Value.ToString() == GUIConfiguration.getInstance().DocumentTypeCorrespondence )
                {
                    return mCorrespondenceLetterDistributer;
                }
                else if( docTypeKey.Value.ToString() == GUIConfiguration.getInstance().DocumentTypeLetter )
                {
                    return mPreparationLetterDistributer;
                }
                else if( docTypeKey.Value.ToString() == GUIConfiguration.getInstance().DocumentTypeInterpretationLayLetter )
                {
                    return mInterpretationLayLetterDistributer;
                }
                else if( docTypeKey.Value.ToString() == GUIConfiguration.getInstance().DocumentTypeLayLetter )
                {
                    if( GUIConfiguration.getInstance().MammographyFlowInUse == "US_MM" )
                    {
                        return mOldLayLetterDistributer;
                    }
                    else if( GUIConfiguration.getInstance().MammographyFlowInUse == "MF_US_MM" )
                    {
                        return mLayLetterDistributer;
                    }
                }
                else if( docTypeKey.Value == GetDocTypeKeyByCode( "MF_US_MM_1ST_REMINDER_LETTER" ) ||
                         docTypeKey.Value == GetDocTypeKeyByCode( "MF_US_MM_2ND_REMINDER_LETTER" ) ||
                         docTypeKey.Value == GetDocTypeKeyByCode( "MF_US_MM_3RD_REMINDER_LETTER" ) ||
                         docTypeKey.Value == GetDocTypeKeyByCode( "MF_US_MM_1ST_CERTIFIED_LETTER" ) ||
                         docTypeKey.Value == GetDocTypeKeyByCode( "MF_US_MM_2ND_CERTIFIED_LETTER" ) )
                {
                    return mReminderLetterDistributer;
                }
                else if( GUIConfiguration.getInstance().DocumentTypeFollowupLetter.Split( ',' ).Select( entry => entry.Trim() ).Contains( docTypeKey.Value.ToString() ) )
                {
                    if( GUIConfiguration.getInstance().MammographyFlowInUse == "US_MM" &&
                        aDSC.orderDetail != null &&
                        aDSC.orderDetail.ORDERS.Count > 0 &&
                        !aDSC.orderDetail.ORDERS[0].IsFOLLOWUP_PPS_KEYNull() &&
                        !aDSC.orderDetail.ORDERS[0].IsFOLLOWUP_TYPE_KEYNull() &&
                        aDSC.orderDetail.ORDERS[0].FOLLOWUP_TYPE_KEY == GUIConfiguration.getInstance().USAMammoFollowupExamFollowupTypeKey )
                    {
                        return mFollowupLetterDistributer;
                    }
                }
                else if( GUIConfiguration.getInstance().DocumentTypeRecallLetter.Split( ',' ).Select( entry => entry.Trim() ).Contains( docTypeKey.Value.ToString() ) )
                {
                    // Mirrors the follow-up branch, but the first order's follow-up type must
                    // equal the configured recall exam type.
                    if( GUIConfiguration.getInstance().MammographyFlowInUse == "US_MM" &&
                        aDSC.orderDetail != null &&
                        aDSC.orderDetail.ORDERS.Count > 0 &&
                        !aDSC.orderDetail.ORDERS[0].IsFOLLOWUP_PPS_KEYNull() &&
                        !aDSC.orderDetail.ORDERS[0].IsFOLLOWUP_TYPE_KEYNull() &&
                        aDSC.orderDetail.ORDERS[0].FOLLOWUP_TYPE_KEY == GUIConfiguration.getInstance().USAMammoRecallExamFollowupTypeKey )
                    {
                        return mRecallLetterDistributer;
                    }
                }
                else if( docTypeKey.Value.ToString() == GUIConfiguration.getInstance().DocumentTypeMassNotificationLetter )
                {
                    return mMassNotificationLetterDistributer;
                }
            }
            else
            {
                // Without a key, the order decides: under MF_US_MM any ORDER_FOLLOWUP row gives
                // the reminder distributer; under US_MM a first order with both follow-up keys
                // gives the follow-up or recall distributer by type, and any other type gives
                // null.
                if( GUIConfiguration.getInstance().MammographyFlowInUse == "MF_US_MM" && aDSC.orderDetail != null && aDSC.orderDetail.ORDER_FOLLOWUP.Count > 0 )
                {
                    return mReminderLetterDistributer;
                }
                else if( GUIConfiguration.getInstance().MammographyFlowInUse == "US_MM" &&
                         aDSC.orderDetail != null &&
                         aDSC.orderDetail.ORDERS.Count > 0 &&
                         !aDSC.orderDetail.ORDERS[0].IsFOLLOWUP_PPS_KEYNull() &&
                         !aDSC.orderDetail.ORDERS[0].IsFOLLOWUP_TYPE_KEYNull() )
                {
                    if( aDSC.orderDetail.ORDERS[0].FOLLOWUP_TYPE_KEY == GUIConfiguration.getInstance().USAMammoFollowupExamFollowupTypeKey )
                    {
                        return mFollowupLetterDistributer;
                    }
                    else if( aDSC.orderDetail.ORDERS[0].FOLLOWUP_TYPE_KEY == GUIConfiguration.getInstance().USAMammoRecallExamFollowupTypeKey )
                    {
                        return mRecallLetterDistributer;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the key of the first DOCUMENT_TYPE row whose CODE equals the given code, or -1
        /// when no row matches; the code is placed inside single quotes in the filter expression.
        /// </summary>
        private static decimal GetDocTypeKeyByCode( string aDocType )
        {
            decimal code = -1;

            DocumentType table = new DocumentType();
            table = ( DocumentType )RISDataStore.getInstance().getLookupTable(table.DataSetName);

            DocumentType.DOCUMENT_TYPERow[] docTypeRows = ( DocumentType.DOCUMENT_TYPERow[] )table.DOCUMENT_TYPE.Select( "CODE = '" + aDocType + "'" );
            if( docTypeRows.Length > 0 )
            {
                code = docTypeRows[0].DOCUMENT_TYPE_KEY;
            }

            return code;
        }
    }
}
