/*
 * Holds the program's user-visible English texts as compile-time constants, in one place, so the
 * forms and the print code can refer to them by name.
 */
namespace Pr0fileEditorForms
{
    public static class Localize
    {
        public const string Untitled = "Untitled";
        public const string ProfileEditor = "Profile Editor";
        public const string Profiles = "Profiles";
        public const string AllFiles = "All Files";
        public const string FileOpenFailed = "The file could not be opened.";
        public const string FileSaveFailed = "The file could not be saved.";
        /// <summary>
        /// The {0} placeholder is filled by string.Format, so any literal brace added to this text
        /// must be doubled.
        /// </summary>
        public const string DoUWant2SaveChanges2 = "Do you want to save the changes to {0}?";
        public const string PrintPageNumberString = "Page {0}";
        public const string PrintMouseString = "Mouse";
        public const string PrintMouseXString = "X";
        public const string PrintMouseYString = "Y";
        public const string PrintDocumentName = "Profile";
    }
}
