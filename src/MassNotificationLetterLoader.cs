/*
 * Letter loader override that pairs each container with the RIS context whose requested procedure
 * ID equals the one on the container's first requested procedure row.
 */
using System.Collections.Generic;
using System.Linq;
using Velneto.RISr2.DocumentDistribution;
using Velneto.RISr2.UI.Main_Components.DataWindowViewers;

namespace Velneto.RISr2.DocumentDistribution
{
    public class MassNotificationLetterLoader : LetterLoader
    {
        public override void AddValuesFromRISContext(Datastore.WebReference.DataSetContainerList containerList, List<RISContext> contextList)
        {
            foreach (Datastore.WebReference.DataSetContainer container in containerList.List)
            {
                // Only the first requested procedure row is read; a container with no such row
                // throws on the index.
                decimal procedureID = container.spsDetail.REQUESTED_PROCEDURE[0].REQUESTED_PROCEDURE_ID;

                // First throws when no context matches, so every container's procedure ID must
                // appear in contextList.
                RISContext context = contextList.First(cntxt => cntxt.RequestedProcID == procedureID);
            }

        }
    }
}
