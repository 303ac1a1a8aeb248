/*
 * Declares a second letter distributer with no members beyond an empty public constructor. It
 * inherits everything from LetterDistributer, so changing its behaviour means overriding base
 * members here or editing the base class.
 */
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.Logging;
using Velneto.RISr2.Configuration;
using Velneto.RISr2.r2Common.Utils;
using Velneto.RISr2.DataWindow.DataWindowBase;
using Velneto.RISr2.Datastore;
using Velneto.RISr2.r2Common.Controls;
using Velneto.RISr2.ReportingController;
using Velneto.RISr2.r2Common.Word;
using Velneto.RISr2.r2Common.Reporting;
using Velneto.RISr2.r2Common.ControlIntercept;
using Velneto.RISr2.DataWindow;
using System.Windows.Forms;
using Velneto.RISr2.r2Common;
using WordProxyInf;

namespace Velneto.RISr2.DocumentDistribution
{
    public class CorrespondenceLetterDistributer : LetterDistributer
    {
        public CorrespondenceLetterDistributer()
        {
        }
    }
}
