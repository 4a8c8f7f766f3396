/*
 * Shows a message box with no icon and the first button as default, and adds right-to-left reading
 * and right alignment whenever the current UI culture reads right to left.
 */
using System.Globalization;
using System.Windows.Forms;

namespace Zalvazo.MessageBox
{
    public static class RtlAwareMessageBox
    {
        public static void MessageBoxOK(string text, string caption)
        {
            ShowMessage(text, caption, MessageBoxButtons.OK);
        }

        public static DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons)
        {
            // Zero leaves the options empty for left-to-right cultures.
            MessageBoxOptions options = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
            return System.Windows.Forms.MessageBox.Show(text, caption, buttons, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, options);
        }
    }
}
