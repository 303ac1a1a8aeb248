// Stand-in for Microsoft Word's automation (a host program that is not rebuilt here): it opens,
// edits, saves and prints documents of the plain document format.
using System.IO;
using Stubs.Documents;
using Stubs.Printing;

namespace Stubs.Word
{
    public class Application
    {
        public Document Open(string path)
        {
            return new Document(path);
        }

        public void Quit()
        {
        }
    }

    public class Document : PlainDocument
    {
        public Document(string path) : base(File.ReadAllBytes(path))
        {
            FullName = path;
        }

        public string FullName { get; private set; }

        public void Save()
        {
            File.WriteAllBytes(FullName, Contents);
        }

        public void PrintOut(string printerName, int copies)
        {
            Printer.Print(printerName, copies, PlainText);
        }
    }
}
