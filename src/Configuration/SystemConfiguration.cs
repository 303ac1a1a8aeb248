/*
 * Fills the settings object by reflection when it is constructed. Each public property is matched
 * to the appSettings key of the same name, and the text is converted to the property's type.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Reflection;

namespace Velneto.RISr2.Configuration
{
    /// <summary>
    /// The system settings, read once from the caller's appSettings, each under the name of its
    /// property. A missing setting keeps its default: 0, false or an empty string.
    /// </summary>
    public class SystemConfiguration
    {
        public SystemConfiguration()
        {
            // GetType() also picks up the properties of any subclass.
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                string value = ConfigurationManager.AppSettings[property.Name];
                // A missing string setting becomes an empty string rather than null, so callers
                // can use it without a null check.
                if (property.PropertyType == typeof(string))
                {
                    property.SetValue(this, value ?? string.Empty);
                }
                else if (value != null)
                {
                    // The invariant culture makes "1.5" read the same on every machine. A value
                    // that cannot convert throws from the constructor, e.g. "yes" for a bool,
                    // where only "true" or "false" in any case works. A missing non-string setting
                    // is skipped and keeps the type's default.
                    property.SetValue(this, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                }
            }
        }

        public decimal EmailDeliveryMethodKey { get; set; }
        public decimal FaxDeliveryMethodKey { get; set; }
        public decimal PrintDeliveryMethodKey { get; set; }
        public string DocumentTypeDiagnosticReport { get; set; }
        public decimal DocumentTypeCRNLetter { get; set; }
        public decimal DocumentTypeCRNSmsLetter { get; set; }
        public decimal DefaultSystemLanguageKey { get; set; }
        public bool IncludeOrgStructureHeirarchyInTemplates { get; set; }
        public string DocumentTypeInterpretationLayLetter { get; set; }
        public string FinalizeReportOnLastSignButton { get; set; }
        public int SignLevel { get; set; }
        public int ApprovedStatusKey { get; set; }
        public int Signed1StatusKey { get; set; }
        public int Signed2StatusKey { get; set; }
        public int Signed3StatusKey { get; set; }
        public bool ReportingSaveRTFInDocumentMap { get; set; }
        public string RegisterForAdaptationTriggers { get; set; }
        public string MammographyFlowInUse { get; set; }
        public decimal USAMammoFollowupExamFollowupTypeKey { get; set; }
        public decimal USAMammoRecallExamFollowupTypeKey { get; set; }
        public string DocumentTypeFollowupLetter { get; set; }
        public string DocumentTypeRecallLetter { get; set; }
        public string DocumentTypeCorrespondence { get; set; }
        public string DocumentTypeLetter { get; set; }
        public string DocumentTypeLayLetter { get; set; }
        public string DocumentTypeMassNotificationLetter { get; set; }
        public bool PatientLanguageLayLetters { get; set; }
        public int BulkDistributeChunkSize { get; set; }
    }
}
