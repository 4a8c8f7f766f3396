/*
 * Tests the profile document through one shared main form: most tests pick the first device seed,
 * raise the form's load handler, then check the resulting profile, shifts and controls. They cover
 * the profile made at start, saving and reopening after an edit, saving an empty profile,
 * rejecting a non-profile file, adding and deleting shift states through the grid, switching
 * devices from the menu, and giving a controller to the printer. The form and document are static
 * instances, so state carries from one test to the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Pr0fileEditorForms;
using TorvavoNode;
using TorvavoNode.Schema.SD;
using TorvavoPrint;
using Xunit;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using Zalvazo.ProfileControl;
using Zalvazo.ProfileEditorControl;

namespace Pr0fileEditor.Tests
{
    // The program's parts are shared, so every test is in this one class and they run one at a time.
    public class ProfileDocTests
    {
        /// <summary>
        /// One form serves every test; the grid and menu tests reach its controls, and Start passes
        /// it as the load handler's sender.
        /// </summary>
        private static readonly MainForm Form = new MainForm();

        private static ProfileDoc Doc { get { return ProfileDoc.Instance.Profile; } }

        /// <summary>
        /// Setting the first seed before the load handler is raised makes the handler build the
        /// profile for that device, as the first test checks against Seeds.Instance[0].
        /// </summary>
        private static Controller Start()
        {
            Seeds.Instance.CurSeed = Seeds.Instance[0];
            Doc.OnLoadForm(Form, EventArgs.Empty);
            return Doc.CurrentController;
        }

        /// <summary>
        /// Only Shift entries count, so the not-saved node that also sits in the shift list is left
        /// out.
        /// </summary>
        private static Shift[] Shifts()
        {
            return Doc.ShiftList.OfType<Shift>().ToArray();
        }

        [Fact]
        public void StartWithNoFileMakesAProfileForTheFirstDevice()
        {
            NewProfileDataArgs broadcast = null;
            // The handler keeps the NewProfileData arguments so the test can check they carry the
            // controller that Start returns.
            ProfileEvents.EventsInstance.Events.NewProfileData.Subscribe(args => broadcast = args);
            Controller controller = Start();

            Assert.Equal(Seeds.Instance[0].Controller.Guid, controller.Guid);
            Assert.Same(controller, broadcast.Controller);
            Shift shift = Shifts().Single();
            // Each control of the shift uses the matching control of the controller's control list
            // as its template, in the same order.
            Assert.Equal(((ControlList)controller.FindChild(ControlList.StaticTag)).Controls, shift.Controls.Select(c => c.Template));
            Assert.Equal("Fire", shift.Controls[0].CommandNode.Name);
            Base hatBands = shift.Controls.OfType<ControlHat>().Single().FindChild(Bands.StaticTag);
            // A hat starts with nine bands valued 0 through 8, while each axis starts with one
            // band of 100.
            Assert.Equal(Enumerable.Range(0, 9).Select(v => (uint)v), hatBands.Cast<Band>().Select(b => b.Value));
            foreach (ControlAxis axis in shift.Controls.OfType<ControlAxis>())
            {
                Assert.Equal(new uint[] { 100 }, axis.FindChild(Bands.StaticTag).Cast<Band>().Select(b => b.Value));
            }
        }

        [Fact]
        public void EditedProfileSavesAndOpensAgain()
        {
            Start();
            Shift notSaved = (Shift)Doc.ShiftList.FindChild(NotSavedNode.StaticTag).FindChild(Shift.StaticTag);
            // A change reported on the not-saved shift leaves the document clean; only the change
            // on the real shift below marks it dirty.
            Doc.DataChangeHandler(new ControlDataChangeArgs(notSaved.GetChildControl(1)));
            Assert.False(Doc.IsDirty);
            Shift shift = Shifts().Single();
            // Pointing the second control at the first one's command makes both share Fire, which
            // the reopened file must hold as one command.
            shift.Controls[1].CommandNode = shift.Controls[0].CommandNode;
            Doc.DataChangeHandler(new ControlDataChangeArgs(shift.Controls[1]));
            Assert.True(Doc.IsDirty);

            string path = Path.Combine(Path.GetTempPath(), "edited.pr0");
            Doc.OnSavingDoc(path);
            Doc.OnSavingDoc(path); // a second save copies no command again
            Assert.True(Doc.Doc.File.Save(path));
            Assert.True(Doc.Doc.File.Open(path));
            Doc.OnNewDoc();

            Command fire = Doc.CurrentProfile.FindChild(CommandList.StaticTag).Cast<Command>().Single();
            Assert.Equal("Fire", fire.Name);
            Assert.All(Shifts().Single().Controls.Take(2), c => Assert.Same(fire, c.CommandNode));
            // The profile name comes from the file name without its extension, so edited.pr0 gives
            // "edited".
            Assert.Equal("edited", Doc.CurrentProfile.Name);
            // The not-saved tag must not appear in the saved text.
            Assert.DoesNotContain(NotSavedNode.StaticTag, File.ReadAllText(path));
        }

        [Fact]
        public void SaveEmptyProfileWritesAFileThatOpens()
        {
            string path = Path.Combine(Path.GetTempPath(), "empty.pr0");
            Doc.SaveEmptyProfile(path);
            Assert.True(Doc.Doc.File.Open(path));
            Assert.Equal("empty", Doc.CurrentProfile.Name);
        }

        [Fact]
        public void FileThatIsNotAProfileLeavesTheDocumentAsItWas()
        {
            Start();
            Profile profile = Doc.CurrentProfile;
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<Profile><Garbage /></Profile>");
            // A profile with an unknown child fails to open, keeps the same profile object and
            // gives the document no title.
            Assert.False(Doc.Doc.File.Open(path));
            Assert.Same(profile, Doc.CurrentProfile);
            Assert.False(Doc.Doc.HasTitle);
        }

        [Fact]
        public void ShiftStatesAreAddedAndDeletedThroughTheGrid()
        {
            ProfileGrid grid = Form.Controls.OfType<ProfileGrid>().Single();
            Start();
            // The new shift copies the first shift's control templates and falls back to the first
            // shift's Guid.
            grid.AddShiftState();
            Shift[] shifts = Shifts();
            Assert.Equal(shifts[0].Controls.Select(c => c.Template), shifts[1].Controls.Select(c => c.Template));
            Assert.Equal(shifts[0].Guid, shifts[1].Fallback);
            Assert.True(Doc.IsDirty);

            // With the cell at column 1, row 0 selected, DeleteShiftState removes the first shift;
            // the remaining shift then falls back to its own Guid.
            grid.CurrentCell = grid[1, 0];
            grid.DeleteShiftState();
            Assert.Same(shifts[1], Shifts().Single());
            Assert.Equal(shifts[1].Guid, shifts[1].Fallback);
        }

        [Fact]
        public void DeviceChangeAddsTheMouseAndReusesTheStick()
        {
            Controller stick = Start();
            // The second top-level menu lists devices in seed order: item 1 selects
            // Seeds.Instance[1] and item 0 returns to the first device.
            ToolStripItemCollection devices = ((ToolStripMenuItem)Form.MainMenuStrip.Items[1]).DropDownItems;
            devices[1].PerformClick();
            Assert.Equal(Seeds.Instance[1].Controller.Guid, Doc.CurrentController.Guid);
            Assert.Same(Doc.CurrentProfile, Doc.CurrentController.Parent);
            ControlAxis[] axes = Shifts().Single().Controls.OfType<ControlAxis>().ToArray();
            // On the mouse, the first axis gets MouseX and the second gets MouseY.
            Assert.NotNull(axes[0].FindChild(MouseX.StaticTag));
            Assert.NotNull(axes[1].FindChild(MouseY.StaticTag));

            devices[0].PerformClick();
            // Switching back gives the same controller object, so the earlier controller is reused
            // rather than rebuilt.
            Assert.Same(stick, Doc.CurrentController);
        }

        [Fact]
        public void PrinterTakesOnlyAControllerOfTheProfile()
        {
            Controller controller = Start();
            Pr0filePrinter printer = new Pr0filePrinter();
            // A random Guid matches no controller of the profile, so the printer refuses it and
            // accepts only the started controller's Guid.
            Assert.False(printer.SetProfileData(Doc.CurrentProfile, Guid.NewGuid()));
            Assert.True(printer.SetProfileData(Doc.CurrentProfile, controller.Guid));
        }
    }
}
