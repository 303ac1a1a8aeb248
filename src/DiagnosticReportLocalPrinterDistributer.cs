/*
 * Prints each eligible report on a local printer. Init chooses the rendering backends: the Word
 * proxy when Word is installed, and the Aspose helper when Word is absent or Adobe is preferred,
 * so both can exist at once. For each unflagged report, Distribute writes the document and its map
 * to temporary files under ReportingPath, loads them into the active backends and prints through
 * PrintLoadedFile. It then deletes the files, and at the end it disposes both backends. Audit
 * records the versions of the reports that printed without error as distributed, and flags any
 * report the datastore rejects.
 */
#region Namespaces

using System;
using System.IO;
using System.Linq;
using Velneto.RISr2.DataWindow.DataWindowBase.DWHelpers;
using Velneto.RISr2.Datastore;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.Logging;
using Velneto.RISr2.r2Common.Peripherals.Printing;
using Velneto.RISr2.r2Common.Reporting;
using Velneto.RISr2.r2Common.Word;
using r2Common;
using r2Common.Fields;

#endregion

namespace Velneto.RISr2.DocumentDistribution
{
    public class DiagnosticReportLocalPrinterDistributer : DiagnosticReportDistributer
    {
        /// <summary>
        /// Created by Init only when Word is installed, even if Adobe is preferred. It is disposed
        /// and nulled at the end of Distribute.
        /// </summary>
        protected WordProxyInf.IReportingSystem mReportingSystem = null;
        /// <summary>
        /// Created by Init only when Word is absent or Adobe is preferred. It is also disposed and
        /// nulled at the end of Distribute.
        /// </summary>
        protected r2ReportingController.AsposeHelper mAsposeHelper = null;
        public DiagnosticReportLocalPrinterDistributer(DocumentDistributionDetails distributionDetails,
            DataSetContainerList dscl, int maxThreads)
            : base(
            distributionDetails, dscl, maxThreads)
        {
            
        }

      

        public override void Init()
        {
            base.Init();
            // The null check keeps an existing instance when Init is called again.
            if (WordProxyInf.WordProxyFactory.IsWordInstalled && mReportingSystem == null)
            {
                mReportingSystem = WordProxyInf.WordProxyFactory.CreateInstance();
            }

            // The condition reduces to "Word is not installed, or Adobe is preferred".
            if ((WordProxyInf.WordProxyFactory.IsWordInstalled &&
                 WordProxyInf.WordProxyFactory.UseAdobeInsteadOfWord) ||
                !WordProxyInf.WordProxyFactory.IsWordInstalled)
            {
                // A license failure stops everything before any printing, after base.Init has
                // already set up mErrors.
                if (!r2AsposeProxy.AsposeProxy.LoadLicense())
                {
                    Logger.Log(125263,
                        "The report cannot be displayed because of an error related to the Aspose license.");
                    throw new Exception(
                        "The report cannot be displayed because of an error related to the Aspose license. \r\n Please contact your system administrator.");
                }
                if (mAsposeHelper == null)
                {
                    mAsposeHelper = new r2ReportingController.AsposeHelper();
                }
            }
        }

