/*
 * Tests DistributionUtils against the XML-file server. The tests seed stored data sets through
 * Edit and Add, load order 100 as a container, and then check which document keys, auto-text keys,
 * filter strings or archived distributions come back. Two cases also show GUIConfiguration
 * settings changing the outcome.
 */
using System;
using System.Linq;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.r2Common.Utils;
using Xunit;

namespace Velneto.RISr2.DocumentDistribution.Tests
{
    public class DistributionUtilsTests : ServerTest
    {
        [Fact]
        public void TranslatesDeliveryMethodsAndPicksAnAvailableDefault()
        {
            Assert.Equal(new[] { "E", "F", "P", "" }, new[] { 1m, 2m, 3m, 99m }.Select(DistributionUtils.DeliveryMethodKeyToCodeTransalator));
            Assert.Equal(new decimal?[] { 1, 2, 3, null, null }, new[] { "E", "F", "P", "X", null }.Select(DistributionUtils.DeliveryMethodCodeToKeyTransalator));

            // The requested default is kept when it is in the available list. Otherwise P, listed
            // first here, is chosen. With an empty or null list, the default comes back unchanged.
            Assert.Equal("F", DistributionUtils.GetDefaultAvailableDeliveryMethodCode("F", new[] { "P", "F" }));
            Assert.Equal("P", DistributionUtils.GetDefaultAvailableDeliveryMethodCode("E", new[] { "P", "F" }));
            Assert.Equal("E", DistributionUtils.GetDefaultAvailableDeliveryMethodCode("E", new string[0]));
            Assert.Equal("E", DistributionUtils.GetDefaultAvailableDeliveryMethodCode("E", null));
        }

        [Fact]
        public void EmailSystemMessageQueuesAnArchivedDistribution()
        {
            // The message must reach the stored DocumentArchive as one archive row with one
            // distribution row.
            DistributionUtils.EmailSystemMessage("ris@example.org", "Subject", "Body");

            DocumentArchive stored = (DocumentArchive)RISDataStore.getInstance().getLookupTable("DocumentArchive");
            DocumentArchive.DOCUMENT_ARCHIVERow archive = Assert.Single(stored.DOCUMENT_ARCHIVE.Rows.Cast<DocumentArchive.DOCUMENT_ARCHIVERow>());
            DocumentArchive.DOC_ARCHIVE_DISTRIBUTIONRow row = Assert.Single(stored.DOC_ARCHIVE_DISTRIBUTION.Rows.Cast<DocumentArchive.DOC_ARCHIVE_DISTRIBUTIONRow>());
            // A positive key shows that the posted row was renumbered on storing, and its
            // distribution row was moved to that same key.
            Assert.True(archive.DOCUMENT_ARCHIVE_KEY > 0);
            Assert.Equal(archive.DOCUMENT_ARCHIVE_KEY, row.DOCUMENT_ARCHIVE_KEY);
            // The final 1m is key 1, which the first test translates to delivery code E, so the
            // distribution is marked for email. One copy is recorded.
            Assert.Equal(new object[] { "ris@example.org", "Subject", "Body", 1m, 1m }, new object[] { row.SENT_TO, row.SUBJECT, row.BODY, row.COPIES, row.PREFERRED_DELIVERY_METHOD_KEY });

            // An empty or null address must throw rather than queue a distribution.
            Assert.ThrowsAny<Exception>(() => DistributionUtils.EmailSystemMessage("", "Subject", "Body"));
            Assert.ThrowsAny<Exception>(() => DistributionUtils.EmailSystemMessage(null, "Subject", "Body"));
        }

