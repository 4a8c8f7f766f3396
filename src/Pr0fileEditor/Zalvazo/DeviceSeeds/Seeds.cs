/*
 * Loads each device definition once as a Seed and helps merge seed data into a profile before
 * saving. A seed controller joins a profile as an unsaved clone. EnsureControllerMarkedAsSave then
 * marks controllers and their shift lists for saving, and the command step moves each command that
 * a control or band points at into the profile's command list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorvavoNode;
using TorvavoNode.Schema.SD;
using Zalvazo.File;

namespace Zalvazo.DeviceSeeds
{
    public class Seed
    {
        public Seed(string path)
        {
            SDFile file = new SDFile();
            file.Read(path);
            Controller = file.Root.FindChild(Controller.StaticTag) as Controller;
        }

        public Controller Controller { get; private set; }

        public Controller AddTo(Profile profile)
        {
            // Reuses the profile's controller with the seed's Guid when there is one. Otherwise
            // the clone, which keeps that Guid, is attached unsaved and is not written until it is
            // marked.
            return profile.OfType<Controller>().FirstOrDefault(c => c.Guid == Controller.Guid) ?? Controller.CloneNoSave(profile) as Controller;
        }
    }

    // The devices: one seed a file of the program's Seeds folder.
    public class Seeds : List<Seed>
    {
        public static readonly Seeds Instance = new Seeds();

        private Seeds()
        {
            // The Seeds folder must exist and hold at least one .pr0 file, or the constructor
            // throws. Sorting by path fixes the order of the Device menu.
            string[] files = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Seeds"), "*.pr0");
            Array.Sort(files);
            foreach (string file in files)
            {
                Add(new Seed(file));
            }
            CurSeed = this[0];
        }

        public Seed CurSeed { get; set; }

        public void EnsureControllerMarkedAsSave(Base root)
        {
            foreach (Controller controller in root.OfType<Controller>())
            {
                controller.Save = true;
                // Only the controller and its ShiftList subtree are marked; its ControlList keeps
                // its own flags.
                MarkSave(controller.FindChild(ShiftList.StaticTag));
            }
        }

        // Commands assigned from a seed are copied into the profile's command list, one copy a Guid.
        public void EnsureAssignedSeedCommandsAreSavedToCommandList(Base root)
        {
            CommandList commandList = root.FindChild(CommandList.StaticTag) as CommandList;
            Dictionary<Guid, Command> saved = new Dictionary<Guid, Command>();
            foreach (Base node in commandList)
            {
                saved[node.Guid] = node as Command;
            }
            PointAtSavedCommands(root, commandList, saved);
            // UpSaveFlag also marks the list's ancestors, so the profile holding the list is
            // written too.
            commandList.UpSaveFlag(true);
        }

        private static void MarkSave(Base node)
        {
            if (node != null)
            {
                node.Save = true;
                node.ForEach(MarkSave);
            }
        }

        private static void PointAtSavedCommands(Base node, CommandList commandList, Dictionary<Guid, Command> saved)
        {
            NodeControl control = node as NodeControl;
            if (control != null)
            {
                control.CommandNode = SavedCommand(control.CommandNode, commandList, saved);
            }
            Band band = node as Band;
            if (band != null)
            {
                band.CommandNode = SavedCommand(band.CommandNode, commandList, saved);
            }
            node.ForEach(c => PointAtSavedCommands(c, commandList, saved));
        }

        private static Command SavedCommand(Command command, CommandList commandList, Dictionary<Guid, Command> saved)
        {
            if (command == null)
            {
                return null;
            }
            if (!saved.ContainsKey(command.Guid))
            {
                // The first reference to a Guid makes the saved clone, and later references get
                // that same clone; for example, two controls pointing at seed command G share one
                // copy.
                saved[command.Guid] = command.CloneEnsureSave(commandList) as Command;
            }
            return saved[command.Guid];
        }
    }
}
