/*
 * Declares the node classes of a profile file. A Profile holds Controllers and a CommandList. A
 * Controller holds a ControlList and a ShiftList, and each shift carries a SelectionSet and an
 * AssignmentList of its own control copies that point at Commands. Each class name is also its XML
 * element name. Each property with a public setter and no XmlIgnore becomes an attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace TorvavoNode.Schema.SD
{
    public class Profile : Node<Profile>
    {
        public Profile(Base parent) : base(parent)
        {
        }

        public int Version { get; set; }
    }

    public class Controller : Node<Controller>
    {
        public Controller(Base parent) : base(parent)
        {
        }
    }

    public class CommandList : Node<CommandList>
    {
        public CommandList(Base parent) : base(parent)
        {
        }
    }

    public class Command : Node<Command>
    {
        public Command(Base parent) : base(parent)
        {
        }
    }

    public class BlastList : Node<BlastList>
    {
        public BlastList(Base parent) : base(parent)
        {
        }
    }

    public class ControlList : Node<ControlList>
    {
        public ControlList(Base parent) : base(parent)
        {
        }

        public List<NodeControl> Controls { get; } = new List<NodeControl>();
    }

    public class ShiftList : Node<ShiftList>
    {
        public ShiftList(Base parent) : base(parent)
        {
        }

        // A shift whose fallback is no shift of the list falls back to the first shift.
        public static void UpdateFallbacks(ShiftList shiftList)
        {
            List<Shift> shifts = shiftList == null ? new List<Shift>() : shiftList.OfType<Shift>().ToList();
            foreach (Shift shift in shifts)
            {
                if (!shifts.Exists(s => s.Guid == shift.Fallback))
                {
                    // Example: with shifts S0 and S1, where S1 falls back to a deleted shift's
                    // Guid, S1 now falls back to S0. A new shift, whose Fallback starts unset, is
                    // treated the same way, and S0 itself may end up falling back to itself.
                    shift.Fallback = shifts[0].Guid;
                }
            }
        }
    }

    public class Shift : Node<Shift>
    {
        public Shift(Base parent) : base(parent)
        {
        }

        public Guid Fallback { get; set; }

        public List<NodeControl> Controls { get; } = new List<NodeControl>();

        public NodeControl GetChildControl(int i)
        {
            // Expects an AssignmentList child. An index past its children, or a child that is not
            // a NodeControl, gives null.
            return FindChild(AssignmentList.StaticTag).GetChild(i) as NodeControl;
        }
    }

    public class SelectionSet : Node<SelectionSet>
    {
        public SelectionSet(Base parent) : base(parent)
        {
        }
    }

    public class AssignmentList : Node<AssignmentList>
    {
        public AssignmentList(Base parent) : base(parent)
        {
        }
    }

    public class NodeControl : Base
    {
        public NodeControl(Base parent) : base(parent)
        {
        }

        public uint Hid { get; set; }

        /// <summary>
        /// Written to the file as the command's Guid and reconnected after reading to the node with
        /// that Guid.
        /// </summary>
        public Command CommandNode { get; set; }

        /// <summary>
        /// Template and Index are neither written nor copied by Clone, so a loaded or cloned
        /// control has them at null and 0.
        /// </summary>
        [XmlIgnore]
        public NodeControl Template { get; set; }

        [XmlIgnore]
        public int Index { get; set; }
    }

    public class ControlProgrammable : NodeControl
    {
        public ControlProgrammable(Base parent) : base(parent)
        {
        }

        public static NodeControl FindProgrammableControl(uint hid, Base list)
        {
            foreach (Base child in list)
            {
                ControlProgrammable control = child as ControlProgrammable;
                // A matching ControlProgrammable, including a ControlAxis or ControlHat, is
                // returned without searching below it. Any other node's children are searched
                // depth first, and no match gives null.
                NodeControl found = control != null && control.Hid == hid ? control : FindProgrammableControl(hid, child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class ControlAxis : ControlProgrammable
    {
        public ControlAxis(Base parent) : base(parent)
        {
        }

        /// <summary>
        /// Written by name, for example MouseX. None is the default value and so is left out of the
        /// file.
        /// </summary>
        public PersistRole.EnumRoleType RoleType { get; set; }
    }

    public class ControlHat : ControlProgrammable
    {
        public ControlHat(Base parent) : base(parent)
        {
        }
    }

    public class Bands : Node<Bands>
    {
        public Bands(Base parent) : base(parent)
        {
        }
    }

    public class Band : Node<Band>
    {
        public Band(Base parent) : base(parent)
        {
        }

        public uint Value { get; set; }

        public Command CommandNode { get; set; }
    }

    public class MouseX : Node<MouseX>
    {
        public MouseX(Base parent) : base(parent)
        {
        }
    }

    public class MouseY : Node<MouseY>
    {
        public MouseY(Base parent) : base(parent)
        {
        }
    }

    public static class PersistRole
    {
        public enum EnumRoleType { None, Axis, MouseX, MouseY }
    }
}
