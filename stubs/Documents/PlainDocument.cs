// The plain document format of the Microsoft Word and Aspose.Words stand-ins: UTF-8 text in
// which bookmark NAME is the text between [[NAME]] and [[/NAME]].
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Stubs.Documents
{
    public class PlainDocument
    {
        private readonly Stack<string> mHistory = new Stack<string>();

        public PlainDocument(byte[] contents)
        {
            Text = Encoding.UTF8.GetString(contents);
        }

        /// <summary>
        /// The text with its bookmark marks.
        /// </summary>
        public string Text { get; private set; }

        public byte[] Contents
        {
            get { return Encoding.UTF8.GetBytes(Text); }
        }

        /// <summary>
        /// The text as printed: bookmark marks removed.
        /// </summary>
        public string PlainText
        {
            get { return Regex.Replace(Text, @"\[\[/?[^\[\]]+\]\]", ""); }
        }

        /// <summary>
        /// A protected document refuses changes.
        /// </summary>
        public bool Protected { get; set; }

        /// <summary>
        /// The bookmark's text, or null when the document has no such bookmark.
        /// </summary>
        public string GetBookmarkText(string name)
        {
            int start, end;
            return Locate(name, out start, out end) ? Text.Substring(start, end - start) : null;
        }

        /// <summary>
        /// Replaces the bookmark's text; false when the document has no such bookmark.
        /// </summary>
        public bool SetBookmarkText(string name, string text)
        {
            int start, end;
            if (!Locate(name, out start, out end)) return false;
            Change(Text.Substring(0, start) + text + Text.Substring(end));
            return true;
        }

        public bool InsertFileAtBookmark(string name, string path)
        {
            return SetBookmarkText(name, new PlainDocument(File.ReadAllBytes(path)).Text);
        }

        public void RenameBookmark(string oldName, string newName)
        {
            Change(Text.Replace(Mark(oldName), Mark(newName)).Replace(Mark("/" + oldName), Mark("/" + newName)));
        }

        /// <summary>
        /// Removes the bookmark's marks; its text stays as plain text.
        /// </summary>
        public void RemoveBookmark(string name)
        {
            Change(Text.Replace(Mark(name), "").Replace(Mark("/" + name), ""));
        }

        /// <summary>
        /// Takes back the last change.
        /// </summary>
        public void Undo()
        {
            if (mHistory.Count > 0) Text = mHistory.Pop();
        }

        private void Change(string text)
        {
            if (Protected) throw new InvalidOperationException("The document is protected.");
            mHistory.Push(Text);
            Text = text;
        }

        private bool Locate(string name, out int start, out int end)
        {
            int open = Text.IndexOf(Mark(name), StringComparison.Ordinal);
            start = open + Mark(name).Length;
            end = open < 0 ? -1 : Text.IndexOf(Mark("/" + name), start, StringComparison.Ordinal);
            return end >= 0;
        }

        private static string Mark(string name)
        {
            return "[[" + name + "]]";
        }
    }
}
