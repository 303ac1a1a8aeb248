using System.Collections.Generic;
using Velneto.RISr2.DataWindow.DataWindowBase;
using Velneto.RISr2.Datastore.WebReference;
using Velneto.RISr2.r2Common.Word;
using r2Common.Fields;

namespace r2ReportingController
{
    /// <summary>
    /// Builds and prints one open document through Aspose.Words, with its field map.
    /// </summary>
    public class AsposeHelper
    {
        private Stubs.Aspose.Document mDocument;
        private int mCCChanges;

        public DocumentMap DocumentMap { get; set; }

        /// <summary>
        /// The open document; null before one is opened.
        /// </summary>
        public object Document
        {
            get { return mDocument; }
        }

        public void OpenExistingDocument(string path)
        {
            mDocument = new Stubs.Aspose.Document(path);
        }

        public void Unprotect()
        {
            mDocument.Unprotect();
        }

        public void SetFieldValue(Field field, string value, DocumentMap.FieldContentType contentType)
        {
            mDocument.SetBookmarkText(field.Id, value);
            field.Value = value;
        }

        public void InsertDocumentAtBookmark(string fieldId, string documentPath)
        {
            mDocument.InsertFileAtBookmark(fieldId, documentPath);
        }

        /// <summary>
        /// Gives each bookmark of the first list the name of the field at the same place in the
        /// second.
        /// </summary>
        public void RenameBookmarks(List<Field> oldFields, List<Field> insertedOldFields)
        {
            for (int i = 0; i < oldFields.Count; i++)
            {
                mDocument.RenameBookmark(oldFields[i].Id, insertedOldFields[i].Id);
            }
        }

        /// <summary>
        /// Writes the container's values into the data fields.
        /// </summary>
        public void PopulateDocument(DWContainer dwc, DataSetContainer dsc)
        {
            ReportHelper.WriteDataFields(DocumentMap, dwc, field => true, (field, value) => SetFieldValue(field, value, DocumentMap.FieldContentType.Static));
        }

        public void SaveAsDoc(string path)
        {
            mDocument.Save(path);
        }

        /// <summary>
        /// Writes the address into the carbon copy fields; UndoCCFields takes it out again.
        /// </summary>
        public void SetCCFields(string ccAddress)
        {
            mCCChanges = 0;
            foreach (Field field in DocumentMap.GetFieldByName(ReportHelper.CC_FIELD))
            {
                if (mDocument.SetBookmarkText(field.Id, field.FieldBegin + ccAddress + field.FieldEnd)) mCCChanges++;
            }
        }

        public void UndoCCFields()
        {
            for (; mCCChanges > 0; mCCChanges--)
            {
                mDocument.Undo();
            }
        }

        public void Print(string printerName, int copies)
        {
            mDocument.Print(printerName, copies);
        }

        public void Dispose()
        {
            mDocument = null;
        }
    }
}
