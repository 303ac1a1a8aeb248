/*
 * Picks the engine by overload: a reporting system prints through PrintOut and an Aspose helper
 * through its own Print. Both pass on the printer name and copy count unchanged.
 */
using r2ReportingController;
using WordProxyInf;

namespace Velneto.RISr2.r2Common.Peripherals.Printing
{
    /// <summary>
    /// Prints the open document on the named printer.
    /// </summary>
    public static class PrintEngine
    {
        public static void Print(IReportingSystem reportingSystem, string sendTo, int copies)
        {
            reportingSystem.PrintOut(sendTo, copies);
        }

        public static void Print(AsposeHelper asposeHelper, string sendTo, int copies)
        {
            asposeHelper.Print(sendTo, copies);
        }
    }
}
