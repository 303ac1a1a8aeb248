using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace r2Common.Fields
{
    /// <summary>
    /// A field of a document. Id is the name of its bookmark in the document; Name says what it
    /// holds, and for a DataField it binds the field to data as "TABLE.COLUMN".
    /// </summary>
    [XmlInclude(typeof(DataField)), XmlInclude(typeof(InternalField))]
    public class Field
    {
        public Field()
        {
            FieldBegin = string.Empty;
            FieldEnd = string.Empty;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string FieldBegin { get; set; }
        public string FieldEnd { get; set; }

        /// <summary>
        /// The value last written into the field.
        /// </summary>
        public string Value { get; set; }

        public bool Approved { get; set; }
    }

    public class DataField : Field
    {
    }

    public class InternalField : Field
    {
    }

    /// <summary>
    /// The fields of one document, stored beside it as XML.
    /// </summary>
    public class DocumentMap
    {
        private static readonly XmlSerializer mSerializer = new XmlSerializer(typeof(DocumentMap));

        public enum FieldContentType
        {
            Static
        }

        public DocumentMap()
        {
            Fields = new List<Field>();
            OldFields = new List<Field>();
        }

        public List<Field> Fields { get; set; }

        /// <summary>
        /// The fields of the last inserted map under the Ids they had before the insertion.
        /// </summary>
        [XmlIgnore]
        public List<Field> OldFields { get; private set; }

        public string RTFComplete { get; set; }

        /// <summary>
        /// Returns null when the text is not a document map.
        /// </summary>
        public static DocumentMap Deserialize(string xml)
        {
            try
            {
                using (StringReader reader = new StringReader(xml))
                {
                    return (DocumentMap)mSerializer.Deserialize(reader);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string Serialize()
        {
            using (StringWriter writer = new StringWriter())
            {
                mSerializer.Serialize(writer, this);
                return writer.ToString();
            }
        }

        public List<Field> GetFieldByName(string name)
        {
            return Fields.Where(field => field.Name == name).ToList();
        }

        public List<Field> GetFieldsByName(string name, Type fieldType)
        {
            return Fields.Where(field => field.Name == name && fieldType.IsInstanceOfType(field)).ToList();
        }

        /// <summary>
        /// The names of the data fields, each once.
        /// </summary>
        public List<string> GetFieldNamesInDocument()
        {
            return Fields.OfType<DataField>().Select(field => field.Name).Distinct().ToList();
        }

        /// <summary>
        /// Adds the map stored beside the document (same name, .xml) to this one, for the
        /// document inserted at field fieldId. The inserted fields are renamed "fieldId.oldId" so
        /// their Ids stay unique; OldFields keeps their old Ids in the same order, and the renamed
        /// fields are returned.
        /// </summary>
        public List<Field> InsertDocumentMap(string fieldId, string documentPath)
        {
            DocumentMap inserted = Deserialize(File.ReadAllText(Path.ChangeExtension(documentPath, ".xml")));
            OldFields = new List<Field>();
            foreach (Field field in inserted.Fields)
            {
                OldFields.Add(new Field { Id = field.Id, Name = field.Name });
                field.Id = fieldId + "." + field.Id;
                Fields.Add(field);
            }
            return inserted.Fields;
        }
    }
}
