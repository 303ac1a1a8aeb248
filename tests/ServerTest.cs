/*
 * Sets up and removes the test folder that every test in this assembly uses. The constructor
 * copies the build's data files into it and points the datastore, print spool and reporting
 * singletons at its subfolders. It also resets the shared switches and configuration. Edit and Add
 * let tests change stored data sets before loading, and PrintJobs reads back what the stubbed
 * printer spooled. Dispose deletes the whole folder.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Stubs.Printing;
using Velneto.RISr2.Configuration;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.r2Common.Reporting;
using Velneto.RISr2.r2Common.Utils;
using Velneto.RISr2.ReportingController;
using WordProxyInf;
using Xunit;

// The library keeps its settings, server and handlers in singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velneto.RISr2.DocumentDistribution.Tests
{
    /// <summary>
    /// Gives each test a fresh copy of the sample server database (example/data), its own
    /// report and print spool folders, and the sample settings of example/App.config.
    /// </summary>
    public abstract class ServerTest : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance keeps each test's files apart from those of every other
        /// test.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "dd" + Guid.NewGuid().ToString("N"));

        protected ServerTest()
        {
            string data = Path.Combine(Folder, "RISServer");
            Directory.CreateDirectory(data);
            // Copies each file from the data folder next to the test binaries, so every test
            // starts from the same sample rows.
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")))
            {
                File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
            }
            // Must be set before any lookup so the datastore reads this test's copy.
            RISDataStore.getInstance().DataPath = data;
            Printer.SpoolPath = Path.Combine(Folder, "spool");
            ReportingSettings.ReportingPath = Path.Combine(Folder, "reports");
            ReportingSettings.ReportingAutoTextPath = Path.Combine(Folder, "autotext");
            // One test sets this switch to true; resetting it here keeps later tests from
            // inheriting it.
            WordProxyFactory.UseAdobeInsteadOfWord = false;
            ReportingDirector.getInstance().reportingMode = ReportingDirector.ReportingMode.Standard;

            // The shared configuration is overwritten with fixed values so no test depends on what
            // an earlier one changed.
            SystemConfiguration config = GUIConfiguration.getInstance();
            config.EmailDeliveryMethodKey = 1;
            config.FaxDeliveryMethodKey = 2;
            config.PrintDeliveryMethodKey = 3;
            config.DocumentTypeCorrespondence = "1";
            config.DocumentTypeLetter = "2";
            config.DocumentTypeDiagnosticReport = "3";
            config.DocumentTypeCRNLetter = 4;
            config.DocumentTypeCRNSmsLetter = 5;
            config.DocumentTypeLayLetter = "6";
            config.DocumentTypeInterpretationLayLetter = "7";
            config.DocumentTypeFollowupLetter = "8";
            config.DocumentTypeRecallLetter = "9";
            config.DocumentTypeMassNotificationLetter = "10";
            config.DefaultSystemLanguageKey = 1;
            config.PatientLanguageLayLetters = true;
            config.IncludeOrgStructureHeirarchyInTemplates = true;
            config.MammographyFlowInUse = "MF_US_MM";
            config.USAMammoFollowupExamFollowupTypeKey = 1;
            config.USAMammoRecallExamFollowupTypeKey = 2;
            config.FinalizeReportOnLastSignButton = "N";
            config.SignLevel = 11;
            config.ApprovedStatusKey = 20;
            config.Signed1StatusKey = 11;
            config.Signed2StatusKey = 12;
            config.Signed3StatusKey = 13;
            config.ReportingSaveRTFInDocumentMap = false;
            config.RegisterForAdaptationTriggers = "";
            config.BulkDistributeChunkSize = 10;
        }

        public void Dispose()
        {
            // The recursive delete removes the data copy together with the spool and report
            // folders.
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Loads one data set of the server, lets the test change it and stores it back.
        /// </summary>
        protected static T Edit<T>(Action<T> change) where T : DataSet, new()
        {
            // A throwaway instance supplies the data set name used both for the lookup and for the
            // file written back.
            T dataSet = (T)RISDataStore.getInstance().getLookupTable(new T().DataSetName);
            change(dataSet);
            // Writes the changed set to its XML file in the data folder, under the data set's
            // name.
            dataSet.WriteXml(Path.Combine(RISDataStore.getInstance().DataPath, dataSet.DataSetName + ".xml"));
            return dataSet;
        }

        /// <summary>
        /// Adds a row from column name and value pairs.
        /// </summary>
        protected static DataRow Add(DataTable table, params object[] pairs)
        {
            // Columns not named in the pairs keep their defaults. Pairs must alternate name and
            // value.
            DataRow row = table.NewRow();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                row[(string)pairs[i]] = pairs[i + 1];
            }
            table.Rows.Add(row);
            return row;
        }

        /// <summary>
        /// The server's container of one order.
        /// </summary>
        protected static DataSetContainer Order(decimal orderKey)
        {
            // Passes the one order key with empty key lists for the other two arguments, and takes
            // the first container.
            return RISDataStore.getInstance().getDSCsByKeysForLetterDistribution(new[] { orderKey }, new decimal[0], new decimal[0]).List[0];
        }

        /// <summary>
        /// The print jobs in the order they were printed.
        /// </summary>
        protected static string[] PrintJobs()
        {
            // Sorting by file name gives print order. With no spool folder yet, nothing was
            // printed and the result is an empty array.
            return Directory.Exists(Printer.SpoolPath) ? Directory.GetFiles(Printer.SpoolPath).OrderBy(file => file).Select(File.ReadAllText).ToArray() : new string[0];
        }
    }
}
