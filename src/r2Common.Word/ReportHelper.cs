using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Velneto.RISr2.DataWindow.DataWindowBase;
using Velneto.RISr2.DataWindow.DataWindowBase.DWHelpers;
using Velneto.RISr2.Datastore.WebReference;
using WordProxyInf;
using r2Common.Fields;

namespace Velneto.RISr2.r2Common.Word
{
    /// <summary>
    /// Writes data and carbon copy recipients into the fields of the open document. The two
    /// flags of the populate calls are options of the desktop's reporting screens; they change
    /// nothing here.
    /// </summary>
    public static class ReportHelper
    {
        /// <summary>
        /// Name of the field that holds a carbon copy recipient's address.
        /// </summary>
        public const string CC_FIELD = "CC";

        /// <summary>
        /// Writes the container's values into every data field of the document.
        /// </summary>
        public static void Populate(IReportingSystem reportingSystem, byte[] templateContents, string filePath, DWContainer dwc, bool protect, bool approve, DataSetContainer dsc)
        {
            WriteDataFields(reportingSystem.DocumentMap, dwc, field => true, reportingSystem.SetFieldValue);
        }

        /// <summary>
        /// Writes only the data fields whose controls were updated.
        /// </summary>
        public static void PopulateSpecificDataFields(IReportingSystem reportingSystem, string filePath, DWContainer dwc, bool protect, bool approve, DataSetContainer dsc, List<Control> updatedControls)
        {
            WriteDataFields(reportingSystem.DocumentMap, dwc, field => updatedControls.Any(control => control.Name == field.Name), reportingSystem.SetFieldValue);
        }

        public static bool HasCCField(DocumentMap map)
        {
            return map != null && map.GetFieldByName(CC_FIELD).Count > 0;
        }

        public static void SetCCFields(IReportingSystem reportingSystem, string ccAddress)
        {
            foreach (Field field in reportingSystem.DocumentMap.GetFieldByName(CC_FIELD))
            {
                reportingSystem.SetFieldValue(field, field.FieldBegin + ccAddress + field.FieldEnd);
            }
        }

        /// <summary>
        /// Writes the addresses of all carbon copy recipients of the container's report into the
        /// CC fields; does nothing without a report or a CC field.
        /// </summary>
        public static void PopulateCCField(IReportingSystem reportingSystem, DataSetContainer dsc)
        {
            if (!HasCCField(reportingSystem.DocumentMap) || dsc.reportDetail == null || dsc.reportDetail.REPORT.Count == 0) return;

            CarbonCopy ccHelper = new CarbonCopy(false);
            ccHelper.SetCCAddressKeysByReportKey(dsc.reportDetail.REPORT[0].REPORT_KEY);
            SetCCFields(reportingSystem, string.Join(Environment.NewLine, ccHelper.GetCCAddressKeys().Select(cc => ccHelper.GetAddress(cc.Key, cc.Value))));
        }

        /// <summary>
        /// Writes the text of each picked data field's control, between the field's begin and
        /// end, through setFieldValue; fields without a control are left as they are.
        /// </summary>
        internal static void WriteDataFields(DocumentMap map, DWContainer dwc, Func<Field, bool> pick, Action<Field, string> setFieldValue)
        {
            foreach (DataField field in map.Fields.OfType<DataField>().Where(pick))
            {
                Control control = dwc.Controls[field.Name];
                if (control != null)
                {
                    setFieldValue(field, field.FieldBegin + control.Text + field.FieldEnd);
                }
            }
        }
    }
}
