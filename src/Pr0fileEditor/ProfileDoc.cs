/*
 * Keeps one profile document, an SDFile tree wrapped by a Doc, and supplies the callbacks that the
 * document file layer calls around new, open, save, print and file dialogs. Opening or creating a
 * document ends in OnNewDoc, which ensures the root is a Profile and then runs CurrentSeedChanged
 * with the current seed. That adds the seed's controller to the profile and fills in missing
 * lists, shifts, assignments, hat bands and axis bands, builds the template indexes and fallbacks,
 * and broadcasts NewProfileData. Many nodes created only to complete the tree are marked Save =
 * false. The current controller lives in ProfileParts.Instance, and a shared ProfileDoc is reached
 * through the nested Instance class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Pr0fileEditorForms;
using Zalvazo;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using Zalvazo.File;
using Zalvazo.MessageBox;
using Zalvazo.ProfileControl;
using TorvavoDoc;
using TorvavoInplaceEdit;
using TorvavoNode;
using TorvavoNode.Schema.SD;
using TorvavoPrint;
using TorvavoFile;

namespace Zalvazo.ProfileEditorControl
{
    public class ProfileDoc : IDocFileOpsParams, IFileDialogSettings
    {
        /// <summary>
        /// Holds the process-wide ProfileDoc, created on the first read of Profile;
        /// SaveEmptyProfile works through this shared object rather than through the instance it is
        /// called on.
        /// </summary>
        public class Instance
        {
            public static ProfileDoc Profile
            {
                get
                {
                    if (m_instance == null)
                    {
                        lock(Padlock)
                        {
                            m_instance = new ProfileDoc();
                        }
                    }
                    return m_instance;
                }
            }

            #region "PER-CLASS INSTANCE"

            private static readonly object Padlock = new object();
            /// <summary>
            /// Marked volatile so that a reference written by one thread is not read from a stale
            /// cache by another.
            /// </summary>
            private static volatile ProfileDoc m_instance = null;

            #endregion
        }

        /// <summary>
        /// Both fields are set once here; every later member reads the profile tree through
        /// m_profile.Root and the title and dirty state through m_doc.
        /// </summary>
        public ProfileDoc()
        {
            m_profile = new SDFile();
            m_doc = new Doc(m_profile);
        }

        public IDoc Doc { get { return m_doc; } }

        /// <summary>
        /// Returns the document itself, because this class implements IFileDialogSettings through
        /// the Before and After dialog methods below.
        /// </summary>
        public IFileDialogSettings FileDialogSettings
        {
            get { return this; }
        }

        /// <summary>
        /// Stored in ProfileParts.Instance rather than in a field, so setting it here changes the
        /// controller for every other reader of ProfileParts.
        /// </summary>
        public TorvavoNode.Schema.SD.Controller CurrentController
        {
            get { return ProfileParts.Instance.Controller; }
            set { ProfileParts.Instance.Controller = value; }
        }

        public Profile CurrentProfile
        {
            get { return m_profile.Root as Profile; }
        }


        /// <summary>
        /// Searched recursively under the current controller on every read; it is null when the
        /// controller has no ShiftList node, and CurrentController must already be set.
        /// </summary>
        public ShiftList ShiftList
        {
            get
            {
                return CurrentController.FindChildRecursive(ShiftList.StaticTag) as ShiftList;
            }
        }

        public CommandList CommandList
        {
            get
            {
                return CurrentController.FindChildRecursive(CommandList.StaticTag) as CommandList;
            }
        }

        public string CommandLineProfile
        {
            get { return m_commandLineProfile; }
        }


        /// <summary>
        /// An untitled document with no changes counts as not loaded, even after OnNewDoc has
        /// filled in a tree for it.
        /// </summary>
        public bool IsProfileLoaded
        {
            get
            {
                //If we have a name for the doc or it has been flagged as needing a save we have data loaded to save off.
                return (m_doc.HasTitle || m_doc.IsDirty);
            }
        }

        public bool IsDirty
        {
            get { return m_doc.IsDirty; }
        }


        private static string Untitled { get { return Localize.Untitled; } }

        private static string AppName { get { return Localize.ProfileEditor; } }

        /// <summary>
        /// Builds a two-pair dialog filter and falls back to English labels when the localized text
        /// is empty, for example "Profiles|*.pr0|All Files|*.*"; the save dialog's FilterIndex 2
        /// selects the second pair.
        /// </summary>
        private static string ExtensionFilters
        {
            get
            {
                StringBuilder filters = new StringBuilder();
                string profiles = Localize.Profiles;
                string allfiles = Localize.AllFiles;
                filters.AppendFormat("{0}|*.pr0|{1}|*.*", string.IsNullOrEmpty(profiles) ? "Profiles" : profiles,
                                                          string.IsNullOrEmpty(allfiles) ? "All Files" : allfiles);
                return filters.ToString();
            }
        }




        public void SetDirty()
        {
            m_doc.Dirty();
        }

        /// <summary>
        /// Null or empty input leaves the remembered folder unchanged; otherwise it is stored for
        /// the dialogs and created on disk, and CreateDirectory does nothing if the folder already
        /// exists.
        /// </summary>
        public void SetInitialDirectory(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }
            m_lastFolder = folder;
            Directory.CreateDirectory(m_lastFolder);
        }

        /// <summary>
        /// When the changed data is a node, its save flag is raised and the value UpSaveFlag
        /// returns decides whether the document becomes dirty; any other data always makes it
        /// dirty. The fallbacks are recomputed after every change.
        /// </summary>
        public void DataChangeHandler(ControlDataChangeArgs args)
        {
            bool allowDirty = true;
            if (m_profile != null)
            {
                Base desNode = args.Data as Base;
                if (desNode != null)
                {
                    allowDirty = desNode.UpSaveFlag(true);
                }
            }

            if (allowDirty)
            {
                m_doc.Dirty();
            }

            ShiftList.UpdateFallbacks(ShiftList);
        }

        /// <summary>
        /// Adding a shift clears and rebuilds every shift's control collection, while deleting a
        /// shift below only recomputes the fallbacks.
        /// </summary>
        public void ShiftStateAddedHandler(ShiftStateAddedArgs args)
        {
            UpdateTemplateIndexes(true);
        }

        public void ShiftStateDeletedHandler(ShiftStateDeletedArgs args)
        {
            ShiftList.UpdateFallbacks(ShiftList);
        }

        /// <summary>
        /// Closes any in-place editor before the tree changes under it. Nothing else happens when
        /// the root or the seed is null. The order of steps matters: AddTo supplies the controller
        /// that AddMissingNodes completes, indexing needs the finished control list and shifts,
        /// AddMissingAxisBands walks the shift Controls collections that indexing fills, and
        /// listeners are notified last.
        /// </summary>
        public void CurrentSeedChanged(SeedChangedArgs args)
        {
            Seed seed = args.Seed;
            InplaceEditManager.Instance.Close(true);

            if (m_profile.Root != null)
            {
                if (seed != null)
                {
                    Profile profile = AsProfile(m_profile.Root);
                    CurrentController = seed.AddTo(profile);
                    ProfileDoc.AddMissingNodes(profile, CurrentController, seed);
                    // Passing false makes indexing return early once the control list is already
                    // indexed, so repeated seed changes do not insert entries twice.
                    UpdateTemplateIndexes(false);
                    ShiftList.UpdateFallbacks(ShiftList);
                    AddMissingAxisBands(CurrentController);

                    ProfileParts.Instance.Profile = CurrentProfile;
                    ProfileEvents.EventsInstance.Events.NewProfileData.Broadcast(new NewProfileDataArgs(CurrentProfile, CurrentController));
                }
            }
        }

        /// <summary>
        /// Starts with the file named on the command line, but any unrecognised argument that names
        /// an existing file replaces it, and the last such argument wins. OnNewDoc runs after both
        /// the open and the new path so the tree is always completed.
        /// </summary>
        public void OnLoadForm(object sender, EventArgs e)
        {
            string fileName = STCommandLineArgs.FileName;

            foreach (string unknown in STCommandLineArgs.UnknwonArguments)
            {
                if (!string.IsNullOrEmpty(unknown) && System.IO.File.Exists(unknown))
                {
                    fileName = unknown;
                }
            }

            // If we have a file name, and it exists, then open it.
            if (!string.IsNullOrEmpty(fileName) && System.IO.File.Exists(fileName))
            {
                m_commandLineProfile = fileName;
                m_doc.File.Open(fileName);
            }
            else // otherwise open a new file.
            {
                m_doc.File.New();
            }
            OnNewDoc();                        
        }

        /// <summary>
        /// Copies the localized strings into the printer's artist and prints only when
        /// SetProfileData accepts the root and the current controller's Guid; CurrentController
        /// must be set.
        /// </summary>
        public void Print(Control parent)
        {
            Pr0filePrinter printer = new Pr0filePrinter();
            printer.Artist.PageNumberString = Localize.PrintPageNumberString;
            printer.Artist.MouseString = Localize.PrintMouseString;
            printer.Artist.MouseXString = Localize.PrintMouseXString;
            printer.Artist.MouseYString = Localize.PrintMouseYString;
            printer.Artist.DocumentName = Localize.PrintDocumentName;
            if (printer.SetProfileData(m_profile.Root, CurrentController.Guid))
            {
                printer.Print(parent);
            }
        }

        /// <summary>
        /// Prepared the same way as Print, but shows a preview instead of printing.
        /// </summary>
        public void PrintPreview(Control parent)
        {
            Pr0filePrinter printer = new Pr0filePrinter();
            printer.Artist.PageNumberString = Localize.PrintPageNumberString;
            printer.Artist.MouseString = Localize.PrintMouseString;
            printer.Artist.MouseXString = Localize.PrintMouseXString;
            printer.Artist.MouseYString = Localize.PrintMouseYString;
            printer.Artist.DocumentName = Localize.PrintDocumentName;
            if (printer.SetProfileData(m_profile.Root, CurrentController.Guid))
            {
                printer.PrintPreview(parent);
            }
        }

        /// <summary>
        /// Shows the localized failure message and returns false to the file layer.
        /// </summary>
        public bool FileOpenFailed()
        {
            RtlAwareMessageBox.MessageBoxOK(Localize.FileOpenFailed, string.Empty);
            return false;
        }

        public bool FileSaveFailed()
        {
            RtlAwareMessageBox.MessageBoxOK(Localize.FileSaveFailed, string.Empty);
            return false;
        }

        public void OnClosingDoc()
        {
        }

        /// <summary>
        /// When the root is missing or is not a Profile, CreateEmptyProfile installs a new one as
        /// the root. The profile is then published to ProfileParts, and the seed change is re-run
        /// so the current seed's controller nodes are added.
        /// </summary>
        public void OnNewDoc()
        {
            Profile profile = AsProfile(m_profile.Root);
            if (profile == null)
            {
                profile = CreateEmptyProfile();
            }

            ProfileParts.Instance.Profile = CurrentProfile;
            CurrentSeedChanged(new SeedChangedArgs(Seeds.Instance.CurSeed));
        }

        /// <summary>
        /// Before the file is written, the seed helpers flag the controller and its assigned
        /// commands for saving. The profile takes the file name without its extension, so a path
        /// ending in "My.pr0" gives "My", and an empty path gives an empty name.
        /// </summary>
        public void OnSavingDoc(string path)
        {
            Seeds.Instance.EnsureControllerMarkedAsSave(m_profile.Root);
            Seeds.Instance.EnsureAssignedSeedCommandsAreSavedToCommandList(m_profile.Root);

            Profile profile = AsProfile(m_profile.Root);
            profile.Name = string.IsNullOrEmpty(path) ? string.Empty : System.IO.Path.GetFileNameWithoutExtension(path);            
        }

        /// <summary>
        /// The prompt is formatted with the document path, or with the localized Untitled text for
        /// an untitled document, and the Yes, No or Cancel choice is returned to the caller.
        /// </summary>
        public DialogResult PromptWantSaveDirtyDoc()
        {
            string untitled = m_doc.HasTitle ? m_doc.Path : Untitled;
            string prompt = Localize.DoUWant2SaveChanges2;

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(prompt, untitled);

            return RtlAwareMessageBox.ShowMessage(sb.ToString(), AppName, MessageBoxButtons.YesNoCancel);
        }

        public void BeforeShowFileOpenDialog(OpenFileDialog ofd)
        {
            // Prefers the folder used last in a dialog and falls back to the document path.
            ofd.InitialDirectory = string.IsNullOrEmpty(m_lastFolder) ? m_doc.Path : m_lastFolder;
            ofd.Filter = ExtensionFilters;
        }

        public void AfterShowFileOpenDialog(OpenFileDialog ofd)
        {
            // Remembers the chosen file's folder so the next dialog opens there.
            m_lastFolder = System.IO.Path.GetDirectoryName(ofd.FileName);
        }

        /// <summary>
        /// Proposes the current path, or Untitled when there is none. For a titled document whose
        /// extension is not exactly ".pr0" (GetExtension keeps the dot and the comparison is
        /// case-sensitive, so ".PR0" also differs), the All Files filter is selected so the name is
        /// not forced to the default extension.
        /// </summary>
        public void BeforeShowFileSaveDialog(SaveFileDialog sfd)
        {
            bool untitled = !m_doc.HasTitle;
            sfd.FileName = untitled ? Untitled : m_doc.Path;

            sfd.InitialDirectory = string.IsNullOrEmpty(m_lastFolder) ? m_doc.Path : m_lastFolder;
            sfd.DefaultExt = ".pr0";
            sfd.Filter = ExtensionFilters;
            if (!untitled && System.IO.Path.GetExtension(m_doc.Path) != sfd.DefaultExt)
            {
                sfd.FilterIndex = 2;
            }
        }

        public void AfterShowFileSaveDialog(SaveFileDialog sfd)
        {
            m_lastFolder = System.IO.Path.GetDirectoryName(sfd.FileName);            
        }

        /// <summary>
        /// Makes the direct NodeControl children of assignmentListNode follow the order of
        /// controllistNode. Existing ones are first detached; each control then gets back its match
        /// by Hid, renamed to null and synced recursively, or an unsaved clone when there is no
        /// match. For example, controls A, B, C with assignments C, A become A reused, B cloned and
        /// C reused. Assignments whose Hid matches no control stay detached.
        /// </summary>
        private static void EnsureCorrectOrderedCopyOf(Base controllistNode, Base assignmentListNode)
        {
            // Populate a list with any 'first level' existing NCAs and delink them from assignmentListNode.
            List<NodeControl> existingAssignmentListCopy = new List<NodeControl>();
            foreach (Base node in assignmentListNode)
            {
                NodeControl nc = node as NodeControl;
                if (nc != null)
                {
                    existingAssignmentListCopy.Add(nc);
                }
            }
            // Detaching every match first lets them be reattached one at a time in the control
            // list's order.
            existingAssignmentListCopy.ForEach(c => c.Parent = null);

            // Process the list. For every member of controllistNode ...
            foreach (Base node in controllistNode)
            {
                NodeControl control = node as NodeControl;
                if (control != null)
                {
                    // ... see if that member's in the assignmentNodeList copy.            
                    NodeControl nc = existingAssignmentListCopy.Find(c => c.Hid == control.Hid);
                    // It's not. Clone the member (and child) and add it to assignmentListNode. 
                    if (nc == null)
                    {
                        control.CloneNoSave(assignmentListNode);
                    }
                    else // It is in the copy.
                    {
                        // Move the NCA back into the node.
                        nc.Parent = assignmentListNode;
                        nc.Name = null;
                        EnsureCorrectOrderedCopyOf(control, nc);
                    }
                }
            }
        }
        /// <summary>
        /// Returns null when the root is missing or is not a Profile.
        /// </summary>
        private static Profile AsProfile(Base root)
        {
            return root as Profile;
        }

        /// <summary>
        /// Completes the tree. The command and blast lists go on the profile, and the control and
        /// shift lists go on the controller. Each shift then gets a selection set and an assignment
        /// list synced to the control list, plus hat bands and mouse sensitivity nodes. The same is
        /// done for a single Shift kept under a NotSavedNode in the shift list.
        /// </summary>
        private static void AddMissingNodes(Profile profile, TorvavoNode.Schema.SD.Controller controller, Seed seed)
        {
            CommandList commandList = profile.FindChild(CommandList.StaticTag) as CommandList;
            if (commandList == null)
            {
                commandList = CommandList.CreateNode(profile);
                commandList.Save = false;
            }

            BlastList blastList = profile.FindChild(BlastList.StaticTag) as BlastList;
            if (blastList == null)
            {
                blastList = BlastList.CreateNode(profile);
                blastList.Save = false;
            }

            ControlList controlList = controller.FindChild(ControlList.StaticTag) as ControlList;
            if (controlList == null)
            {
                controlList = ControlList.CreateNode(controller);
                controlList.Save = false;
            }

            // Get seed controller control list and make sure it's an exact copy loaded into the profile.
            ControlList cl = seed.Controller.FindChildRecursive(ControlList.StaticTag) as ControlList;
            // Only the child counts are compared. For example, 12 seed controls against 10 in the
            // profile replaces the list with a save-marked clone inserted at the old list's place,
            // and the old list is detached and flagged not to save. Equal counts with different
            // content keep the existing list.
            if (cl != null && controlList != null && cl.NChildren != controlList.NChildren)
            {
                ControlList clc = cl.CloneEnsureSave(null) as ControlList;
                clc.InsertBefore(controlList);
                controlList.Parent = null;
                controlList.Save = false;
                controlList = clc;
            }

            ShiftList shiftList = controller.FindChild(ShiftList.StaticTag) as ShiftList;
            if (shiftList == null)
            {
                shiftList = ShiftList.CreateNode(controller);
                shiftList.Save = false;
            }

            foreach (Base b in shiftList)
            {
                Shift shift = b as Shift;
                if (shift != null)
                {
                    SelectionSet selectionSet = shift.FindChild(SelectionSet.StaticTag) as SelectionSet;
                    if (selectionSet == null)
                    {
                        selectionSet = SelectionSet.CreateNode(shift);
                        selectionSet.Save = false;
                    }

                    AssignmentList assignmentList = shift.FindChild(AssignmentList.StaticTag) as AssignmentList;
                    if (assignmentList == null)
                    {
                        assignmentList = AssignmentList.CreateNode(shift);
                        assignmentList.Save = false;
                    }

                    /*
                     * Replace missing assignments with copies of the seed node and force the
                     * shift assignments into the same order as the seed's control list.
                     */
                    ProfileDoc.EnsureCorrectOrderedCopyOf(controlList, assignmentList);
                    ProfileDoc.AddHatBands(controlList, assignmentList);
                    ProfileDoc.AddSensitivityNodes(assignmentList);
                }
            }

            NotSavedNode notSavedNode = shiftList.FindChild(NotSavedNode.StaticTag) as NotSavedNode;
            if (notSavedNode == null)
            {
                notSavedNode = new NotSavedNode(shiftList);
            }

            {
                Shift shift = notSavedNode.FindChild(Shift.StaticTag) as Shift;
                if (shift == null)
                {
                    shift = Shift.CreateNode(notSavedNode);
                    // The new shift gets a fresh Guid and uses that Guid as its own fallback.
                    shift.Guid = Guid.NewGuid();
                    shift.Fallback = shift.Guid;
                    shift.Save = false;
                }

                SelectionSet selectionSet = shift.FindChild(SelectionSet.StaticTag) as SelectionSet;
                if (selectionSet == null)
                {
                    selectionSet = SelectionSet.CreateNode(shift);
                    selectionSet.Save = false;
                }

                {
                    AssignmentList assignmentList = shift.FindChild(AssignmentList.StaticTag) as AssignmentList;
                    if (assignmentList == null)
                    {
                        assignmentList = AssignmentList.CreateNode(shift);
                    }

                    // For every control in seed, create a control on our prof in same index position. 
                    ProfileDoc.EnsureCorrectOrderedCopyOf(controlList, assignmentList);
                    ProfileDoc.AddHatBands(controlList, assignmentList);
                    ProfileDoc.AddSensitivityNodes(assignmentList);
                }
            }
        }

        /// <summary>
        /// Looks only at direct ControlAxis children: a MouseX-role axis without a MouseX child, or
        /// a MouseY-role axis without a MouseY child, gets one that is flagged for saving.
        /// </summary>
        static private void AddSensitivityNodes(AssignmentList assignmentList)
        {
            foreach (Base b in assignmentList)
            {
                ControlAxis ca = b as ControlAxis;
                if (ca != null)
                {
                    if (ca.RoleType == PersistRole.EnumRoleType.MouseX && (ca.FindChild(MouseX.StaticTag) as MouseX) == null)
                    {
                        MouseX.CreateNode(ca).Save = true;
                    }
                    if (ca.RoleType == PersistRole.EnumRoleType.MouseY && (ca.FindChild(MouseY.StaticTag) as MouseY) == null)
                    {
                        MouseY.CreateNode(ca).Save = true;
                    }
                }
            }
        }

        /// <summary>
        /// For each hat assignment whose Hid is also found in the control list, fills its Bands
        /// node up to nine bands valued 0 through 8. Existing bands keep their values, and new
        /// unsaved bands with no command take the lowest unused values. The full set is then sorted
        /// by value and reattached.
        /// </summary>
        static private void AddHatBands(ControlList controllist, AssignmentList assignmentList)
        {
            foreach (Base item in assignmentList)
            {
                ControlHat hat = item as ControlHat;
                if (hat != null)
                {
                    ControlHat localHat = ControlProgrammable.FindProgrammableControl(hat.Hid, controllist) as ControlHat;
                    if (localHat != null)
                    {
                        Bands bands = hat.FindChild(Bands.StaticTag) as Bands;
                        if (bands == null)
                        {
                            bands = Bands.CreateNode(hat);
                            bands.Save = false;
                        }

                        // This count is taken before the bands are detached, so it covers all
                        // children.
                        if (bands.NChildren < 9)
                        {
                            List<Band> movelist = new List<Band>();
                            bands.ForEach(delegate(Base node)
                            {
                                Band band = node as Band;
                                if (band != null)
                                {
                                    movelist.Add(band);
                                }
                            });

                            movelist.ForEach(b => b.Parent = null);

                            uint max = 9;
                            // Read after the Band children were detached, so only non-Band
                            // children are counted. With bands only, the loop runs nine times:
                            // existing values 0 and 3 give new bands 1, 2 and 4 through 8, and the
                            // last two passes find no free value and add nothing.
                            uint nCount = (uint)bands.NChildren;
                            for (uint i = nCount; i < max; ++i)
                            {
                                Band band = Band.CreateNode(null);
                                band.Save = false;
                                // A band whose search finds every value from 0 to 8 taken keeps
                                // this out-of-range value and is never added to the list.
                                band.Value = max; // Tempval.
                                for (uint v = 0; v < max; ++v)
                                {
                                    Band b = movelist.Find(delegate(Band bd) { return (bd.Value == v); });
                                    if (b == null)
                                    {
                                        band.Value = v; // Correct val
                                        movelist.Add(band);
                                        break;
                                    }
                                }
                                band.CommandNode = null;
                            }
                            movelist.Sort(delegate(Band lhs, Band rhs) { return (int)(lhs.Value - rhs.Value); });
                            movelist.ForEach(delegate(Band b) { b.Parent = bands; });
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Walks each shift's Controls collection, which UpdateTemplateIndexes fills. Every
        /// axis-role control gets a Bands node flagged for saving, including one that already
        /// existed, and an empty Bands node gets a single saved band with value 100.
        /// </summary>
        static private void AddMissingAxisBands(TorvavoNode.Schema.SD.Controller controller)
        {
            ShiftList shiftList = controller.FindChild(ShiftList.StaticTag) as ShiftList;
            if (shiftList != null)
            {
                foreach (Base b in shiftList)
                {
                    Shift shift = b as Shift;
                    if (shift != null)
                    {
                        foreach (Base c in shift.Controls)
                        {
                            ControlAxis ca = c as ControlAxis;
                            if (ca != null)
                            {
                                if (ca.RoleType == PersistRole.EnumRoleType.Axis)
                                {
                                    Bands bands = ca.FindChild(Bands.StaticTag) as Bands;
                                    if (bands == null)
                                    {
                                        bands = Bands.CreateNode(ca);
                                    }
                                    bands.Save = true;
                                    if (!bands.HasChildren)
                                    {
                                        Band band = Band.CreateNode(bands);
                                        band.Value = 100;
                                        band.Save = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Links every shift's controls to the matching templates of the controller's control list
        /// and builds the index order of the control list and of each shift's control collection.
        /// </summary>
        /// <param name="shiftAdded">True when a shift state has been added and the indexes must be rebuilt.</param>
        private void UpdateTemplateIndexes(bool shiftAdded)
        {
            ControlList controlList = CurrentController.FindChildRecursive(ControlList.StaticTag) as ControlList;
            if (controlList == null)
            {
                PR("No control list for this device");
                return;
            }

            ShiftList shiftList = ShiftList;

            // Skips the work when the control list already has indexed controls and no shift was
            // added, so only the first call after loading, or a call after adding a shift, builds
            // the indexes.
            if (controlList.Controls.Count > 0 && !shiftAdded)
            {
                PR("UpdateTemplateIndexes: Indexing has already been done");
                return;
            }

            // calculatedInsertIndex is where the next top-level control's entries start.
            // insertIndex keeps what the last shift visited returned. For example, a first control
            // with two child controls fills positions 0 to 2 in each shift, so the next control
            // starts at 3.
            uint calculatedInsertIndex = 0;
            uint insertIndex = 0;


            // When a shift has been added, rebuild every shift's control collection.

            if (shiftAdded)
            {
                foreach (Base b in shiftList)
                {
                    Shift s = b as Shift;
                    if (s != null)
                    {
                        s.Controls.Clear();
                    }
                }
            }


            // For every child of the ControlList child..
            for (int i = 0; i < controlList.NChildren; ++i)
            {
                NodeControl nc = controlList.GetChild(i) as NodeControl;
                if (nc != null)
                {
                    foreach (Base b in shiftList)
                    {
                        Shift s = b as Shift;
                        if (s != null)
                        {
                            NodeControl child = s.GetChildControl(i);
                            insertIndex = AssignIndexesAndTemplates(controlList, s, nc, child, calculatedInsertIndex);
                        }
                    }

                    calculatedInsertIndex = insertIndex;
                }
            }
        }

        /// <summary>
        /// Walks the template and the shift's control in step, pre-order. It links the control to
        /// its template, inserts the control at index, and adds the template to the control list's
        /// collection only once, storing its index. It then recurses into children paired by
        /// position k and returns the next free index. A null control adds nothing, skips its
        /// subtree and returns index unchanged.
        /// </summary>
        private uint AssignIndexesAndTemplates(ControlList controlList, Shift shift, NodeControl template, NodeControl control, uint index)
        {
            if (control != null)
            {
                control.Template = template;
                shift.Controls.Insert((int)index, control);

                if (!controlList.Controls.Contains(template))
                {
                    PR("NodeControl - " + index + ") 0x" + template.Hid.ToString("x") + " : " + template.Name + " - " + template.ToString());
                    template.Index = (int)index;
                    controlList.Controls.Insert((int)index, template);
                }

                ++index;

                if (template.HasChildren)
                {
                    for (int k = 0; k < template.NChildren; ++k)
                    {
                        TorvavoNode.Schema.SD.NodeControl tc = template.GetChild(k) as TorvavoNode.Schema.SD.NodeControl;
                        TorvavoNode.Schema.SD.NodeControl nc = control.GetChild(k) as TorvavoNode.Schema.SD.NodeControl;
                        if (tc != null)
                        {
                            index = AssignIndexesAndTemplates(controlList, shift, tc, nc, index);
                        }
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Replaces the root with a new saved Profile named Untitled at version 3.
        /// </summary>
        private Profile CreateEmptyProfile()
        {
            Profile profile = new Profile(null);
            profile.Name = Untitled;
            profile.Version = 3; // currently 3
            profile.Save = true;
            m_profile.Root = profile;
            return profile;
        }

        /// <summary>
        /// Works on the shared instance. OnNewDoc runs before the name is set because it may
        /// replace the root with a new profile; OnSavingDoc then flags the controller and commands
        /// and sets the name again from the file name before the write.
        /// </summary>
        public void SaveEmptyProfile(string filename)
        {
            Instance.Profile.Doc.File.New();
            Instance.Profile.Doc.Title.Path = filename;
            Instance.Profile.OnNewDoc();
            Instance.Profile.CurrentProfile.Name = System.IO.Path.GetFileNameWithoutExtension(filename);
            Instance.Profile.OnSavingDoc(filename);
            Instance.Profile.Doc.File.Save(filename);
        }

        private void PR(string msg)
        {
        }
        
        /// <summary>
        /// The profile tree, whose root the rest of the class reads as a Profile.
        /// </summary>
        private SDFile m_profile;
        private Doc m_doc;
        /// <summary>
        /// Null until a file dialog or SetInitialDirectory sets it; the dialogs then fall back to
        /// the document path.
        /// </summary>
        private string m_lastFolder;
        /// <summary>
        /// Set only when OnLoadForm opens a file from the command line, and empty otherwise.
        /// </summary>
        private string m_commandLineProfile = string.Empty;
    }

    /// <summary>
    /// Carries a profile and controller pair that cannot be changed after construction.
    /// </summary>
    public class ProfileDocEventArgs : EventArgs
    {
        public ProfileDocEventArgs(Profile profile, TorvavoNode.Schema.SD.Controller controller)
        {
            m_profile = profile;
            m_controller = controller;
        }

        public Profile Profile { get { return m_profile; } }

        public TorvavoNode.Schema.SD.Controller Controller { get { return m_controller; } }

        private Profile m_profile;
        private TorvavoNode.Schema.SD.Controller m_controller;
    }
}
