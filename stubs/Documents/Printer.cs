// Stand-in for the printers (a device): each print job becomes a text file in the folder of
// setting PrintSpoolPath (default PrintSpool in the application folder), holding the printer
// name, the number of copies and the printed text.
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace Stubs.Printing
{
    public static class Printer
    {
        private static int mJobs;

        static Printer()
        {
            SpoolPath = ConfigurationManager.AppSettings["PrintSpoolPath"] ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrintSpool");
        }

        public static string SpoolPath { get; set; }

        /// <summary>
        /// Writes the job and returns its file; job files sort in the order they were printed.
        /// </summary>
        public static string Print(string printerName, int copies, string text)
        {
            Directory.CreateDirectory(SpoolPath);
            string file = Path.Combine(SpoolPath, string.Format("job{0:yyyyMMddHHmmssfff}_{1:D5}.txt", DateTime.Now, Interlocked.Increment(ref mJobs)));
            File.WriteAllText(file, "Printer: " + printerName + Environment.NewLine + "Copies: " + copies + Environment.NewLine + Environment.NewLine + text);
            return file;
        }
    }
}
