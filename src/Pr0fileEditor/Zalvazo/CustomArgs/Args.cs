/*
 * Carries the data of the profile events: a changed object, a newly chosen device seed, or a
 * profile with its controller. The shift-state events carry no data.
 */
using System;
using TorvavoNode.Schema.SD;
using Zalvazo.DeviceSeeds;
using Zalvazo.ProfileEditorControl;

namespace Zalvazo.CustomArgs
{
    public class ControlDataChangeArgs : EventArgs
    {
        public ControlDataChangeArgs(object data)
        {
            // Data is whichever object changed, such as a shift, a shift list or a control
            // assignment sent by ProfileGrid.
            Data = data;
        }

        public object Data { get; private set; }
    }

    public class ShiftStateAddedArgs : EventArgs
    {
    }

    public class ShiftStateDeletedArgs : EventArgs
    {
    }

    public class SeedChangedArgs : EventArgs
    {
        public SeedChangedArgs(Seed seed)
        {
            Seed = seed;
        }

        public Seed Seed { get; private set; }
    }

    public class NewProfileDataArgs : ProfileDocEventArgs
    {
        public NewProfileDataArgs(Profile profile, Controller controller) : base(profile, controller)
        {
        }
    }
}