        [Fact]
        public void FindsAndChecksInterpretationLettersAndReportBodies()
        {
            Edit<InterpretationType>(ds =>
            {
                Add(ds.INTERP_TYPE_X_AUTO_TEXT, "INTERPRETATION_TYPE_KEY", 5, "DOCUMENT_TYPE_KEY", 7, "AUTO_TEXT_KEY", 40, "LANGUAGE_KEY", 1);
                Add(ds.INTERP_TYPE_X_AUTO_TEXT, "INTERPRETATION_TYPE_KEY", 5, "DOCUMENT_TYPE_KEY", 7, "AUTO_TEXT_KEY", 41, "LANGUAGE_KEY", 2);
                Add(ds.INTERP_TYPE_X_AUTO_TEXT, "INTERPRETATION_TYPE_KEY", 5, "DOCUMENT_TYPE_KEY", 3, "AUTO_TEXT_KEY", 42);
                Add(ds.INTERP_TYPE_X_AUTO_TEXT, "INTERPRETATION_TYPE_KEY", 5, "DOCUMENT_TYPE_KEY", 3, "AUTO_TEXT_KEY", 43);
            });
            Edit<AutoText>(ds =>
            {
                Add(ds.AUTO_TEXT_X_SPS, "AUTO_TEXT_KEY", 42, "SPS_CODE_KEY", 7);
                Add(ds.AUTO_TEXT_X_SPS, "AUTO_TEXT_KEY", 43, "SPS_CODE_KEY", 8);
            });
            Edit<Document>(ds =>
            {
                // Documents 50 to 54 each differ from 50 in one respect: 51 is the language-2
                // variant, 52 is inactive, 53 is linked by requested-procedure code 71 instead of
                // an SPS code, and 54 has SPS code 8.
                AddDocument(ds, 50, 7, 40, "Y", 1, null, "SPS_CODE", 7);
                AddDocument(ds, 51, 7, 41, "Y", 2, null, "SPS_CODE", 7);
                AddDocument(ds, 52, 7, 40, "N", 1, null, "SPS_CODE", 7);
                AddDocument(ds, 53, 7, 40, "Y", null, null, "RP_CODE", 71);
                AddDocument(ds, 54, 7, 40, "Y", 1, null, "SPS_CODE", 8);
            });
            DataSetContainer dsc = Order(100);

            // Only 50 and 53 survive for interpretation type 5 and document type 7, so the order's
            // SPS code must be 7 and its requested-procedure code 71. Type 6 has no links, so
            // nothing is found.
            Assert.Equal(new[] { 50m, 53m }, DistributionUtils.FindInterpretationDocument(5, 7, dsc).Select(row => row.DOCUMENT_KEY));
            Assert.Empty(DistributionUtils.FindInterpretationDocument(6, 7, dsc));
            // Auto texts 42 and 43 are both type-3 bodies for interpretation type 5. Only 42 is
            // tied to SPS code 7, so 43 is dropped.
            Assert.Equal(new[] { 42m }, DistributionUtils.FindInterpretationReportBody(5, dsc));
            Assert.Empty(DistributionUtils.FindInterpretationReportBody(6, dsc));

            // A null letter key counts as valid. Unknown 10, inactive 52 and wrong-SPS 54 fail,
            // while 50 and 53 pass.
            Assert.True(DistributionUtils.IsValidInterpretationLetterKey(null, dsc));
            Assert.False(DistributionUtils.IsValidInterpretationLetterKey(10, dsc));
            Assert.False(DistributionUtils.IsValidInterpretationLetterKey(52, dsc));
            Assert.False(DistributionUtils.IsValidInterpretationLetterKey(54, dsc));
            Assert.True(DistributionUtils.IsValidInterpretationLetterKey(53, dsc));
            Assert.True(DistributionUtils.IsValidInterpretationLetterKey(50, dsc));

            // Without a PPS code the SPS code comes through SPS_X_PPS.
            dsc.ppsDetail.PPS[0]["PPS_CODE_KEY"] = DBNull.Value;
            // The same keys come back, so the fallback path yields the same SPS code 7.
            Assert.Equal(new[] { 50m, 53m }, DistributionUtils.FindInterpretationDocument(5, 7, dsc).Select(row => row.DOCUMENT_KEY));
            Assert.Equal(new[] { 42m }, DistributionUtils.FindInterpretationReportBody(5, dsc));
            Assert.True(DistributionUtils.IsValidInterpretationLetterKey(50, dsc));
        }

        [Fact]
        public void FreeDSCListClearsTheList()
        {
            // Order 100 and requested procedure 500 give two containers, one for the whole order
            // and one narrowed to the procedure. No report keys are passed.
            DataSetContainerList list = RISDataStore.getInstance().getDSCsByKeysForLetterDistribution(new[] { 100m }, new[] { 500m }, new decimal[0]);
            // entries is the same array that list.List refers to, so the later Assert.All shows
            // that FreeDSCList nulls each element before dropping the array.
            DataSetContainer[] entries = list.List;
            Assert.Equal(2, entries.Length);

            DistributionUtils.FreeDSCList(list);

            Assert.Null(list.List);
            Assert.All(entries, Assert.Null);
            // Freeing an already freed list, or a null list, must not throw.
            DistributionUtils.FreeDSCList(list);
            DistributionUtils.FreeDSCList(null);
        }

        [Fact]
        public void LanguageFilterKeepsThePatientsOrTheDefaultLanguage()
        {
            Document documents = Edit<Document>(ds =>
            {
                AddDocument(ds, 60, 7, 40, "Y", 1, null, "SPS_CODE", 7);
                AddDocument(ds, 61, 7, 40, "Y", 2, null, "SPS_CODE", 7);
                AddDocument(ds, 62, 7, 40, "Y", null, null, "SPS_CODE", 7);
            });
            DataSetContainer dsc = Order(100);
            // The filter is appended directly after "DOCUMENT_TYPE_KEY = 7" in a DataTable.Select
            // expression, so a non-empty filter must begin with its own conjunction.
            Func<decimal[]> selected = () => documents.DOCUMENT.Select("DOCUMENT_TYPE_KEY = 7" + DistributionUtils.GetLanguageFilter(7, dsc)).Select(row => (decimal)row["DOCUMENT_KEY"]).ToArray();

            // Document types 3, 4 and 5 get no language restriction.
            Assert.All(new[] { 3m, 4m, 5m }, type => Assert.Equal("", DistributionUtils.GetLanguageFilter(type, dsc)));
            // 60 matches the patient's language 1, and 62 has no language and is kept too.
            Assert.Equal(new[] { 60m, 62m }, selected());

            // With the patient's language cleared, the system default key 2 applies, giving 61
            // plus the language-free 62.
            dsc.patientDetail.PERSON[0]["LANGUAGE_KEY"] = DBNull.Value;
            GUIConfiguration.getInstance().DefaultSystemLanguageKey = 2;
            Assert.Equal(new[] { 61m, 62m }, selected());
        }

