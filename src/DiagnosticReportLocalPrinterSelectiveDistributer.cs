/*
 * Prints a loaded diagnostic report on a local printer, once for each address/resource pair given
 * to the constructor, when the document map has a CC field. Before each print it fills the CC
 * fields from that pair, and after the print it undoes them, so the next pair starts from the
 * unmodified document. The report can be rendered through the Word reporting system or the Aspose
 * helper. When both are usable, each one prints. Without a CC field, the report prints once
 * through whichever renderers are usable.
 */
using Velneto.RISr2.r2Common.Peripherals.Printing;
using Velneto.RISr2.r2Common.Word;
using Velneto.RISr2.Datastore.WebReference;
using System.Collections.Generic;
using WordProxyInf;
using Velneto.RISr2.DataWindow.DataWindowBase.DWHelpers;
using r2Common.Fields;

namespace Velneto.RISr2.DocumentDistribution
{
    public class DiagnosticReportLocalPrinterSelectiveDistributer : DiagnosticReportLocalPrinterDistributer
    {
        #region Attributes (Protected)

        /// <summary>
        /// Pairs passed to CarbonCopy.GetAddress as key and value, one printed copy per pair.
        /// </summary>
        protected KeyValuePair<decimal, decimal>[] mArrCCsAddrResId;

        #endregion

        #region Constructors (Public)

        /// <summary>
        /// The array is kept by reference, not copied, so later changes by the caller show up in
        /// the next print.
        /// </summary>
        public DiagnosticReportLocalPrinterSelectiveDistributer(DocumentDistributionDetails distributionDetails, DataSetContainerList dscl, KeyValuePair<decimal, decimal>[] arrAddrResId)
            : base(distributionDetails, dscl, 1)
        {
            mArrCCsAddrResId = arrAddrResId;
        }

        #endregion

        #region Methods (Public)

        public override void PrintLoadedFile(decimal reportKey)
        {
            bool printed = false;

            // When both renderers exist, the Aspose helper's map replaces the Word one, so the CC
            // check is made on the Aspose document.
            DocumentMap dm = null;
            if (WordProxyFactory.IsWordInstalled && !WordProxyFactory.UseAdobeInsteadOfWord && (this.mReportingSystem != null))
            {
                dm = this.mReportingSystem.DocumentMap;
            }

            if (this.mAsposeHelper != null)
            {
                dm = this.mAsposeHelper.DocumentMap;
            }

            if (ReportHelper.HasCCField(dm))
            {
                CarbonCopy cc = new CarbonCopy(false);
                // Each pair gets its own print job using the configured SendTo and Copies. Two
                // pairs with Copies = 2 therefore give four printouts.
                foreach (KeyValuePair<decimal, decimal> carbonCopyR in this.mArrCCsAddrResId)
                {
                    if (WordProxyFactory.IsWordInstalled && !WordProxyFactory.UseAdobeInsteadOfWord && (this.mReportingSystem != null))
                    {
						ReportHelper.SetCCFields(this.mReportingSystem, cc.GetAddress(carbonCopyR.Key, carbonCopyR.Value));
                        PrintEngine.Print(this.mReportingSystem, this.mDocumentDistributionDetails.SendTo, this.mDocumentDistributionDetails.Copies);
                        // Undo restores the document before the next pair, so addresses from
                        // earlier pairs do not pile up in the CC fields.
                        this.mReportingSystem.Undo();
                    }

                    if (this.mAsposeHelper != null)
                    {
						this.mAsposeHelper.SetCCFields(cc.GetAddress(carbonCopyR.Key, carbonCopyR.Value));
                        PrintEngine.Print(this.mAsposeHelper, this.mDocumentDistributionDetails.SendTo, this.mDocumentDistributionDetails.Copies);
                        this.mAsposeHelper.UndoCCFields();
                    }
                }

                // This is set even when the pair array is empty, in which case nothing is printed
                // and the fallback below is skipped.
                printed = true;
            }

            // The fallback is reached only when the map has no CC field. It prints once, with the
            // CC fields left untouched.
            if (!printed)
            {
                if (WordProxyFactory.IsWordInstalled && !WordProxyFactory.UseAdobeInsteadOfWord && (this.mReportingSystem != null))
                {
                    PrintEngine.Print(this.mReportingSystem, this.mDocumentDistributionDetails.SendTo, this.mDocumentDistributionDetails.Copies);
                }

                if (this.mAsposeHelper != null)
                {
                    PrintEngine.Print(this.mAsposeHelper, this.mDocumentDistributionDetails.SendTo, this.mDocumentDistributionDetails.Copies);
                }
            }
        }

        #endregion
    }
}
