/*
 * Declares the contract for letter distributers: Validate settles which document type key to use,
 * Resolve maps that type to document keys, and LoadDocument renders one document to bytes through
 * either a reporting-system proxy or an Aspose helper.
 */
using System.Collections.Generic;
using Velneto.RISr2.DataWindow.DataWindowBase;
using Velneto.RISr2.Datastore.WebReference;
using r2ReportingController;

namespace Velneto.RISr2.DocumentDistribution
{
    public interface ILetterDistributer
    {
        decimal Validate(decimal? docTypeKey, DataSetContainer aDSC, out string OutputMessage, out ResultType result);
        List<decimal> Resolve(decimal docTypeKey, Datastore.WebReference.DataSetContainer aDSC, out string OutputMessage, out ResultType result);
        byte[] LoadDocument(decimal docKey, Datastore.WebReference.DataSetContainer aDSC, DWContainer aDWC, WordProxyInf.IReportingSystem aWP, bool FinalizeReport, out string OutputMessage, out ResultType result);

        byte[] LoadDocument(decimal docKey, Datastore.WebReference.DataSetContainer aDSC, DWContainer aDWC, AsposeHelper asposeHelper, bool FinalizeReport, out string OutputMessage, out ResultType result);


    }

    /// <summary>
    /// Outcome that every distributer method reports; a Warning still comes with a usable return
    /// value.
    /// </summary>
    public enum ResultType
    {
        Success,
        Warning,
        Fail
    }
}