        [Fact]
        public void OrgStructureFilterKeepsTheModalitysDepartments()
        {
            Edit<OrgStructure>(ds =>
            {
                // The tree runs 12 to 3 to 1. Department 99 stands apart, and modality 1 sits in
                // department 12.
                Add(ds.ORG_STRUCTURE, "ORG_STRUCTURE_KEY", 1);
                Add(ds.ORG_STRUCTURE, "ORG_STRUCTURE_KEY", 3, "PARENT_KEY", 1);
                Add(ds.ORG_STRUCTURE, "ORG_STRUCTURE_KEY", 12, "PARENT_KEY", 3);
                Add(ds.ORG_STRUCTURE, "ORG_STRUCTURE_KEY", 99);
            });
            Edit<Modality>(ds => Add(ds.MODALITY, "MODALITY_KEY", 1, "ORG_STRUCTURE_KEY", 12));
            Edit<InterpretationType>(ds => Add(ds.INTERP_TYPE_X_AUTO_TEXT, "INTERPRETATION_TYPE_KEY", 9, "DOCUMENT_TYPE_KEY", 3, "AUTO_TEXT_KEY", 80));
            Edit<Document>(ds =>
            {
                AddDocument(ds, 74, 3, 80, "Y", null, null, "SPS_CODE", 7);
                AddDocument(ds, 72, 3, 80, "Y", null, 1, "SPS_CODE", 7);
                AddDocument(ds, 70, 3, 80, "Y", null, 12, "SPS_CODE", 7);
                AddDocument(ds, 73, 3, 80, "Y", null, 99, "SPS_CODE", 7);
                AddDocument(ds, 71, 3, 80, "Y", null, 3, "SPS_CODE", 7);
            });
            DataSetContainer dsc = Order(100);
            Func<decimal[]> found = () => DistributionUtils.FindInterpretationDocument(9, 3, dsc).Select(row => row.DOCUMENT_KEY).ToArray();

            // The filter lists the modality's department and then each ancestor upward: 12, 3, 1.
            Assert.Contains("in (12,3,1)", DistributionUtils.GetOrgStructureFilter(3, dsc));
            // Rows in 12, 3 and 1 come first under the descending sort. Null-department 74 is also
            // kept and comes last, and 73 in department 99 is excluded.
            Assert.Equal(new[] { 70m, 71m, 72m, 74m }, found());
            // Only types 3, 4 and 5 get the descending department sort. Type 7 gets neither a sort
            // nor a filter.
            Assert.All(new[] { 3m, 4m, 5m }, type => Assert.Equal("ORG_STRUCTURE_KEY DESC", DistributionUtils.GetOrgStructureSort(type)));
            Assert.Equal("", DistributionUtils.GetOrgStructureSort(7));
            Assert.Equal("", DistributionUtils.GetOrgStructureFilter(7, dsc));

            GUIConfiguration.getInstance().IncludeOrgStructureHeirarchyInTemplates = false;
            // Without the hierarchy, only the modality's own department 12 and the null-department
            // 74 remain.
            Assert.Equal(new[] { 70m, 74m }, found());

            dsc.ppsDetail.PPS[0]["MODALITY_KEY"] = DBNull.Value;
            Assert.Equal("", DistributionUtils.GetOrgStructureFilter(3, dsc));
            // With no modality there is no filter, so all five rows stay. The descending sort then
            // orders them 99, 12, 3, 1, with the null department last.
            Assert.Equal(new[] { 73m, 70m, 71m, 72m, 74m }, found());
        }

        /// <summary>
        /// Adds one DOCUMENT row, storing a null language or department as DBNull. It also adds a
        /// link row in the table named from link. For example, "SPS_CODE" fills
        /// DOCUMENT_X_SPS_CODE.SPS_CODE_KEY with code.
        /// </summary>
        private static void AddDocument(Document ds, int key, int type, int autoText, string active, object language, object org, string link, int code)
        {
            Add(ds.DOCUMENT, "DOCUMENT_KEY", key, "DOCUMENT_TYPE_KEY", type, "AUTO_TEXT_KEY", autoText, "ACTIVE", active,
                "LANGUAGE_KEY", language ?? DBNull.Value, "ORG_STRUCTURE_KEY", org ?? DBNull.Value);
            Add(ds.Tables["DOCUMENT_X_" + link], "DOCUMENT_KEY", key, link + "_KEY", code);
        }
    }
}
