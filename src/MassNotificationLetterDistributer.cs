/*
 * Distributes mass notification letters with the base validation, resolution and letter building
 * unchanged.
 */
using Velneto.RISr2.r2Common.Reporting;

namespace Velneto.RISr2.DocumentDistribution
{
    public class MassNotificationLetterDistributer : LetterDistributer
    {
    }
}
