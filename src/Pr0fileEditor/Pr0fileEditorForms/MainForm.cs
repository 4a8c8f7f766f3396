/*
 * Builds the main window around a ProfileGrid and a menu strip, and wires the shared ProfileEvents
 * to the shared ProfileDoc's handlers before any menu can fire. File items hand the document to
 * DocFileOps or to its print methods. Device items switch the current seed and announce it through
 * SeedChanged, and Shift items call the grid. Closing the form runs the same save-or-discard step
 * as the File commands and is cancelled when that step returns false.
 */
using System.Windows.Forms;
using TorvavoDoc;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using Zalvazo.ProfileControl;
using Zalvazo.ProfileEditorControl;

namespace Pr0fileEditorForms
{
    public class MainForm : Form
    {
        public MainForm()
        {
            ProfileDoc doc = ProfileDoc.Instance.Profile;
            ProfileEvents events = ProfileEvents.EventsInstance.Events;
            // ProfileEvent keeps every subscription, so these handlers are added once for each
            // MainForm constructed.
            events.ControlDataChange.Subscribe(doc.DataChangeHandler);
            events.ShiftStateAdded.Subscribe(doc.ShiftStateAddedHandler);
            events.ShiftStateDeleted.Subscribe(doc.ShiftStateDeletedHandler);
            events.SeedChanged.Subscribe(doc.CurrentSeedChanged);

            ProfileGrid grid = new ProfileGrid();
            grid.Dock = DockStyle.Fill;
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&New", null, (s, e) => DocFileOps.New(doc));
            file.DropDownItems.Add("&Open...", null, (s, e) => DocFileOps.Open(doc));
            file.DropDownItems.Add("&Save", null, (s, e) => DocFileOps.Save(doc));
            file.DropDownItems.Add("Save &As...", null, (s, e) => DocFileOps.SaveAs(doc));
            file.DropDownItems.Add("&Print...", null, (s, e) => doc.Print(this));
            file.DropDownItems.Add("Print Pre&view...", null, (s, e) => doc.PrintPreview(this));
            file.DropDownItems.Add("E&xit", null, (s, e) => Close());
            ToolStripMenuItem device = new ToolStripMenuItem("&Device");
            foreach (Seed seed in Seeds.Instance)
            {
                // The lambda captures this iteration's seed, so each item selects its own device;
                // CurSeed is set before the broadcast so it is already current when handlers run.
                device.DropDownItems.Add(seed.Controller.Name, null, delegate
                {
                    Seeds.Instance.CurSeed = seed;
                    events.SeedChanged.Broadcast(new SeedChangedArgs(seed));
                });
            }
            ToolStripMenuItem shift = new ToolStripMenuItem("&Shift");
            shift.DropDownItems.Add("&Add Shift State", null, (s, e) => grid.AddShiftState());
            shift.DropDownItems.Add("&Delete Shift State", null, (s, e) => grid.DeleteShiftState());
            menu.Items.AddRange(new ToolStripItem[] { file, device, shift });

            // The grid is added before the menu so that docking gives the menu strip the top edge
            // first and the Fill grid takes the remaining area.
            Controls.Add(grid);
            Controls.Add(menu);
            MainMenuStrip = menu;
            Text = Localize.ProfileEditor;
            Load += doc.OnLoadForm;
            FormClosing += (s, e) => e.Cancel = !DocFileOps.Close(doc);
        }
    }
}
