/*
 * Wraps one Word application for the object's whole lifetime and one current document, which Open
 * replaces. Every method except Open, Close and Dispose works on that current document, so Open or
 * BuildDocumentToFile must come first. FinalizeReport, WriteUserInputsToDocumentMap and
 * GetFieldNamesInDocument read the DocumentMap property. BuildDocumentToFile only returns the
 * merged map's XML and does not set that property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Velneto.RISr2.Logging;
using Velneto.RISr2.r2Common.Word;
using r2Common.Fields;

namespace WordProxyInf
{
    /// <summary>
    /// The reporting system over Microsoft Word's automation.
    /// </summary>
    public class WordReportingSystem : IReportingSystem
    {
        /// <summary>
        /// Started when the object is created; Dispose quits it.
        /// </summary>
        private readonly Stubs.Word.Application mApplication = new Stubs.Word.Application();
        private Stubs.Word.Document mDocument;

        public event EventHandler WordDocumentChanged;

        public DocumentMap DocumentMap { get; set; }

        public string BuildDocumentToFile(byte[] templateContents, string templateMap, string filePath, byte[] autoTextDoc, string autoTextMap)
        {
            try
            {
                // Overwrites any file already at filePath.
                File.WriteAllBytes(filePath, templateContents);
                Open(filePath);
                DocumentMap map = DocumentMap.Deserialize(templateMap);
                // Uses only the first internal field named "Body". Without one, the template's own
                // map comes back with no auto text inserted.
                Field body = map.GetFieldsByName("Body", typeof(InternalField)).FirstOrDefault();
                if (body != null)
                {
                    // The auto text and its map go beside the letter, as InsertDocumentMap
                    // expects.
                    string autoTextPath = Path.ChangeExtension(filePath, ".autotext.doc");
                    // Both files must exist before InsertDocumentMap, which reads the XML beside
                    // the auto text file.
                    File.WriteAllBytes(autoTextPath, autoTextDoc);
                    File.WriteAllText(Path.ChangeExtension(autoTextPath, ".xml"), autoTextMap);
                    List<Field> inserted = map.InsertDocumentMap(body.Id, autoTextPath);
                    mDocument.InsertFileAtBookmark(body.Id, autoTextPath);
                    // Relies on OldFields and the returned list sharing one order. For example,
                    // with Body Id "B7", the inserted bookmark "F1" becomes "B7.F1", matching the
                    // Id in the merged map.
                    for (int i = 0; i < inserted.Count; i++)
                    {
                        mDocument.RenameBookmark(map.OldFields[i].Id, inserted[i].Id);
                    }
                    File.Delete(autoTextPath);
                    File.Delete(Path.ChangeExtension(autoTextPath, ".xml"));
                }
                return map.Serialize();
            }
            catch (Exception ex)
            {
                // On any failure the caller gets an empty string, and a document already opened
                // stays open.
                Logger.Log(124445, "BuildDocumentToFile Exception: " + ex.ToString());
                return string.Empty;
            }
        }

        public void Open(string path)
        {
            mDocument = mApplication.Open(path);
        }

        public void Save()
        {
            mDocument.Save();
        }

        public void Close()
        {
            Close(false);
        }

        public void Close(bool saveChanges)
        {
            // Drops the current document, saving it first only when asked.
            if (mDocument != null && saveChanges) mDocument.Save();
            mDocument = null;
        }

        public void Undo()
        {
            mDocument.Undo();
        }

        public void Dispose()
        {
            Close(false);
            mApplication.Quit();
        }

        public void SetFieldValue(Field field, string value)
        {
            mDocument.SetBookmarkText(field.Id, value);
            field.Value = value;
        }

        /// <summary>
        /// The fields become plain text, except the carbon copy field "CC", which is filled for
        /// each recipient when the report is printed.
        /// </summary>
        public void FinalizeReport()
        {
            foreach (Field field in DocumentMap.Fields.Where(field => field.Name != ReportHelper.CC_FIELD))
            {
                mDocument.RemoveBookmark(field.Id);
            }
        }

        public DocumentMap WriteUserInputsToDocumentMap(bool update)
        {
            if (update)
            {
                foreach (Field field in DocumentMap.Fields)
                {
                    // A null bookmark text keeps the field's previous value.
                    field.Value = mDocument.GetBookmarkText(field.Id) ?? field.Value;
                }
            }
            return DocumentMap;
        }

        public string GetRTF()
        {
            // Backslashes are escaped first so the escapes added for braces are not doubled. CR is
            // dropped and LF becomes a paragraph mark, so "a\r\nb" becomes "a\par b".
            return @"{\rtf1\ansi " + mDocument.PlainText.Replace(@"\", @"\\").Replace("{", @"\{").Replace("}", @"\}").Replace("\r", "").Replace("\n", @"\par ") + "}";
        }

        public void FireWordDocumentChanged()
        {
            if (WordDocumentChanged != null) WordDocumentChanged(this, EventArgs.Empty);
        }

        public List<string> GetFieldNamesInDocument()
        {
            return DocumentMap.GetFieldNamesInDocument();
        }

        public void PrintOut(string printerName, int copies)
        {
            mDocument.PrintOut(printerName, copies);
        }
    }
}
