/*
 * Walks the department lookup table from a key up through its parents and returns the keys as a
 * comma-separated chain.
 */
using System.Collections.Generic;
using Velneto.RISr2.Datastore.WebReference;

namespace Velneto.RISr2.Common
{
    public static class OrganizationStructureHelper
    {
        /// <summary>
        /// The department key and its parents up to the root, comma-separated, for example
        /// "12,3,1".
        /// </summary>
        public static string GetOrgHeirarchyFromSon(decimal orgStructureKey)
        {
            OrgStructure lookup = new OrgStructure();
            lookup = (OrgStructure)RISDataStore.getInstance().getLookupTable(lookup.DataSetName);

            // The starting key is added before any lookup, so a key missing from the table comes
            // back alone, e.g. "99".
            List<string> keys = new List<string> { orgStructureKey.ToString() };
            OrgStructure.ORG_STRUCTURERow row = lookup.ORG_STRUCTURE.FindByORG_STRUCTURE_KEY(orgStructureKey);
            // Stops at the first key with no row or at a row whose parent is null, which ends the
            // chain at the root.
            while (row != null && !row.IsPARENT_KEYNull())
            {
                keys.Add(row.PARENT_KEY.ToString());
                row = lookup.ORG_STRUCTURE.FindByORG_STRUCTURE_KEY(row.PARENT_KEY);
            }
            return string.Join(",", keys);
        }
    }
}
