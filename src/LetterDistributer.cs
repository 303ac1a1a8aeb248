/*
 * Builds letters for a document type. Validate checks that an active document type exists. Resolve
 * picks the active documents of that type whose SPS, RP or study series codes match the order or
 * procedure data. LoadDocument turns one document into the bytes of a .doc file: each overload
 * stores either a reporting system or an Aspose helper in instance fields and then calls
 * CreateLetter, which reads those fields, while holding a lock shared by every instance.
 * CreateLetter looks up the document, its auto text and its report template, fills a temporary
 * file through Word or the Aspose helper, reads the bytes back and deletes the file. Every method
 * catches its exceptions and reports failure through ResultType.Fail and an out message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Velneto.RISr2.Configuration;
using Velneto.RISr2.Datastore;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.Logging;
using Velneto.RISr2.r2Common.ControlIntercept;
using Velneto.RISr2.r2Common.Reporting;
using Velneto.RISr2.r2Common.Utils;
using Velneto.RISr2.r2Common.Word;
using Velneto.RISr2.DataWindow.DataWindowBase;
using System.IO;
using System.Threading;
using WordProxyInf;
using r2Common.Fields;

using r2ReportingController;

namespace Velneto.RISr2.DocumentDistribution
{
    public abstract class LetterDistributer : ILetterDistributer
    {
        /// <summary>
        /// Returns the key only when the DOCUMENT_TYPE lookup row exists and its ACTIVE is not "N";
        /// a missing or inactive row gives -1 with Fail and a translated message. A null key also
        /// returns -1 but leaves result at Success and the message empty, so callers must test the
        /// returned value and not only result.
        /// </summary>
        public virtual decimal Validate(decimal? docTypeKey, DataSetContainer aDSC, out string OutputMessage, out ResultType result)
        {
            OutputMessage = "";
            result = ResultType.Success;

            try
            {
                if( docTypeKey.HasValue )
                {
                    DocumentType table = new DocumentType();
                    // The lookup table comes from the shared datastore by the data set name of a
                    // fresh empty instance; that instance only supplies the name and is replaced
                    // by the returned table.
                    table = (DocumentType)RISDataStore.getInstance().getLookupTable(table.DataSetName);
                    DocumentType.DOCUMENT_TYPERow row = table.DOCUMENT_TYPE.FindByDOCUMENT_TYPE_KEY(docTypeKey.Value);
                    if( row == null || row.ACTIVE == "N" )
                    {
                        OutputMessage = GUIIntercept.ApplyTranslation("Document type does not exist.");
                        result = ResultType.Fail;
                        
                        return -1;
                    }

                    return docTypeKey.Value;
                }

                return -1 ;
            }
            catch( Exception ex )
            {
                // Any exception, including one from the lookup, becomes -1 with Fail and the full
                // exception text as the message.
                Logger.Log( 124485, " Exception: " + ex.ToString() );
                OutputMessage = ex.ToString();
                result = ResultType.Fail;
                return -1;
            }
        }

        /// <summary>
        /// Returns the keys of active documents of the given type that are linked to at least one
        /// code in the data, each key once, in the order of the org-structure sort. Example:
        /// document A sorts first and links to RP 5, document B links to SPS 7, and the order holds
        /// SPS 7 and RP 5; the result is [A, B]. An exception returns null, while no match returns
        /// an empty list, so null alone means an error.
        /// </summary>
        public virtual List<decimal> Resolve(decimal docTypeKey, DataSetContainer aDSC, out string OutputMessage, out ResultType result)
        {
            OutputMessage = "";
            result = ResultType.Success;

            try
            {
                List<decimal> documentKeyList = new List<decimal>();

                List<decimal> spsCodeKeys = new List<decimal>();
                List<decimal> rpCodeKeys = new List<decimal>();
                List<decimal> studySeriesKeys = new List<decimal>();

                // SPS detail takes precedence, so order detail is ignored whenever SPS detail is
                // set. Study series keys come only from this branch, so on the order path the
                // study series links never match. With neither detail set, all three lists stay
                // empty and the result is an empty list with Success.
                if( aDSC.spsDetail != null )
                {
                    for( int i = 0; i < aDSC.spsDetail.SPS.Rows.Count; ++i )
                    {
                        spsCodeKeys.Add( aDSC.spsDetail.SPS[i].SPS_CODE_KEY );
                    }

                    foreach( SPSDetail.REQUESTED_PROCEDURERow aRow in aDSC.spsDetail.REQUESTED_PROCEDURE )
                    {
                        rpCodeKeys.Add( aRow.RP_CODE_KEY );
                        if( !aRow.IsSTUDY_SERIES_KEYNull() )
                        {
                            studySeriesKeys.Add( aRow.STUDY_SERIES_KEY );
                        }
                    }
                }
                else if( aDSC.orderDetail != null )
                {
                    foreach( OrderDetail.ORDERED_PROCEDURE_ITEMRow aRow in aDSC.orderDetail.ORDERED_PROCEDURE_ITEM )
                    {
                        // Null codes on order items are skipped, so only set keys take part in the
                        // match.
                        if( !aRow.IsSPS_CODE_KEYNull() )
                        {
                            spsCodeKeys.Add( aRow.SPS_CODE_KEY );
                        }

                        if( !aRow.IsRP_CODE_KEYNull() )
                        {
                            rpCodeKeys.Add( aRow.RP_CODE_KEY );
                        }
                    }
                }
               
                Document table = new Document();
                table = ( Document )RISDataStore.getInstance().getLookupTable(table.DataSetName);

                // The filter joins the type key, ACTIVE = 'Y' and the language and org-structure
                // clauses from DistributionUtils, appended to the expression as they are returned.
                // The last argument is the sort, and it fixes the order of the returned keys.
                Document.DOCUMENTRow[] rows = (Document.DOCUMENTRow[])table.DOCUMENT.Select(table.DOCUMENT.DOCUMENT_TYPE_KEYColumn + " = " + docTypeKey + " AND ACTIVE = 'Y'" + DistributionUtils.GetLanguageFilter(docTypeKey, aDSC) + DistributionUtils.GetOrgStructureFilter(docTypeKey, aDSC), DistributionUtils.GetOrgStructureSort(docTypeKey));

                foreach( Document.DOCUMENTRow aRow in rows )
                {
                    Document.DOCUMENT_X_SPS_CODERow[] spsXRows = aRow.GetDOCUMENT_X_SPS_CODERows();
                    foreach( Document.DOCUMENT_X_SPS_CODERow xRow in spsXRows )
                    {
                        // The Contains check on documentKeyList keeps a document that matches
                        // through several codes or link tables from being added twice. Example:
                        // document 8 linked to SPS 3 and RP 5, with the data holding both, is
                        // added once, at its first match.
                        if( spsCodeKeys.Contains( xRow.SPS_CODE_KEY ) && !documentKeyList.Contains( aRow.DOCUMENT_KEY ) )
                        {
                            documentKeyList.Add( aRow.DOCUMENT_KEY );                            
                        }
                    }

                    Document.DOCUMENT_X_RP_CODERow[] rpXRows = aRow.GetDOCUMENT_X_RP_CODERows();
                    foreach( Document.DOCUMENT_X_RP_CODERow xRow in rpXRows )
                    {
                        if( rpCodeKeys.Contains( xRow.RP_CODE_KEY ) && !documentKeyList.Contains( aRow.DOCUMENT_KEY ) )
                        {
                            documentKeyList.Add( aRow.DOCUMENT_KEY );                            
                        }
                    }

                    Document.DOCUMENT_X_STUDY_SERIESRow[] studySeriesXRows = aRow.GetDOCUMENT_X_STUDY_SERIESRows();
                    foreach( Document.DOCUMENT_X_STUDY_SERIESRow xRow in studySeriesXRows )
                    {
                        if( studySeriesKeys.Contains( xRow.STUDY_SERIES_KEY ) && !documentKeyList.Contains( aRow.DOCUMENT_KEY ) )
                        {
                            documentKeyList.Add( aRow.DOCUMENT_KEY );
                        }
                    }                 
                }

                return documentKeyList;
            }
            catch( Exception ex )
            {
                Logger.Log( 124465, "Document type key: " + docTypeKey.ToString() + " Exception: " + ex.ToString() );
                OutputMessage = ex.ToString();
                result = ResultType.Fail;
                return null;
            }
        }
        
        /// <summary>
        /// Stores the reporting system in an instance field, which then steers CreateLetter onto
        /// the Word path. The factory hands out shared instances, so letters are built one at a
        /// time under the lock, and a helper from an earlier call is cleared.
        /// </summary>
        public virtual byte[] LoadDocument( decimal docKey, DataSetContainer aDSC, DWContainer aDWC, IReportingSystem reportingSystem, bool FinalizeReport, out string OutputMessage, out ResultType result )
        {
            lock( mLock )
            {
                aWP = reportingSystem;
                mAsposeHelper = null;

                return CreateLetter( docKey, aDSC, aDWC, FinalizeReport, out OutputMessage, out result );
            }
        }

        /// <summary>
        /// Sets the Aspose helper and clears a reporting system left over from an earlier call, so
        /// the letter is built with the given helper.
        /// </summary>
        public byte[] LoadDocument( decimal docKey, DataSetContainer aDSC, DWContainer aDWC, AsposeHelper asposeHelper, bool FinalizeReport, out string OutputMessage, out ResultType result )
        {
            lock( mLock )
            {
                aWP = null;
                mAsposeHelper = asposeHelper;

                return CreateLetter( docKey, aDSC, aDWC, FinalizeReport, out OutputMessage, out result );
            }
        }

        /// <summary>
        /// Being static, this lock serializes LoadDocument across all instances and all subclasses,
        /// not only across calls on one object.
        /// </summary>
        private static Object mLock = new Object();

        // helper variables
        AsposeHelper mAsposeHelper = null;
        /// <summary>
        /// Each LoadDocument overload sets one of these two fields and nulls the other.
        /// CreateLetter reads them, so it must run only inside the lock that LoadDocument holds.
        /// </summary>
        IReportingSystem aWP = null;        

        
        /// <summary>
        /// The document, auto text and template lookups must succeed in that order; the first
        /// missing row logs, sets Fail with a translated message and returns null. On success it
        /// returns the file bytes, and the finally block deletes the file, so the returned array is
        /// the only copy.
        /// </summary>
        private byte[] CreateLetter( decimal docKey, DataSetContainer aDSC, DWContainer aDWC, bool FinalizeReport, out string OutputMessage, out ResultType result )
        {
            OutputMessage = "";
            // Starts empty, so the cleanup in finally finds no file when the method returns before
            // the path is built.
            string filePath = string.Empty;
            result = ResultType.Success;

            try
            {
                Document documentLookup = new Document();
                documentLookup = ( Document )RISDataStore.getInstance().getLookupTable(documentLookup.DataSetName);
                Document.DOCUMENTRow aDocRow = documentLookup.DOCUMENT.FindByDOCUMENT_KEY( docKey );

                if( aDocRow == null )
                {
                    Logger.Log( 124445, "Document row does not exist. Document key = " + docKey.ToString());
                    OutputMessage = GUIIntercept.ApplyTranslation("Document row does not exist.");
                    result = ResultType.Fail;                    
                    return null;
                }

                AutoText autoTextLookup = new AutoText();
                autoTextLookup = ( AutoText )RISDataStore.getInstance().getLookupTable(autoTextLookup.DataSetName);
                AutoText.AUTO_TEXTRow autoTextRow = autoTextLookup.AUTO_TEXT.FindByAUTO_TEXT_KEY( aDocRow.AUTO_TEXT_KEY );

                if( autoTextRow == null )
                {
                    Logger.Log( 124445, "Document's auto text row does not exist. Document key = " + docKey.ToString());
                    OutputMessage = GUIIntercept.ApplyTranslation("Document's auto text rows does not exist.");
                    result = ResultType.Fail;
                    return null;
                }            
                // The auto text content is fetched separately for the one key; its first element
                // supplies the Doc bytes and Map text used on both paths.
                AutoTextDetails autoTextDetails = RISDataStore.getInstance().getAutoTextByAutoTextKeys( new decimal[] { aDocRow.AUTO_TEXT_KEY } )[0];

                ReportTemplate templateLookup = new ReportTemplate();
                templateLookup = ( ReportTemplate )RISDataStore.getInstance().getLookupTable(templateLookup.DataSetName);
                ReportTemplate.REPORT_TEMPLATERow templateRow = templateLookup.REPORT_TEMPLATE.FindByREPORT_TEMPLATE_KEY( aDocRow.REPORT_TEMPLATE_KEY );

                if( templateRow == null )
                {
                    Logger.Log( 124445, "Document's template row does not exist. Document key = " + docKey.ToString());
                    OutputMessage = GUIIntercept.ApplyTranslation("Document's template row does not exist.");
                    result = ResultType.Fail;
                    return null;
                }
                
                
                
                // ToFileTimeUtc yields 100-nanosecond ticks since 1601 UTC, and together with the
                // order key and the managed thread id it names the file. Example: order 42 on
                // thread 9 gives ReportingPath\R42_<ticks>_9.doc. ORDERS[0] needs order detail
                // with at least one order; without it the exception reaches the catch and the
                // result is Fail.
                String timestamp = DateTime.Now.ToFileTimeUtc().ToString();
                filePath = String.Format("{0}\\{1}.{2}", ReportingSettings.ReportingPath, String.Format("R{0}_{1}_{2}", aDSC.orderDetail.ORDERS[0].ORDER_KEY, timestamp, Thread.CurrentThread.ManagedThreadId), "doc");

                // The Word path runs only when Word is installed, Adobe is not preferred and a
                // reporting system was supplied; in every other case the Aspose helper is used.
                bool useWord = WordProxyFactory.IsWordInstalled && !WordProxyFactory.UseAdobeInsteadOfWord && aWP != null;
                // With neither path available, the method fails before any file is written.
                if( !useWord && mAsposeHelper == null )
                {
                    Logger.Log( 124445, "Can't create reporting system object. Document key = " + docKey.ToString());
                    OutputMessage = GUIIntercept.ApplyTranslation("Can't create reporting system object.");
                    result = ResultType.Fail;
                    return null;
                }

                if( useWord )
                {
                    // Merges the template and the auto text into filePath and returns the merged
                    // map as text; an empty string signals failure.
                    string tempMap = aWP.BuildDocumentToFile( templateRow.CONTENTS, templateRow.MAP, filePath, autoTextDetails.Doc, autoTextDetails.Map );
                    if( tempMap == string.Empty )
                    {
                        Logger.Log( 124445, "Can't generate document. Document key = " + docKey.ToString());
                        OutputMessage = GUIIntercept.ApplyTranslation("Can't generate document.");
                        result = ResultType.Fail;
                        return null;
                    }

                    //
                    // Load the doc map.
                    //
                    aWP.DocumentMap = DocumentMap.Deserialize( tempMap );
                    if( aWP.DocumentMap == null )
                    {
                        Logger.Log( 124445, "Can't generate document's map. Document key = " + docKey.ToString());
                        OutputMessage = GUIIntercept.ApplyTranslation("Can't generate document's map.");
                        result = ResultType.Fail;
                        return null;
                    }

                    //
                    // Populate the word doc with data...
                    //
                    aDWC.LoadData( aDSC.toDataSetArrayList(), aWP.GetFieldNamesInDocument() );

                    // Fills the document from the data windows loaded just above with the field
                    // names found in it, then fills the CC field from the data set.
                    ReportHelper.Populate( aWP, templateRow.CONTENTS, filePath, aDWC, false, false, aDSC );
                    ReportHelper.PopulateCCField( aWP, aDSC );
                
                    // Finalizing runs before Save, so the saved bytes carry the finalized state
                    // only when FinalizeReport is true.
                    if( FinalizeReport )
                    {
                        aWP.FinalizeReport();
                    }

                    //
                    // We are finished with the document close it.
                    //
                    aWP.Save();
                    aWP.Close( false );
                    
                    // The bytes are read after Save and Close, so the file on disk is complete;
                    // the finally block then deletes it.
                    return File.ReadAllBytes( filePath );
                }
                else
                {
                    // The Aspose path starts from the template contents and the template MAP
                    // alone; the auto text is merged into it below.
                    File.WriteAllBytes( filePath, templateRow.CONTENTS );
                    
                    mAsposeHelper.DocumentMap = DocumentMap.Deserialize( templateRow.MAP );
                    if( mAsposeHelper.DocumentMap == null )
                    {
                        Logger.Log( 124445, "Can't generate document's map. Document key = " + docKey.ToString());
                        OutputMessage = GUIIntercept.ApplyTranslation("Can't generate document's map.");
                        result = ResultType.Fail;
                        return null;
                    }
                    
                    mAsposeHelper.OpenExistingDocument( filePath );

                    // Only an internal field named "Body" triggers the auto text merge, and only
                    // the first such field is used.
                    List<Field> autoTextFields = mAsposeHelper.DocumentMap.GetFieldsByName( "Body", typeof( InternalField ) );
                    if( autoTextFields.Count > 0 )
                    {
                        // The auto text document and its map are written side by side as ATkey.doc
                        // and ATkey.xml so that InsertDocumentMap can locate the map next to the
                        // file; both are removed once inserted.
                        string autoTextFileName = Path.Combine( ReportingSettings.ReportingAutoTextPath, "AT" + aDocRow.AUTO_TEXT_KEY.ToString() + ".doc" );
                        File.WriteAllBytes( autoTextFileName, autoTextDetails.Doc );
                        File.WriteAllText( Path.ChangeExtension( autoTextFileName, ".xml" ), autoTextDetails.Map );

                        // The document is unprotected so the field can be edited, and the field is
                        // set to a single space as static content before the auto text is inserted
                        // at its bookmark.
                        mAsposeHelper.Unprotect();
                        mAsposeHelper.SetFieldValue( autoTextFields[0], " ", DocumentMap.FieldContentType.Static );

                        // InsertDocumentMap merges the auto text map into the document map at the
                        // field's id and returns a list of fields. The auto text document is
                        // inserted only when its file still exists and a document is open, and
                        // RenameBookmarks then maps the map's OldFields onto that list.
                        List<Field> oldFields = mAsposeHelper.DocumentMap.InsertDocumentMap( autoTextFields[0].Id, autoTextFileName );
                        if( File.Exists( autoTextFileName ) == true )
                        {
                            if( mAsposeHelper.Document != null )
                            {
                                mAsposeHelper.InsertDocumentAtBookmark( autoTextFields[0].Id, autoTextFileName );
                                
                                mAsposeHelper.RenameBookmarks( mAsposeHelper.DocumentMap.OldFields, oldFields );
                            }
                        }
                        File.Delete( autoTextFileName );
                        File.Delete( Path.ChangeExtension( autoTextFileName, ".xml" ) );
                    }

                    //
                    // Populate the word doc with data...
                    //
                    aDWC.LoadData( aDSC.toDataSetArrayList(), mAsposeHelper.DocumentMap.GetFieldNamesInDocument() );
                    // Fills the fields whose names the merged map lists, using the data windows
                    // loaded just above.
                    mAsposeHelper.PopulateDocument( aDWC, aDSC );

                    // Unprotected again after population, then saved as .doc over the temporary
                    // file.
                    mAsposeHelper.Unprotect();
                    mAsposeHelper.SaveAsDoc( filePath );

                    return File.ReadAllBytes( filePath );
                }       
            }
            catch( Exception ex )
            {
                Logger.Log( 124445, "Document key = " + docKey.ToString() + " Exception: " + ex.ToString() );
                // The message carries the full exception text, not a translated one.
                OutputMessage = ex.ToString();
                result = ResultType.Fail;
                return null;
            }
            finally
            {
                try
                {
                    // A failed delete is only logged, so it never replaces the letter result. The
                    // Word document is closed first, also after a failure, to release the file.
                    if( aWP != null ) aWP.Close( false );
                    if( File.Exists( filePath ) ) File.Delete( filePath );                
                }
                catch( Exception ex )
                {
                    Logger.Log( 124445, "Document key = " + docKey.ToString() + " Exception: " + ex.ToString() );
                }
            }
        }
    }
}
