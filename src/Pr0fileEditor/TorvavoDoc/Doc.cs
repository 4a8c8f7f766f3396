/*
 * Tracks a document's file path and its unsaved-changes flag, and routes New, Open and Save to a
 * NodeFile through DocFile. A successful read or write, or New, records the path and clears the
 * flag; a failed one leaves both as they were.
 */
using System;
using TorvavoFile;

namespace TorvavoDoc
{
    public interface IDoc
    {
        DocTitle Title { get; }
        DocFile File { get; }
        bool HasTitle { get; }
        bool IsDirty { get; }
        string Path { get; }
        void Dirty();
    }

    public class Doc : IDoc
    {
        public Doc(NodeFile file)
        {
            Title = new DocTitle();
            File = new DocFile(this, file);
        }

        public DocTitle Title { get; private set; }

        public DocFile File { get; private set; }

        /// <summary>
        /// A null or empty path counts as untitled, which sends DocFileOps.Save to the Save As
        /// dialog.
        /// </summary>
        public bool HasTitle { get { return !string.IsNullOrEmpty(Title.Path); } }

        public bool IsDirty { get; internal set; }

        public string Path { get { return Title.Path; } }

        public void Dirty()
        {
            IsDirty = true;
        }
    }

    public class DocTitle
    {
        public string Path { get; set; }
    }

    public class DocFile
    {
        public DocFile(Doc doc, NodeFile file)
        {
            m_doc = doc;
            m_file = file;
        }

        public void New()
        {
            m_file.Root = null;
            SetClean(null);
        }

        public bool Open(string path)
        {
            return Try(() => m_file.Read(path), path);
        }

        public bool Save(string path)
        {
            return Try(() => m_file.Write(path), path);
        }

        /// <summary>
        /// Any exception from the read or write becomes false. NodeFile.Read assigns Root only
        /// after the whole file is parsed, so a failed Open keeps the previous tree.
        /// </summary>
        private bool Try(Action action, string path)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
                return false;
            }
            SetClean(path);
            return true;
        }

        private void SetClean(string path)
        {
            m_doc.Title.Path = path;
            m_doc.IsDirty = false;
        }

        private readonly Doc m_doc;
        private readonly NodeFile m_file;
    }
}
