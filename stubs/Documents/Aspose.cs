// Stand-in for Aspose.Words (a paid library): documents of the plain document format. Its
// licence never loads.
using System;
using System.IO;
using Stubs.Documents;
using Stubs.Printing;

namespace Stubs.Aspose
{
    public class Document : PlainDocument
    {
        public Document(string path) : base(File.ReadAllBytes(path))
        {
        }

        public Document(byte[] contents) : base(contents)
        {
        }

        public void Save(string path)
        {
            File.WriteAllBytes(path, Contents);
        }

        public void Unprotect()
        {
            Protected = false;
        }

        public void Print(string printerName, int copies)
        {
            Printer.Print(printerName, copies, PlainText);
        }
    }

    public class License
    {
        public void SetLicense(string licenseName)
        {
            // Throws for every name, unlike Aspose.Words, which loads the valid licence named.
            throw new InvalidOperationException("The licence " + licenseName + " could not be loaded.");
        }
    }
}
