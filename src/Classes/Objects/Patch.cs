/*
 * Defines a patch: its metadata and its six task lists, written to and read from XML with
 * XmlSerializer. The typed lists are what gets serialized. Tasks is a computed view that merges
 * them in priority order and, when set, splits a list back by type. A change to the list that
 * Tasks returns leaves the patch unchanged until that list is assigned back. Clone copies the
 * patch through Duplicator from Replica.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Replica;

namespace MideVia.Classes.Objects
{
    public class Patch
    {
        /// <summary>
        /// Each new patch gets a fresh ID; when a file is loaded, the stored ID replaces it.
        /// </summary>
        public Guid ID { get; set; } = Guid.NewGuid();
        public string Description { get; set; }
        public string Brand { get; set; }
        public string RegistryProductName { get; set; }
        public bool IsEnabledRollback { get; set; }
        public List<string> Dependancies { get; set; } = new List<string>();
        public List<string> Services { get; set; } = new List<string>();
        public BuildRestriction BuildRestriction { get; set; } = new BuildRestriction();
        public List<PatchFile> Files { get; set; } = new List<PatchFile>();
        public List<FilePermission> Permissions { get; set; } = new List<FilePermission>();
        public List<ProcessCall> ProcessCalls { get; set; } = new List<ProcessCall>();
        public List<RegistryChange> RegistryChanges { get; set; } = new List<RegistryChange>();
        public List<DatabaseScript> DatabaseScripts { get; set; } = new List<DatabaseScript>();
        public List<XMLChange> XMLChanges { get; set; } = new List<XMLChange>();

        /// <summary>
        /// Gets all tasks by priority; setting it stores them back, each in the list of its type.
        /// </summary>
        [XmlIgnore]
        public List<Task> Tasks
        {
            // OrderBy is stable, so tasks with equal priority keep the list order: files,
            // permissions, process calls, registry changes, database scripts, then XML changes.
            get
            {
                return Files.Cast<Task>().Concat(Permissions).Concat(ProcessCalls).Concat(RegistryChanges)
                    .Concat(DatabaseScripts).Concat(XMLChanges).OrderBy(task => task.Priority).ToList();
            }
            // Each list keeps the order its tasks have in value, and priorities are not
            // renumbered; a task of any other Task subclass is dropped.
            set
            {
                Files = value.OfType<PatchFile>().ToList();
                Permissions = value.OfType<FilePermission>().ToList();
                ProcessCalls = value.OfType<ProcessCall>().ToList();
                RegistryChanges = value.OfType<RegistryChange>().ToList();
                DatabaseScripts = value.OfType<DatabaseScript>().ToList();
                XMLChanges = value.OfType<XMLChange>().ToList();
            }
        }

        public Patch Clone()
        {
            return (Patch)new Duplicator().Copy(this);
        }

        public void Save(string path)
        {
            // FileMode.Create truncates an existing file, so a save replaces the previous patch
            // file at that path.
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                new XmlSerializer(typeof(Patch)).Serialize(fs, this);
            }
        }

        public static Patch Load(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return (Patch)new XmlSerializer(typeof(Patch)).Deserialize(fs);
            }
        }
    }
}
