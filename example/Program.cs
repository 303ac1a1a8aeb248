/*
 * Builds and prints a letter for each order in the server's order lookup table, then sends those
 * orders' diagnostic reports through a server distributer and a local printer distributer and
 * prints the resulting spool files. Letters follow a fixed chain: the loader turns order contexts
 * into data set containers, and a distributer per container validates, resolves document keys and
 * loads each document. Reports are gathered per order, loaded once as a single chunk, and that
 * same chunk is handed to both distributers. Both report runs go through Run, which calls the
 * distributer steps in a set order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Velneto.RISr2.DataWindow.DataWindowBase;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.DocumentDistribution;
using Velneto.RISr2.UI.Main_Components.DataWindowViewers;
using WordProxyInf;

namespace Example
{
    /// <summary>
    /// Builds a correspondence letter for each order of the sample server database, then
    /// distributes and prints its diagnostic reports.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Used twice below: as the letter kind passed to both factories and as the type the
        /// distributer validates against.
        /// </summary>
        private const decimal CORRESPONDENCE = 1;

        public static void Main()
        {
            OrderDetail orders = (OrderDetail)RISDataStore.getInstance().getLookupTable(new OrderDetail().DataSetName);
            // Each context carries only OrderID; its other keys stay 0.
            List<RISContext> contexts = orders.ORDERS.Rows.Cast<OrderDetail.ORDERSRow>().Select(order => new RISContext { OrderID = order.ORDER_KEY }).ToList();

            ILoader letterLoader = LetterLoaderFactory.CreateLetterLoader(CORRESPONDENCE);
            letterLoader.Init(contexts);
            // Asks for a chunk the size of the whole context list.
            foreach (DataSetContainer dsc in letterLoader.GetNextChunk(contexts.Count).List)
            {
                string message;
                ResultType result;
                ILetterDistributer distributer = LetterDistributerFactory.getDistributer(CORRESPONDENCE, dsc);
                // The type that Validate returns feeds Resolve. Later calls overwrite message and
                // result, so the line printed for each letter shows LoadDocument's result.
                decimal docType = distributer.Validate(CORRESPONDENCE, dsc, out message, out result);
                foreach (decimal docKey in distributer.Resolve(docType, dsc, out message, out result))
                {
                    byte[] letter = distributer.LoadDocument(docKey, dsc, new DWContainer(), WordProxyFactory.CreateInstance(), true, out message, out result);
                    Console.WriteLine("Letter {0} ({1}):", docKey, result);
                    // A null letter prints the message instead of the document bytes.
                    Console.WriteLine(letter == null ? message : Encoding.UTF8.GetString(letter));
                }
            }

            // Fetches each order's containers with empty second and third key lists, then makes
            // one context per report row, with only ReportKey set.
            List<RISContext> reports = orders.ORDERS.Rows.Cast<OrderDetail.ORDERSRow>()
                .SelectMany(order => RISDataStore.getInstance().getDSCsByKeysForLetterDistribution(new[] { order.ORDER_KEY }, new decimal[0], new decimal[0]).List)
                .SelectMany(dsc => dsc.reportDetail.REPORT.Rows.Cast<ReportDetail.REPORTRow>())
                .Select(report => new RISContext { ReportKey = report.REPORT_KEY }).ToList();
            DiagnosticReportsLoader reportLoader = new DiagnosticReportsLoader();
            reportLoader.Init(reports);
            // Both distributers below share this one chunk.
            DataSetContainerList chunk = reportLoader.GetNextChunk(reports.Count);

            // Clearing the spool folder first leaves only this run's jobs for the listing at the
            // end.
            if (Directory.Exists(Stubs.Printing.Printer.SpoolPath)) Directory.Delete(Stubs.Printing.Printer.SpoolPath, true);
            Run("Server", new DiagnosticReportServerDistributer(new DocumentDistributionDetails { ChangeStatusToApproved = true, SendTo = "archive", Copies = 1 }, chunk, 1));
            Run("Local printer", new DiagnosticReportLocalPrinterDistributer(new DocumentDistributionDetails { PrintCarbonCopy = true, SendTo = "Printer1", Copies = 1 }, chunk, 1));
            foreach (string job in Directory.GetFiles(Stubs.Printing.Printer.SpoolPath).OrderBy(file => file))
            {
                Console.WriteLine("Print job {0}:", Path.GetFileName(job));
                Console.WriteLine(File.ReadAllText(job));
            }
        }

        /// <summary>
        /// Calls the distributer steps in a fixed order: Init, Populate, PreDistributionAction,
        /// Distribute, Audit. The printed count is what Distribute returns.
        /// </summary>
        private static void Run(string name, DiagnosticReportDistributer distributer)
        {
            distributer.Init();
            distributer.Populate();
            distributer.PreDistributionAction();
            int count = distributer.Distribute();
            distributer.Audit();
            Console.WriteLine("{0}: {1} report(s) distributed. {2}", name, count, distributer.GetErrorSummary());
        }
    }
}
