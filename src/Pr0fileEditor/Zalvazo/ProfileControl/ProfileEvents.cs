/*
 * Keeps process-wide state shared by the profile controls. ProfileParts names the current profile
 * and controller, and ProfileEvents holds one ProfileEvent per notification. A ProfileEvent calls
 * its subscribers in subscription order: a handler subscribed twice runs twice, and a broadcast
 * with no subscribers does nothing.
 */
using System;
using TorvavoNode.Schema.SD;
using Zalvazo.CustomArgs;

namespace Zalvazo.ProfileControl
{
    public class ProfileParts
    {
        public static readonly ProfileParts Instance = new ProfileParts();

        public Controller Controller { get; set; }

        public Profile Profile { get; set; }
    }

    public class ProfileEvents
    {
        public static class EventsInstance
        {
            public static readonly ProfileEvents Events = new ProfileEvents();
        }

        public readonly ProfileEvent<NewProfileDataArgs> NewProfileData = new ProfileEvent<NewProfileDataArgs>();
        public readonly ProfileEvent<ControlDataChangeArgs> ControlDataChange = new ProfileEvent<ControlDataChangeArgs>();
        public readonly ProfileEvent<ShiftStateAddedArgs> ShiftStateAdded = new ProfileEvent<ShiftStateAddedArgs>();
        public readonly ProfileEvent<ShiftStateDeletedArgs> ShiftStateDeleted = new ProfileEvent<ShiftStateDeletedArgs>();
        public readonly ProfileEvent<SeedChangedArgs> SeedChanged = new ProfileEvent<SeedChangedArgs>();
    }

    public class ProfileEvent<TArgs>
    {
        public void Subscribe(Action<TArgs> handler)
        {
            m_handlers += handler;
        }

        public void Broadcast(TArgs args)
        {
            // Reading the field into a local means a subscription added during a broadcast takes
            // effect from the next broadcast.
            Action<TArgs> handlers = m_handlers;
            if (handlers != null)
            {
                handlers(args);
            }
        }

        private Action<TArgs> m_handlers;
    }
}
