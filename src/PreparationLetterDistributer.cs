/*
 * Adds nothing to LetterDistributer, so every behaviour comes unchanged from the base class.
 */
using Velneto.RISr2.Datastore;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.Configuration;
using Velneto.RISr2.r2Common.ControlIntercept;
using Velneto.RISr2.r2Common.Utils;
using Velneto.RISr2.Logging;

namespace Velneto.RISr2.DocumentDistribution
{
    public class PreparationLetterDistributer : LetterDistributer
    {

    }
}
