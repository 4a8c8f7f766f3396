/*
 * Runs the document commands as dialogs around an IDocFileOpsParams, which supplies the document,
 * the dialog set-up hooks, the notifications and the failure prompts. New and Open first go
 * through Close, which may ask to save a dirty document. Save uses the stored path or falls back
 * to Save As, and every write goes through SaveTo.
 */
using System.Windows.Forms;

namespace TorvavoDoc
{
    public interface IFileDialogSettings
    {
        void BeforeShowFileOpenDialog(OpenFileDialog ofd);
        void AfterShowFileOpenDialog(OpenFileDialog ofd);
        void BeforeShowFileSaveDialog(SaveFileDialog sfd);
        void AfterShowFileSaveDialog(SaveFileDialog sfd);
    }

    public interface IDocFileOpsParams
    {
        IDoc Doc { get; }
        IFileDialogSettings FileDialogSettings { get; }
        void OnNewDoc();
        void OnClosingDoc();
        void OnSavingDoc(string path);
        bool FileOpenFailed();
        bool FileSaveFailed();
        DialogResult PromptWantSaveDirtyDoc();
    }

    // The File menu's commands; each returns false when it stopped.
    public static class DocFileOps
    {
        public static bool Close(IDocFileOpsParams ops)
        {
            if (ops.Doc.IsDirty)
            {
                DialogResult answer = ops.PromptWantSaveDirtyDoc();
                // Cancel stops the close. Yes stops it only when the save fails and FileSaveFailed
                // returns false. No closes without saving.
                if (answer == DialogResult.Cancel || (answer == DialogResult.Yes && !Save(ops)))
                {
                    return false;
                }
            }
            ops.OnClosingDoc();
            return true;
        }

        public static bool New(IDocFileOpsParams ops)
        {
            if (!Close(ops))
            {
                return false;
            }
            ops.Doc.File.New();
            ops.OnNewDoc();
            return true;
        }

        public static bool Open(IDocFileOpsParams ops)
        {
            // The current document is closed before the open dialog appears, so OnClosingDoc has
            // already run even if the dialog is then cancelled.
            if (!Close(ops))
            {
                return false;
            }
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ops.FileDialogSettings.BeforeShowFileOpenDialog(ofd);
                if (ofd.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                ops.FileDialogSettings.AfterShowFileOpenDialog(ofd);
                if (!ops.Doc.File.Open(ofd.FileName))
                {
                    // FileOpenFailed's answer becomes the result, and OnNewDoc is not called after
                    // a failed read.
                    return ops.FileOpenFailed();
                }
            }
            ops.OnNewDoc();
            return true;
        }

        public static bool Save(IDocFileOpsParams ops)
        {
            return ops.Doc.HasTitle ? SaveTo(ops, ops.Doc.Path) : SaveAs(ops);
        }

        public static bool SaveAs(IDocFileOpsParams ops)
        {
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                ops.FileDialogSettings.BeforeShowFileSaveDialog(sfd);
                if (sfd.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                ops.FileDialogSettings.AfterShowFileSaveDialog(sfd);
                return SaveTo(ops, sfd.FileName);
            }
        }

        private static bool SaveTo(IDocFileOpsParams ops, string path)
        {
            // OnSavingDoc runs before the write and receives the target path. When the write
            // fails, FileSaveFailed's answer becomes the result, so it decides whether callers
            // such as Close go on.
            ops.OnSavingDoc(path);
            return ops.Doc.File.Save(path) || ops.FileSaveFailed();
        }
    }
}
