/*
 * Turns one controller of a profile tree into a list of text lines, then pages those lines onto a
 * PrintDocument for printing or preview. SetProfileData must run first. BeginPrint resets the line
 * and page counters so each print or preview starts from the first line, and PrintPage fills each
 * page until the lines run out. Artist supplies the page label, the mouse labels and the document
 * name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using TorvavoNode;
using TorvavoNode.Schema.SD;

namespace TorvavoPrint
{
    public class Artist
    {
        public string PageNumberString { get; set; }

        public string MouseString { get; set; }

        public string MouseXString { get; set; }

        public string MouseYString { get; set; }

        public string DocumentName { get; set; }
    }

    // Prints the profile and device name, then each shift state's controls with their commands.
    public class Pr0filePrinter
    {
        public Pr0filePrinter()
        {
            Artist = new Artist();
            m_document.BeginPrint += delegate { m_next = 0; m_page = 0; };
            m_document.PrintPage += PrintPage;
        }

        public Artist Artist { get; private set; }

        public bool SetProfileData(Base root, Guid controllerGuid)
        {
            // Only direct Controller children of the root are searched. On false, the lines from
            // an earlier call are kept.
            Controller controller = root.OfType<Controller>().FirstOrDefault(c => c.Guid == controllerGuid);
            if (controller == null)
            {
                return false;
            }
            m_document.DocumentName = Artist.DocumentName;
            m_lines.Clear();
            m_lines.Add(root.Name + " - " + controller.Name);
            foreach (Base node in controller.FindChild(ShiftList.StaticTag))
            {
                Shift shift = node as Shift;
                if (shift != null)
                {
                    m_lines.Add(string.Empty);
                    m_lines.Add(shift.Name);
                    // Each control line is indented four spaces and reads: template name, colon,
                    // command text.
                    shift.Controls.ForEach(c => m_lines.Add("    " + c.Template.Name + ": " + CommandText(c)));
                }
            }
            return true;
        }

        public void Print(Control parent)
        {
            using (PrintDialog dialog = new PrintDialog())
            {
                dialog.Document = m_document;
                if (dialog.ShowDialog(parent) == DialogResult.OK)
                {
                    m_document.Print();
                }
            }
        }

        public void PrintPreview(Control parent)
        {
            using (PrintPreviewDialog dialog = new PrintPreviewDialog())
            {
                dialog.Document = m_document;
                dialog.ShowDialog(parent);
            }
        }

        private string CommandText(NodeControl control)
        {
            ControlAxis axis = control as ControlAxis;
            if (axis != null && axis.RoleType == PersistRole.EnumRoleType.MouseX)
            {
                return Artist.MouseString + " " + Artist.MouseXString;
            }
            if (axis != null && axis.RoleType == PersistRole.EnumRoleType.MouseY)
            {
                return Artist.MouseString + " " + Artist.MouseYString;
            }
            // An axis in a mouse role prints as the mouse label plus the axis label, whatever
            // command it holds. Any other control prints its command's name, or nothing.
            return control.CommandNode == null ? string.Empty : control.CommandNode.Name;
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            // Mono lays a printer's page out in points, not in hundredths of an inch.
            if (Type.GetType("Mono.Runtime") != null && !m_document.PrintController.IsPreview)
            {
                // 0.72 turns hundredths of an inch into points, since 100 × 0.72 = 72 points to
                // the inch. A preview is left unscaled.
                e.Graphics.ScaleTransform(0.72f, 0.72f);
            }
            Font font = Control.DefaultFont;
            float height = font.GetHeight(e.Graphics);
            float bottom = e.MarginBounds.Bottom - height;
            // The last line height above the bottom margin is kept for the page number. Example:
            // margins from 100 to 1000 and a line height of 15 put the number at 985 and fit 58
            // lines, at y = 100 through 955.
            for (float y = e.MarginBounds.Top; m_next < m_lines.Count && y + height < bottom; y += height)
            {
                e.Graphics.DrawString(m_lines[m_next++], font, Brushes.Black, e.MarginBounds.Left, y);
            }
            e.Graphics.DrawString(string.Format(Artist.PageNumberString, ++m_page), font, Brushes.Black, e.MarginBounds.Left, bottom);
            // m_next persists between PrintPage calls, which lets the next page continue where
            // this one stopped.
            e.HasMorePages = m_next < m_lines.Count;
        }

        private readonly PrintDocument m_document = new PrintDocument();
        private readonly List<string> m_lines = new List<string>();
        private int m_next;
        private int m_page;
    }
}