        public override int Distribute()
        {
            Logger.Log(125260, "Local printer Distribute start");

            int numOfSucceededDistributions = 0;
            // Runs sequentially whatever mMaxThreads is, because every iteration loads its
            // document into the same shared backend objects.
            for (int i = 0; i < dscList.List.Length; i++)
            {
                if (!string.IsNullOrEmpty(mErrors[i])) continue;

                DataSetContainer dsc = dscList.List[i];
                if (dsc == null || dsc.reportDetail == null || dsc.reportDetail.REPORT.Count <= 0) continue;

                ReportDetail.REPORTRow rr = dsc.reportDetail.REPORT[0];
                string time = DateTime.Now.ToFileTimeUtc().ToString();
                // The file time makes each name distinct, as in ReportingPath + "R" + key + "_" +
                // time + ".doc" for XML.1 and ".rtf" for other formats. ReportingPath is joined
                // without a separator, so it must end with one.
                string path = string.Format("{0}R{1}_{2}.{3}", ReportingSettings.ReportingPath,
                    rr.REPORT_KEY, time,
                    rr.FORMAT != "XML.1" ? "rtf" : "doc");

                try
                {
                    // A report without a map must not print with the map of the report before it.
                    if (mReportingSystem != null) mReportingSystem.DocumentMap = null;
                    if (mAsposeHelper != null) mAsposeHelper.DocumentMap = null;
                    if (rr.FORMAT == "XML.1")
                    {
                        // XML.1 bytes are written unchanged. The map goes to a sibling .xml file
                        // and is read back into whichever backend will print.
                        File.WriteAllBytes(path, rr.DOCUMENT);
                        if (!string.IsNullOrEmpty(rr.MAP))
                        {
                            File.WriteAllText(Path.ChangeExtension(path, ".xml"), rr.MAP);
                            if (WordProxyInf.WordProxyFactory.IsWordInstalled &&
                                !WordProxyInf.WordProxyFactory.UseAdobeInsteadOfWord && mReportingSystem != null)
                                mReportingSystem.DocumentMap = DocumentMap.Deserialize(File.ReadAllText(Path.ChangeExtension(path, ".xml")));
                            if (mAsposeHelper != null)
                                mAsposeHelper.DocumentMap = DocumentMap.Deserialize(File.ReadAllText(Path.ChangeExtension(path, ".xml")));
                        }
                    }
                    else
                    {
                        // When DOCUMENT_TEXT is null, no file is written for a non-XML report.
                        if (!rr.IsDOCUMENT_TEXTNull())
                        {
                            var tempCharData = rr.DOCUMENT_TEXT.ToCharArray();
                            var tempByteData = new byte[tempCharData.Length];
                            for (int j = 0; j < tempCharData.Length; j++)
                            {
                                // Each char becomes one byte holding its low 8 bits, e.g. 'A' (65)
                                // becomes 65 and 'é' (U+00E9) becomes 0xE9.
                                tempByteData[j] = (byte) tempCharData[j];
                            }
                            File.WriteAllBytes(path, tempByteData);
                        }
                    }
                    // The Word backend opens the file only when Word is preferred; the Aspose
                    // helper, when present, opens the same file.
                    if (WordProxyInf.WordProxyFactory.IsWordInstalled &&
                        !WordProxyInf.WordProxyFactory.UseAdobeInsteadOfWord && mReportingSystem != null)
                        mReportingSystem.Open(path);
                    if (mAsposeHelper != null)
                        mAsposeHelper.OpenExistingDocument(path);
                    PrintLoadedFile(rr.REPORT_KEY);
                    // Counted only after printing returns without an exception.
                    numOfSucceededDistributions++;
                }
                catch (Exception ex)
                {
                    string message = string.Format("Failed to distribute report: {0} due to exception: {1}",
                        rr.REPORT_KEY, ex.ToString());
                    Logger.Log(125263, message);
                    // Storing the message in mErrors makes Audit skip this report.
                    mErrors[i] = message;
                }
                finally
                {
                    try
                    {
                        // Close runs even when the Word backend skipped Open because Adobe is
                        // preferred.
                        if (mReportingSystem != null)
                        {
                            mReportingSystem.Close();
                        }
                        // The document file and its map file are removed from the reporting path.
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                        if (File.Exists(Path.ChangeExtension(path, ".xml")))
                        {
                            File.Delete(Path.ChangeExtension(path, ".xml"));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed delete is only logged and not stored in mErrors, so the report
                        // still counts as distributed.
                        string message = string.Format("Failed to delete file: {0} due to exception: {1}",
                            path, ex.ToString());
                        Logger.Log(125263, message);
                    }
                }
            }
            // After disposal Init must run again before another Distribute, because both backend
            // fields are null at this point.
            if (mAsposeHelper != null)
            {
                mAsposeHelper.Dispose();
                mAsposeHelper = null;
            }

            if (mReportingSystem != null)
            {
                mReportingSystem.Dispose();
                mReportingSystem = null;
            }

            Logger.Log(125260, "Local printer Distribute finish");

            return numOfSucceededDistributions;
        }

        public override void Audit()
        {
            Logger.Log(125260, "Local printer Audit start");

           // Unflagged entries are the ones that printed without an error; REPORT[0] of each
           // supplies its key and version.
           var subArrayIndex = Enumerable.Range(0, dscList.List.Length).Where(i => string.IsNullOrEmpty(mErrors[i])).ToArray();
            if (subArrayIndex.Length > 0)
            {
                var reportKeys = subArrayIndex.Select(i => dscList.List[i].reportDetail.REPORT[0].REPORT_KEY).ToArray();
                var versions = subArrayIndex.Select(i => dscList.List[i].reportDetail.REPORT[0].VERSION).ToArray();
            
                var res = RISDataStore.getInstance().SetReportsVersionDistributed(reportKeys, versions, mDocumentDistributionDetails);
                // The reply must hold one flag per submitted report, in the same order. Any other
                // length fails the whole audit without flagging any entry.
                if(res==null || res.Length!=subArrayIndex.Length)
                    throw new Exception("Audit Failed");

                for (int i = 0; i < res.Length; i++)
                {
                    // Positions map back through subArrayIndex: with {0, 2, 5} submitted, a false
                    // at position 1 flags index 2.
                    if (!res[i])
                        mErrors[subArrayIndex[i]] = "Audit failed";
                }
            }

            

            Logger.Log(125260, "Local printer Audit finish");
        }

        


        public virtual void PrintLoadedFile(decimal reportKey)
        {
            bool IsCC = false;
            DocumentMap map = null;
            if (WordProxyInf.WordProxyFactory.IsWordInstalled &&
                !WordProxyInf.WordProxyFactory.UseAdobeInsteadOfWord && mReportingSystem != null)
                map = mReportingSystem.DocumentMap;
            // When both backends exist, the Aspose helper's map replaces the Word one.
            if (mAsposeHelper != null)
                map = mAsposeHelper.DocumentMap;

            // Carbon copies print only when they are requested and the document map has a CC
            // field.
            if (mDocumentDistributionDetails.PrintCarbonCopy && ReportHelper.HasCCField(map))
            {
                CarbonCopy ccHelper = new CarbonCopy(false);
                ccHelper.SetCCAddressKeysByReportKey(reportKey);
                // Each CC address gets its own print: the fields are filled, printed, then undone,
                // so the next address starts from the plain document. With no addresses the plain
                // print below runs instead.
                if (ccHelper.GetCCAddressKeys().Count > 0)
                {
                    foreach (var cc in ccHelper.GetCCAddressKeys())
                    {
                        if (WordProxyInf.WordProxyFactory.IsWordInstalled &&
                            !WordProxyInf.WordProxyFactory.UseAdobeInsteadOfWord && mReportingSystem != null)
                        {
                            ReportHelper.SetCCFields(mReportingSystem, ccHelper.GetAddress(cc.Key, cc.Value));
                            PrintEngine.Print(mReportingSystem, mDocumentDistributionDetails.SendTo,
                                mDocumentDistributionDetails.Copies);
                            mReportingSystem.Undo();
                        }
                        if (mAsposeHelper != null)
                        {
                            mAsposeHelper.SetCCFields(ccHelper.GetAddress(cc.Key, cc.Value));
                            PrintEngine.Print(mAsposeHelper, mDocumentDistributionDetails.SendTo,
                                mDocumentDistributionDetails.Copies);
                            mAsposeHelper.UndoCCFields();
                        }
                    }
                    IsCC = true;
                }
            }

            // The plain print happens once on each active backend, so with both present the report
            // prints twice.
            if (!IsCC)
            {
                if (WordProxyInf.WordProxyFactory.IsWordInstalled &&
                    !WordProxyInf.WordProxyFactory.UseAdobeInsteadOfWord && mReportingSystem != null)
                {
                    PrintEngine.Print(mReportingSystem, mDocumentDistributionDetails.SendTo,
                        mDocumentDistributionDetails.Copies);
                }
                if (mAsposeHelper != null)
                {
                    PrintEngine.Print(mAsposeHelper, mDocumentDistributionDetails.SendTo,
                        mDocumentDistributionDetails.Copies);
                }
            }
        }
    }
}
