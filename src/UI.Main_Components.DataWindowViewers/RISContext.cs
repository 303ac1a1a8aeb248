namespace Velneto.RISr2.UI.Main_Components.DataWindowViewers
{
    /// <summary>
    /// One selected record of the caller's list: a report, a requested procedure or an order.
    /// </summary>
    public class RISContext
    {
        public decimal ReportKey { get; set; }
        public decimal PPSKEY { get; set; }
        public decimal RequestedProcID { get; set; }
        public decimal OrderID { get; set; }
    }
}
