/*
 * Shows the current controller of ProfileParts as an editable grid and edits its shift states and
 * assignments. Fill rebuilds rows and columns from the tree and caches the shifts in m_shifts, in
 * the order of columns 1 onward. Each edit changes the tree and broadcasts ControlDataChange, and
 * shift changes also refill the grid. Starting a cell edit registers CloseEdit with
 * InplaceEditManager, so other code can end the edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TorvavoInplaceEdit;
using TorvavoNode;
using TorvavoNode.Schema.SD;
using Zalvazo.CustomArgs;

namespace Zalvazo.ProfileControl
{
    // Controls down, shift states across, the assigned command's name in each cell.
    public class ProfileGrid : DataGridView
    {
        public ProfileGrid()
        {
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            RowHeadersVisible = false;
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            CellBeginEdit += delegate { InplaceEditManager.Instance.Register(CloseEdit); };
            CellEndEdit += OnCellEndEdit;
            ProfileEvents.EventsInstance.Events.NewProfileData.Subscribe(args => Fill());
        }

        public void AddShiftState()
        {
            Controller controller = ProfileParts.Instance.Controller;
            ShiftList shiftList = controller.FindChild(ShiftList.StaticTag) as ShiftList;
            Shift shift = Shift.CreateNode(shiftList);
            // The name counts the shifts shown by the last Fill, so with two shift columns the new
            // one is Shift 2.
            shift.Name = "Shift " + m_shifts.Count;
            shift.Guid = Guid.NewGuid();
            SelectionSet.CreateNode(shift);
            AssignmentList assignmentList = AssignmentList.CreateNode(shift);
            // Each control of the ControlList gets an unsaved copy under the new shift's
            // AssignmentList.
            controller.FindChild(ControlList.StaticTag).ForEach(c => c.CloneNoSave(assignmentList));
            ShiftList.UpdateFallbacks(shiftList);
            ProfileEvents.EventsInstance.Events.ShiftStateAdded.Broadcast(new ShiftStateAddedArgs());
            ProfileEvents.EventsInstance.Events.ControlDataChange.Broadcast(new ControlDataChangeArgs(shift));
            Fill();
        }

        public void DeleteShiftState()
        {
            // Column 0 holds control names, so a shift can be deleted only from a cell in a later
            // column.
            if (CurrentCell == null || CurrentCell.ColumnIndex < 1)
            {
                return;
            }
            Shift shift = m_shifts[CurrentCell.ColumnIndex - 1];
            Base shiftList = shift.Parent;
            // Setting Parent to null removes the shift from its list, and the list itself goes out
            // with the change event.
            shift.Parent = null;
            ProfileEvents.EventsInstance.Events.ShiftStateDeleted.Broadcast(new ShiftStateDeletedArgs());
            ProfileEvents.EventsInstance.Events.ControlDataChange.Broadcast(new ControlDataChangeArgs(shiftList));
            Fill();
        }

        private void Fill()
        {
            Controller controller = ProfileParts.Instance.Controller;
            ControlList controlList = controller.FindChild(ControlList.StaticTag) as ControlList;
            m_shifts = controller.FindChild(ShiftList.StaticTag).OfType<Shift>().ToList();
            Rows.Clear();
            Columns.Clear();
            Columns.Add("Control", "Control");
            Columns[0].ReadOnly = true;
            // Each column is named by its shift's Guid, so two shifts with the same display name
            // still get separate columns.
            m_shifts.ForEach(s => Columns.Add(s.Guid.ToString(), s.Name));
            for (int i = 0; i < controlList.Controls.Count; ++i)
            {
                List<object> row = new List<object> { controlList.Controls[i].Name };
                row.AddRange(m_shifts.Select(s => CommandName(s.Controls[i])));
                Rows.Add(row.ToArray());
            }
        }

        private static string CommandName(NodeControl assignment)
        {
            return assignment.CommandNode == null ? null : assignment.CommandNode.Name;
        }

        private void CloseEdit(bool commit)
        {
            // EndEdit raises CellEndEdit and so applies the typed name. With no cell in edit mode,
            // nothing happens.
            if (IsCurrentCellInEditMode && commit)
            {
                EndEdit();
            }
            else if (IsCurrentCellInEditMode)
            {
                CancelEdit();
            }
        }

        // The typed name assigns the command of that name, of the profile or already assigned; made when there is none.
        private void OnCellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            NodeControl assignment = m_shifts[e.ColumnIndex - 1].Controls[e.RowIndex];
            string name = Convert.ToString(this[e.ColumnIndex, e.RowIndex].Value);
            // A null command name counts as empty, so leaving an empty cell empty is not reported
            // as a change.
            if (name == (CommandName(assignment) ?? string.Empty))
            {
                return;
            }
            Base commandList = ProfileParts.Instance.Profile.FindChild(CommandList.StaticTag);
            // Commands in the profile's list are searched before those assigned in any shift, and
            // the first exact, case-sensitive name match wins.
            Command command = commandList.OfType<Command>().Concat(m_shifts.SelectMany(s => s.Controls).Select(c => c.CommandNode)).FirstOrDefault(c => c != null && c.Name == name);
            // An empty name leaves command null and so clears the assignment.
            if (command == null && name.Length > 0)
            {
                command = Command.CreateNode(commandList);
                command.Name = name;
                command.Guid = Guid.NewGuid();
                command.Save = true;
            }
            assignment.CommandNode = command;
            ProfileEvents.EventsInstance.Events.ControlDataChange.Broadcast(new ControlDataChangeArgs(assignment));
        }

        private List<Shift> m_shifts = new List<Shift>();
    }
}
