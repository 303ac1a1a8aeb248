/*
 * Tests letter distribution: how the factory picks a distributer from the document type, the
 * mammography flow setting and the order's follow-up data; how distributers validate a requested
 * type and resolve document keys; how letter documents are built; and how letter loaders turn
 * contexts into data-set containers chunk by chunk. The constructor seeds document types, and each
 * test adds its own rows through Edit. Mammo builds the order, and Handler sets the flow before
 * asking the factory, because the flow in force at that moment decides the handler. Resolve
 * asserts success, so tests only compare the returned keys. The message and result fields receive
 * the out values of the last call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using r2ReportingController;
using Velneto.RISr2.DataWindow.DataWindowBase;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.r2Common.Utils;
using Velneto.RISr2.UI.Main_Components.DataWindowViewers;
using WordProxyInf;
using Xunit;

namespace Velneto.RISr2.DocumentDistribution.Tests
{
    public class LetterTests : ServerTest
    {
        /// <summary>
        /// Assigned in this order to document type keys 11 to 15 by the constructor.
        /// </summary>
        private static readonly string[] ReminderCodes =
        {
            "MF_US_MM_1ST_REMINDER_LETTER", "MF_US_MM_2ND_REMINDER_LETTER", "MF_US_MM_3RD_REMINDER_LETTER",
            "MF_US_MM_1ST_CERTIFIED_LETTER", "MF_US_MM_2ND_CERTIFIED_LETTER"
        };

        /// <summary>
        /// Out targets shared by every call in a test, so each assertion reads the values from the
        /// call made just before it.
        /// </summary>
        private string message;
        private ResultType result;

        /// <summary>
        /// Active document types 6 to 10 and the reminder types 11 to 15; type 2 is inactive.
        /// </summary>
        public LetterTests()
        {
            Edit<DocumentType>(ds =>
            {
                Add(ds.DOCUMENT_TYPE, "DOCUMENT_TYPE_KEY", 2m, "CODE", "LETTER", "ACTIVE", "N");
                // Keys above 10 take ReminderCodes[key - 11]; for example, key 13 becomes
                // "MF_US_MM_3RD_REMINDER_LETTER". The other keys get "T" plus the key, such as
                // "T6".
                for (int key = 6; key <= 15; key++)
                {
                    Add(ds.DOCUMENT_TYPE, "DOCUMENT_TYPE_KEY", (decimal)key, "CODE", key > 10 ? ReminderCodes[key - 11] : "T" + key, "ACTIVE", "Y");
                }
            });
        }

        /// <summary>
        /// Order 100 with a follow-up type (on PPS 300 when followupPps), a letter stream (next
        /// letter 11, BIRADS 4), a final assessment of BIRADS 4, PPS BIRADS 4 and report
        /// interpretation type 3; a null type gives the plain order.
        /// </summary>
        private static DataSetContainer Mammo(int? followupType, bool followupPps = true)
        {
            DataSetContainer dsc = Order(100);
            // A null type leaves the follow-up, stream, assessment and interpretation data unset.
            // Validate_HandlerTakesItsTypeAndNeedsItsStudyData relies on this to produce its
            // missing-data messages.
            if (followupType.HasValue)
            {
                dsc.orderDetail.ORDERS[0]["FOLLOWUP_TYPE_KEY"] = (decimal)followupType.Value;
                // Leaving out the PPS key makes follow-up type 1 under type 8, and type 2 with no
                // requested type, yield no handler.
                if (followupPps) dsc.orderDetail.ORDERS[0]["FOLLOWUP_PPS_KEY"] = 300m;
                Add(dsc.orderDetail.ORDER_FOLLOWUP, "ORDER_KEY", 100m, "NEXT_LETTER_DOCUMENT_TYPE", 11m, "ORIGINAL_BIRADS_KEY", 4m);
                Add(dsc.findingDetail.FINAL_ASSESMENT, "ORDER_KEY", 100m, "BIRADS_KEY", 4m);
                dsc.ppsDetail.PPS[0]["BIRADS_KEY"] = 4m;
                dsc.reportDetail.REPORT[0]["INTERPRETATION_TYPE_KEY"] = 3m;
            }
            return dsc;
        }

        private static ILetterDistributer Handler(string flow, decimal? type, DataSetContainer dsc)
        {
            // Must be set before getDistributer, because the factory decides by the current flow.
            GUIConfiguration.getInstance().MammographyFlowInUse = flow;
            return LetterDistributerFactory.getDistributer(type, dsc);
        }

        /// <summary>
        /// A letter document using template 30, linked by "SPS_CODE", "RP_CODE" or "STUDY_SERIES".
        /// </summary>
        private static void Doc(Document ds, decimal key, decimal type, decimal autoText, string link, decimal code, string active = "Y", decimal language = 1)
        {
            Add(ds.DOCUMENT, "DOCUMENT_KEY", key, "DOCUMENT_TYPE_KEY", type, "AUTO_TEXT_KEY", autoText, "REPORT_TEMPLATE_KEY", 30m, "ACTIVE", active, "LANGUAGE_KEY", language);
            // The link name selects both the table and the column; for example, "RP_CODE" adds a
            // row to DOCUMENT_X_RP_CODE with RP_CODE_KEY set to the code.
            Add(ds.Tables["DOCUMENT_X_" + link], "DOCUMENT_KEY", key, link + "_KEY", code);
        }

        private List<decimal> Resolve(ILetterDistributer handler, decimal type, DataSetContainer dsc)
        {
            // Fails the test at once on any result other than Success, so callers only compare
            // keys.
            List<decimal> keys = handler.Resolve(type, dsc, out message, out result);
            Assert.Equal(ResultType.Success, result);
            return keys;
        }

        /// <summary>
        /// Types 1, 2, 10 and 11 to 15 pick their handler from the type alone. Type 6 gives
        /// LayLetterDistributer under MF_US_MM, OldLayLetterDistributer under US_MM, and none under
        /// EAMER_MM. Types 8 and 9 need US_MM plus the matching follow-up type, and type 8 also
        /// needs the PPS key. With no type, US_MM maps follow-up 1 to follow-up letters and 2 to
        /// recall letters, MF_US_MM maps follow-up 0 to reminders, and unknown type 99 gives null.
        /// </summary>
        [Theory]
        [InlineData("MF_US_MM", 1, 0, true, "CorrespondenceLetterDistributer")]
        [InlineData("MF_US_MM", 2, 0, true, "PreparationLetterDistributer")]
        [InlineData("MF_US_MM", 6, 0, true, "LayLetterDistributer")]
        [InlineData("US_MM", 6, 0, true, "OldLayLetterDistributer")]
        [InlineData("EAMER_MM", 6, 0, true, null)]
        [InlineData("EAMER_MM", 7, 0, true, "InterpretationLayLetterDistributer")]
        [InlineData("MF_US_MM", 10, 0, true, "MassNotificationLetterDistributer")]
        [InlineData("MF_US_MM", 11, 0, true, "ReminderLetterDistributer")]
        [InlineData("MF_US_MM", 12, 0, true, "ReminderLetterDistributer")]
        [InlineData("MF_US_MM", 13, 0, true, "ReminderLetterDistributer")]
        [InlineData("MF_US_MM", 14, 0, true, "ReminderLetterDistributer")]
        [InlineData("MF_US_MM", 15, 0, true, "ReminderLetterDistributer")]
        [InlineData("US_MM", 8, 1, true, "FollowupLetterDistributer")]
        [InlineData("US_MM", 8, 1, false, null)]
        [InlineData("US_MM", 8, 2, true, null)]
        [InlineData("MF_US_MM", 8, 1, true, null)]
        [InlineData("US_MM", 9, 2, true, "RecallLetterDistributer")]
        [InlineData("US_MM", 9, 1, true, null)]
        [InlineData("US_MM", null, 1, true, "FollowupLetterDistributer")]
        [InlineData("US_MM", null, 2, true, "RecallLetterDistributer")]
        [InlineData("US_MM", null, 2, false, null)]
        [InlineData("US_MM", null, 3, true, null)]
        [InlineData("MF_US_MM", null, 0, true, "ReminderLetterDistributer")]
        [InlineData("MF_US_MM", null, null, true, null)]
        [InlineData("MF_US_MM", 99, 0, true, null)]
        public void Factory_PicksHandlerByTypeFlowAndOrder(string flow, int? type, int? followupType, bool followupPps, string expected)
        {
            ILetterDistributer handler = Handler(flow, type, Mammo(followupType, followupPps));

            // The null-conditional lets a missing handler compare equal to a null expected name.
            Assert.Equal(expected, handler?.GetType().Name);
        }

        [Fact]
        public void Validate_AcceptsOnlyActiveDocumentTypes()
        {
            DataSetContainer dsc = Order(100);
            ILetterDistributer handler = LetterDistributerFactory.getDistributer(1, dsc);

            // Success returns the requested key. Inactive type 2 and missing type 99 both return
            // -1 with the same message. A null key returns -1 but keeps Success.
            Assert.Equal(1, handler.Validate(1, dsc, out message, out result));
            Assert.Equal(ResultType.Success, result);
            foreach (decimal inactiveOrMissing in new[] { 2m, 99m })
            {
                Assert.Equal(-1, handler.Validate(inactiveOrMissing, dsc, out message, out result));
                Assert.Equal(ResultType.Fail, result);
                Assert.Equal("Document type does not exist.", message);
            }
            Assert.Equal(-1, handler.Validate(null, dsc, out message, out result));
            Assert.Equal(ResultType.Success, result);
        }

        /// <summary>
        /// Without a key each handler takes its own type; it fails when the study lacks its data,
        /// and for an unknown key.
        /// </summary>
        [Theory]
        [InlineData("US_MM", 8, 1, 8, "This is not a follow up order.", "This is not a follow up letter type.")]
        [InlineData("US_MM", 9, 2, 9, "This is not a recall order.", "This is not a recall letter type.")]
        [InlineData("MF_US_MM", 11, 0, 11, "Letter stream does not exist.", "Document type does not exist.")]
        [InlineData("MF_US_MM", 6, 0, 6, "BIRADS is not set for the study.", "Document type does not exist.")]
        [InlineData("US_MM", 6, 0, 6, "BIRADS is not set for the study.", "Document type does not exist.")]
        [InlineData("EAMER_MM", 7, 0, 7, "Interpretation Type is not set for the study.", "Document type does not exist.")]
        public void Validate_HandlerTakesItsTypeAndNeedsItsStudyData(string flow, int type, int followupType, int expected, string missing, string unknown)
        {
            DataSetContainer dsc = Mammo(followupType);
            ILetterDistributer handler = Handler(flow, type, dsc);

            // A null key makes each handler fall back to its own type, which is why expected
            // equals type in every row.
            Assert.Equal(expected, handler.Validate(null, dsc, out message, out result));
            Assert.Equal(ResultType.Success, result);
            Assert.Equal(-1, handler.Validate(99, dsc, out message, out result));
            Assert.Equal(ResultType.Fail, result);
            Assert.Equal(unknown, message);
            // A plain order without follow-up, stream, BIRADS or interpretation data makes the
            // handler's own-type lookup fail with the handler-specific message.
            Assert.Equal(-1, handler.Validate(null, Mammo(null), out message, out result));
            Assert.Equal(ResultType.Fail, result);
            Assert.Equal(missing, message);
        }

        /// <summary>
        /// Key 5 stands inside the entry 35 of the list but is no entry of it.
        /// </summary>
        [Theory]
        [InlineData(8, 1, "This is not a follow up letter type.")]
        [InlineData(9, 2, "This is not a recall letter type.")]
        public void Validate_FollowupAndRecallTakeOnlyWholeEntriesOfTheirTypeList(int type, int followupType, string expected)
        {
            // The lists contain "35" and a space after the comma. Types 8 and 9 are still
            // accepted, while 5 is neither picked by the factory nor validated, so entries are
            // compared whole.
            GUIConfiguration.getInstance().DocumentTypeFollowupLetter = "35, 8";
            GUIConfiguration.getInstance().DocumentTypeRecallLetter = "35, 9";
            DataSetContainer dsc = Mammo(followupType);
            ILetterDistributer handler = Handler("US_MM", type, dsc);

            Assert.Null(Handler("US_MM", 5, dsc));
            Assert.Equal(type, handler.Validate(type, dsc, out message, out result));
            Assert.Equal(-1, handler.Validate(5, dsc, out message, out result));
            Assert.Equal(expected, message);
        }

        [Theory]
        [InlineData("US_MM", 8, 1, "MF_US_MM", "Old US mammography workflow is not active.")]
        [InlineData("US_MM", 9, 2, "MF_US_MM", "Old US mammography workflow is not active.")]
        [InlineData("US_MM", 6, 0, "MF_US_MM", "Old US mammography workflow is not active.")]
        [InlineData("MF_US_MM", 11, 0, "US_MM", "New US mammography workflow is not active.")]
        [InlineData("MF_US_MM", 6, 0, "EAMER_MM", "New US mammography workflow is not active.")]
        [InlineData("EAMER_MM", 7, 0, "MF_US_MM", "EAMER mammography workflow is not active.")]
        public void Validate_MammographyHandlerFailsUnderAnotherFlow(string flow, int type, int followupType, string otherFlow, string expected)
        {
            DataSetContainer dsc = Mammo(followupType);
            ILetterDistributer handler = Handler(flow, type, dsc);
            // The flow is changed after the handler is created, so Validate checks the flow in
            // force at call time and names the workflow it needs.
            GUIConfiguration.getInstance().MammographyFlowInUse = otherFlow;

            Assert.Equal(-1, handler.Validate(type, dsc, out message, out result));
            Assert.Equal(ResultType.Fail, result);
            Assert.Equal(expected, message);
        }

        /// <summary>
        /// Stream: next letter 11 (interval 6) for BIRADS 4; 12 comes later, 13 at the same time.
        /// </summary>
        [Fact]
        public void Reminder_WarnsWhenRequestedLetterComesAfterStreamsNextLetter()
        {
            Edit<Birads>(ds =>
            {
                // Types 11 and 13 share interval 6, and type 12 has interval 12. With type 11 as
                // the stream's next letter, requesting 12 warns but still returns 12, 13 succeeds,
                // and 14 fails because it has no row for BIRADS 4.
                Add(ds.BIRADS_X_DOCUMENT_TYPE, "BIRADS_KEY", 4m, "DOCUMENT_TYPE_KEY", 11m, "ACTIVE", "Y", "INTERVAL", 6m);
                Add(ds.BIRADS_X_DOCUMENT_TYPE, "BIRADS_KEY", 4m, "DOCUMENT_TYPE_KEY", 12m, "ACTIVE", "Y", "INTERVAL", 12m);
                Add(ds.BIRADS_X_DOCUMENT_TYPE, "BIRADS_KEY", 4m, "DOCUMENT_TYPE_KEY", 13m, "ACTIVE", "Y", "INTERVAL", 6m);
            });
            DataSetContainer dsc = Mammo(0);
            ILetterDistributer handler = Handler("MF_US_MM", null, dsc);

            Assert.Equal(12, handler.Validate(12, dsc, out message, out result));
            Assert.Equal(ResultType.Warning, result);
            Assert.Equal("The requested letter must be distributed after the letter that is defined in the letter stream.", message);
            Assert.Equal(13, handler.Validate(13, dsc, out message, out result));
            Assert.Equal(ResultType.Success, result);
            Assert.Equal(-1, handler.Validate(14, dsc, out message, out result));
            Assert.Equal(ResultType.Fail, result);
            Assert.Equal("Document type is not defined for the letter stream's BIRADS.", message);

            // Rows[0] is the type 11 row. Once it is inactive, the stream's next letter has no
            // definition, so even type 12 fails.
            Edit<Birads>(ds => ds.BIRADS_X_DOCUMENT_TYPE.Rows[0]["ACTIVE"] = "N");
            Assert.Equal(-1, handler.Validate(12, dsc, out message, out result));
            Assert.Equal(ResultType.Fail, result);
            Assert.Equal("Next letter stream's document type is not defined for the letter stream's BIRADS.", message);
        }

        [Fact]
        public void Resolve_FindsActiveDocumentsLinkedToTheOrderOnce()
        {
            // Gives the order's second requested procedure study series 5, which document 11 is
            // linked to.
            Edit<SPSDetail>(ds => ds.REQUESTED_PROCEDURE[1]["STUDY_SERIES_KEY"] = 5m);
            Edit<Document>(ds =>
            {
                // Document 12 is inactive, 14 is linked to RP code 72, which this order does not
                // match, and 15 has type 2; so only 11 and 13 join document 10 from the base data.
                Doc(ds, 11, 1, 20, "STUDY_SERIES", 5);
                Doc(ds, 12, 1, 20, "SPS_CODE", 7, "N");
                Doc(ds, 13, 1, 20, "RP_CODE", 71);
                Doc(ds, 14, 1, 20, "RP_CODE", 72);
                Doc(ds, 15, 2, 20, "SPS_CODE", 7);
            });
            DataSetContainer dsc = Order(100);
            ILetterDistributer handler = LetterDistributerFactory.getDistributer(1, dsc);

            Assert.Equal(new[] { 10m, 11m, 13m }, Resolve(handler, 1, dsc));
            // Without SPS detail only the ordered procedure items count.
            dsc.spsDetail = null;
            Assert.Equal(new[] { 10m }, Resolve(handler, 1, dsc));
        }

        [Fact]
        public void Resolve_ReminderTakesActiveDocumentsOfTheStreamsBirads()
        {
            Edit<Birads>(ds => Add(ds.BIRADS_X_AUTO_TEXT, "BIRADS_KEY", 4m, "DOCUMENT_TYPE_KEY", 11m, "AUTO_TEXT_KEY", 20m, "LANGUAGE_KEY", 1m));
            Edit<Document>(ds =>
            {
                // Document 20 is returned although its SPS code link is 99, so reminder resolution
                // matches on type, the stream BIRADS auto text and active state. Document 21 is
                // inactive, 22 has another auto text, and 23 has another type.
                Doc(ds, 20, 11, 20, "SPS_CODE", 99);
                Doc(ds, 21, 11, 20, "SPS_CODE", 7, "N");
                Doc(ds, 22, 11, 21, "SPS_CODE", 7);
                Doc(ds, 23, 12, 20, "SPS_CODE", 7);
            });
            DataSetContainer dsc = Mammo(0);

            Assert.Equal(new[] { 20m }, Resolve(Handler("MF_US_MM", 11, dsc), 11, dsc));
        }

        /// <summary>
        /// Documents 30 to 32 (language 1) and 34 (language 2) have the BIRADS 4 auto text.
        /// </summary>
        [Theory]
        [InlineData("MF_US_MM", 1, true, "30 31 32")]
        [InlineData("MF_US_MM", 2, true, "34")]
        [InlineData("MF_US_MM", null, true, "30 31 32")]
        [InlineData("MF_US_MM", 2, false, "30 31 32")]
        [InlineData("US_MM", 1, true, "30 31 32")]
        [InlineData("US_MM", 2, true, "34")]
        [InlineData("US_MM", null, true, "30 31 32")]
        [InlineData("US_MM", 2, false, "30 31 32")]
        public void Resolve_LayLettersOfStudyInPatientOrDefaultLanguage(string flow, int? language, bool patientLanguage, string expected)
        {
            Edit<SPSDetail>(ds => ds.REQUESTED_PROCEDURE[1]["STUDY_SERIES_KEY"] = 5m);
            Edit<Birads>(ds =>
            {
                // Auto text 20 is defined for BIRADS 4 in languages 1 and 2.
                Add(ds.BIRADS_X_AUTO_TEXT, "BIRADS_KEY", 4m, "DOCUMENT_TYPE_KEY", 6m, "AUTO_TEXT_KEY", 20m, "LANGUAGE_KEY", 1m);
                Add(ds.BIRADS_X_AUTO_TEXT, "BIRADS_KEY", 4m, "DOCUMENT_TYPE_KEY", 6m, "AUTO_TEXT_KEY", 20m, "LANGUAGE_KEY", 2m);
            });
            Edit<Document>(ds =>
            {
                // Documents 30 to 32 are found through SPS code, RP code and study series.
                // Document 33 (RP code 72), 35 (auto text 21) and 36 (inactive) never match, and
                // 34 matches only in language 2.
                Doc(ds, 30, 6, 20, "SPS_CODE", 7);
                Doc(ds, 31, 6, 20, "RP_CODE", 71);
                Doc(ds, 32, 6, 20, "STUDY_SERIES", 5);
                Doc(ds, 33, 6, 20, "RP_CODE", 72);
                Doc(ds, 34, 6, 20, "SPS_CODE", 7, "Y", 2);
                Doc(ds, 35, 6, 21, "SPS_CODE", 7);
                Doc(ds, 36, 6, 20, "SPS_CODE", 7, "N");
            });
            // When patient language is off, language 1 is used even for a patient with language 2.
            // When the patient has no language, language 1 is used too. Both flows give the same
            // results.
            GUIConfiguration.getInstance().PatientLanguageLayLetters = patientLanguage;
            DataSetContainer dsc = Mammo(0);
            dsc.patientDetail.PERSON[0]["LANGUAGE_KEY"] = language.HasValue ? (object)(decimal)language.Value : System.DBNull.Value;
            ILetterDistributer handler = Handler(flow, 6, dsc);

            Assert.Equal(expected, string.Join(" ", Resolve(handler, 6, dsc)));
            // A PPS without a code of its own takes the code of its SPS.
            dsc.ppsDetail.PPS[0]["PPS_CODE_KEY"] = System.DBNull.Value;
            Assert.Equal(expected, string.Join(" ", Resolve(handler, 6, dsc)));
        }

        [Fact]
        public void Resolve_InterpretationLayLetterByResolutionOrReportType()
        {
            Edit<InterpretationType>(ds =>
            {
                // Interpretation type 3, the one Mammo puts on the report, uses auto text 20, and
                // type 4 uses auto text 21.
                Add(ds.INTERP_TYPE_X_AUTO_TEXT, "INTERPRETATION_TYPE_KEY", 3m, "DOCUMENT_TYPE_KEY", 7m, "AUTO_TEXT_KEY", 20m, "LANGUAGE_KEY", 1m);
                Add(ds.INTERP_TYPE_X_AUTO_TEXT, "INTERPRETATION_TYPE_KEY", 4m, "DOCUMENT_TYPE_KEY", 7m, "AUTO_TEXT_KEY", 21m, "LANGUAGE_KEY", 1m);
            });
            Edit<Document>(ds =>
            {
                Doc(ds, 40, 7, 20, "SPS_CODE", 7);
                Doc(ds, 41, 7, 20, "RP_CODE", 70);
                Doc(ds, 42, 7, 21, "SPS_CODE", 7);
                Doc(ds, 43, 7, 20, "RP_CODE", 72);
            });
            DataSetContainer dsc = Mammo(0);
            ILetterDistributer handler = Handler("EAMER_MM", 7, dsc);

            // Documents 40 and 41 carry auto text 20 and a link this order matches. Document 43 is
            // linked to RP code 72 and is left out.
            Assert.Equal(new[] { 40m, 41m }, Resolve(handler, 7, dsc));
            // A stored letter that still fits the study is kept; otherwise the stored type wins.
            Add(dsc.ppsDetail.INTERPRETATION_RESOLUTION, "ORDER_KEY", 100m, "INTERPRETATION_LETTER_KEY", 41m, "INTERPRETATION_TYPE_KEY", 4m);
            Assert.Equal(new[] { 41m }, Resolve(handler, 7, dsc));
            // Document 43 does not fit the study, so the stored type 4 selects auto text 21, which
            // leads to document 42.
            dsc.ppsDetail.INTERPRETATION_RESOLUTION[0].INTERPRETATION_LETTER_KEY = 43;
            Assert.Equal(new[] { 42m }, Resolve(handler, 7, dsc));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LoadDocument_BuildsLetterWithPatientAndAutoText(bool aspose)
        {
            DataSetContainer dsc = Order(100);
            ILetterDistributer handler = LetterDistributerFactory.getDistributer(1, dsc);
            // Set before the letter is built, so the Aspose path runs with the Word switch off.
            WordProxyFactory.UseAdobeInsteadOfWord = aspose;

            byte[] letter = aspose
                ? handler.LoadDocument(10, dsc, new DWContainer(), new AsposeHelper(), true, out message, out result)
                : handler.LoadDocument(10, dsc, new DWContainer(), WordProxyFactory.CreateInstance(), true, out message, out result);

            Assert.Equal(ResultType.Success, result);
            // Strips opening and closing double-bracket tags such as "[[CC]]" and "[[/CC]]", so
            // only the merged text is compared.
            string text = Regex.Replace(Encoding.UTF8.GetString(letter), @"\[\[/?[^\[\]]+\]\]", "");
            Assert.StartsWith("Dear Anna Example,\nthank you for your visit. Your order number is 100.\n", text);
        }

        [Fact]
        public void LoadDocument_BuildsWithTheGivenHelperAfterALetterThroughWord()
        {
            DataSetContainer dsc = Order(100);
            ILetterDistributer handler = LetterDistributerFactory.getDistributer(1, dsc);
            // A first build through a Word instance comes before the Aspose build that is checked.
            handler.LoadDocument(10, dsc, new DWContainer(), WordProxyFactory.CreateInstance(), true, out message, out result);
            AsposeHelper helper = new AsposeHelper();

            Assert.NotNull(handler.LoadDocument(10, dsc, new DWContainer(), helper, true, out message, out result));
            // The helper given in the second call is the one used, since its document map is
            // filled.
            Assert.NotNull(helper.DocumentMap);
        }

        [Theory]
        [InlineData("document", "Document row does not exist.")]
        [InlineData("auto text", "Document's auto text rows does not exist.")]
        [InlineData("template", "Document's template row does not exist.")]
        [InlineData("reporting system", "Can't create reporting system object.")]
        public void LoadDocument_FailsWithoutItsParts(string missing, string expected)
        {
            // Each case takes away one part: document 99 does not exist, auto text 21 has no rows,
            // template 31 is missing, and a null reporting system is passed.
            decimal docKey = missing == "document" ? 99 : 10;
            Edit<Document>(ds =>
            {
                if (missing == "auto text") ds.DOCUMENT[0].AUTO_TEXT_KEY = 21;
                if (missing == "template") ds.DOCUMENT[0].REPORT_TEMPLATE_KEY = 31;
            });
            DataSetContainer dsc = Order(100);

            byte[] letter = new CorrespondenceLetterDistributer().LoadDocument(docKey, dsc, new DWContainer(), missing == "reporting system" ? null : WordProxyFactory.CreateInstance(), true, out message, out result);

            Assert.Null(letter);
            Assert.Equal(ResultType.Fail, result);
            Assert.Equal(expected, message);
        }

        [Fact]
        public void LetterLoader_LoadsOrderProcedureAndReportContexts()
        {
            // Type 10 gets the mass notification loader; every other type, including null, gets
            // LetterLoader.
            Assert.IsType<MassNotificationLetterLoader>(LetterLoaderFactory.CreateLetterLoader(10));
            Assert.IsType<LetterLoader>(LetterLoaderFactory.CreateLetterLoader(1));
            Assert.IsType<LetterLoader>(LetterLoaderFactory.CreateLetterLoader(null));
            ILoader loader = LetterLoaderFactory.CreateLetterLoader(1);
            // Init with a plain list of keys throws; the loader is given RISContext items instead.
            Assert.Throws<System.Exception>(() => loader.Init(new List<decimal> { 100 }));

            // The order context loads both of the order's procedures, 500 and 501; the procedure
            // context loads only 501; and the report context carries report 900.
            loader.Init(new List<RISContext> { new RISContext { OrderID = 100 }, new RISContext { RequestedProcID = 501 }, new RISContext { ReportKey = 900, PPSKEY = 300 } });
            DataSetContainer[] chunk = loader.GetNextChunk(3).List;

            Assert.Equal(3, chunk.Length);
            Assert.Equal(new[] { 500m, 501m }, chunk[0].spsDetail.REQUESTED_PROCEDURE.Rows.Cast<SPSDetail.REQUESTED_PROCEDURERow>().Select(row => row.REQUESTED_PROCEDURE_ID));
            Assert.Equal(501m, chunk[1].spsDetail.REQUESTED_PROCEDURE[0].REQUESTED_PROCEDURE_ID);
            Assert.Equal(1, chunk[1].spsDetail.REQUESTED_PROCEDURE.Count);
            Assert.Equal(900m, chunk[2].reportDetail.REPORT[0].REPORT_KEY);
        }

        [Fact]
        public void MassNotificationLetterLoader_LoadsRequestedProcedures()
        {
            ILoader loader = LetterLoaderFactory.CreateLetterLoader(10);
            loader.Init(new List<RISContext> { new RISContext { RequestedProcID = 500 }, new RISContext { RequestedProcID = 501 } });

            // Each procedure context becomes one container holding only that procedure, and
            // nothing is left to extract afterwards.
            DataSetContainer[] chunk = loader.GetNextChunk(2).List;

            Assert.Equal(new[] { 500m, 501m }, chunk.Select(dsc => dsc.spsDetail.REQUESTED_PROCEDURE[0].REQUESTED_PROCEDURE_ID));
            Assert.Equal(0, loader.GetNumberOfRemainingRecords());
        }

        [Fact]
        public void LetterLoader_GivesPartialChunkOnlyOnceSourceIsDrained()
        {
            GUIConfiguration.getInstance().BulkDistributeChunkSize = 2;
            ILoader loader = new LetterLoader();
            loader.Init(Enumerable.Range(0, 5).Select(i => new RISContext { OrderID = 100 }).ToList());

            Assert.Equal(5, loader.GetTotalDataSourceRecordsNumber());
            // With five contexts and chunk size 2, chunks come out as 2, 2, 1 and then 0. The
            // extracted and remaining counts always add up to 5.
            foreach (int size in new[] { 2, 2, 1, 0 })
            {
                int before = loader.GetNumberOfExtractedRecords();
                Assert.Equal(size, loader.GetNextChunk(2).List.Length);
                Assert.Equal(before + size, loader.GetNumberOfExtractedRecords());
                Assert.Equal(5 - before - size, loader.GetNumberOfRemainingRecords());
            }

            // Unknown procedures yield no containers, so the first chunk stays empty while the
            // order is still waiting.
            loader = new LetterLoader();
            // Four contexts with unknown procedure 999 are placed ahead of the one valid order.
            List<RISContext> contexts = Enumerable.Range(0, 4).Select(i => new RISContext { RequestedProcID = 999 }).ToList();
            contexts.Add(new RISContext { OrderID = 100 });
            loader.Init(contexts);
            // The empty first chunk comes back as a null list, not an empty array.
            Assert.Null(loader.GetNextChunk(2).List);
        }
    }
}
