/*
 * Points the profile document at a Profiles folder under My Documents, then runs the main form on
 * an STA thread as Windows Forms requires.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Zalvazo.ProfileEditorControl;

namespace Pr0fileEditorForms
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            ProfileDoc.Instance.Profile.SetInitialDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Profiles"));
            Application.Run(new MainForm());
        }
    }
}
