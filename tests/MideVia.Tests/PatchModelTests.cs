/*
 * Checks the Patch model in memory. Its task list must come back sorted by priority and also split
 * into typed collections. Saving to a file and loading must restore every field and task. Clone
 * must yield a copy that shares no mutable parts, and Replica.Duplicator must keep a back
 * reference pointing into the copy. NewPatch builds one patch with one task of each of six kinds
 * and distinct priorities, and each test starts from a fresh one so that changes made in one test
 * cannot reach another.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using MideVia.Classes.Objects;
using Xunit;

namespace MideVia.Tests
{
    public class PatchModelTests
    {
        /// <summary>
        /// Priorities are given out of list order (3, 0, 2, 1, 5, 4) so the ordering test can see
        /// the list sorted. The PatchFile carries a destination and a conditional plugin so the
        /// clone and round-trip tests have nested lists to check.
        /// </summary>
        private static Patch NewPatch()
        {
            Patch patch = new Patch { Description = "fix", Brand = "Brand", RegistryProductName = "Product", IsEnabledRollback = true };
            patch.Dependancies.Add("d1");
            patch.Services.Add("svc");
            patch.BuildRestriction = new BuildRestriction { Type = BuildRestrictionType.Between, ExactOrLowerVersion = "1.0", HigherVersion = "2.0" };
            PatchFile file = new PatchFile { Source = "a.dll", Priority = 3, Destinations = { "*\\a.dll" } };
            file.ConditionalPlugins.Add(new ConditionalPlugin { FilePath = "cond.dll", Paramaters = "[ROOT]", ExpectedResult = true });
            patch.Tasks = new Task[]
            {
                file,
                new RegistryChange { KeyPath = "Config", ValueName = "v", ValueData = "1", RegistryValueKind = RegistryValueKind.DWord, Priority = 0 },
                new XMLChange { Type = XMLChangeType.NodeAdd, Priority = 2 },
                new DatabaseScript { DatabaseType = DatabaseType.Firebird, Script = "s", Priority = 1, BitnessDependancy = Bitness.x64 },
                new ProcessCall { FilePath = "run.exe", ReferenceList = { "ref.dll" }, Priority = 5 },
                new FilePermission { AccountName = "Users", Priority = 4 },
            }.ToList();
            return patch;
        }

        [Fact]
        public void TasksAreOrderedByPriorityAndStoredByType()
        {
            Patch patch = NewPatch();
            // The tasks were supplied with priorities 3, 0, 2, 1, 5, 4, so reading them back as 0
            // to 5 shows the list is sorted on priority, with RegistryChange (priority 0) first.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, patch.Tasks.Select(task => task.Priority));
            Assert.IsType<RegistryChange>(patch.Tasks[0]);

            // Reversing the sorted list gives ProcessCall, FilePermission, PatchFile, XMLChange,
            // DatabaseScript, RegistryChange. Renumbering them 0 to 5 makes ProcessCall first and
            // RegistryChange last once the list is assigned back.
            var reordered = patch.Tasks.AsEnumerable().Reverse().ToList();
            for (int i = 0; i < reordered.Count; i++)
            {
                reordered[i].Priority = i;
            }
            patch.Tasks = reordered;

            Assert.IsType<ProcessCall>(patch.Tasks[0]);
            Assert.IsType<RegistryChange>(patch.Tasks[5]);
            // The typed views still hold exactly one file and one script after the reassignment,
            // so setting Tasks sorts the tasks into their types without adding copies.
            Assert.Single(patch.Files);
            Assert.Single(patch.DatabaseScripts);
        }

        [Fact]
        public void PatchFileRoundTrips()
        {
            Patch patch = NewPatch();
            // The finally block deletes this temp file even when an assertion fails.
            string path = Path.GetTempFileName();
            try
            {
                patch.Save(path);
                Patch loaded = Patch.Load(path);

                Assert.Equal(patch.ID, loaded.ID);
                Assert.Equal(new[] { "fix", "Brand", "Product" }, new[] { loaded.Description, loaded.Brand, loaded.RegistryProductName });
                Assert.True(loaded.IsEnabledRollback);
                Assert.Equal(new[] { "d1" }, loaded.Dependancies);
                Assert.Equal(new[] { "svc" }, loaded.Services);
                Assert.Equal("2.0", loaded.BuildRestriction.HigherVersion);
                // Comparing the type sequences and the ReadableDetail texts checks both the kind
                // and the order of every task after loading.
                Assert.Equal(patch.Tasks.Select(task => task.GetType()), loaded.Tasks.Select(task => task.GetType()));
                Assert.Equal(patch.Tasks.Select(task => task.ReadableDetail), loaded.Tasks.Select(task => task.ReadableDetail));
                Assert.Equal(Bitness.x64, loaded.DatabaseScripts.Single().BitnessDependancy);
                // The conditional plugin's ID must come back equal, so loading keeps stored IDs.
                Assert.Equal(patch.Files[0].ConditionalPlugins[0].ID, loaded.Files[0].ConditionalPlugins[0].ID);
                Assert.Equal("ref.dll", loaded.ProcessCalls.Single().ReferenceList.Single());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CloneStaysIndependent()
        {
            Patch patch = NewPatch();
            Patch clone = patch.Clone();

            // Each change hits a different level of the original: a nested list, the typed file
            // list, the restriction object and a plugin inside a file. The asserts below check the
            // clone at the same places.
            patch.Files[0].Destinations.Clear();
            patch.Files.Add(new PatchFile { Source = "orphan.dll" });
            patch.BuildRestriction.HigherVersion = "3.0";
            patch.Files[0].ConditionalPlugins[0].Paramaters = "changed";

            Assert.Equal(patch.ID, clone.ID);
            // Adding orphan.dll to the original must leave the clone with six tasks and a single
            // file.
            Assert.Equal(6, clone.Tasks.Count);
            Assert.Equal("*\\a.dll", clone.Files.Single().Destinations.Single());
            Assert.Equal("2.0", clone.BuildRestriction.HigherVersion);
            Assert.Equal("[ROOT]", clone.Files[0].ConditionalPlugins[0].Paramaters);
            Assert.Equal("1", clone.RegistryChanges[0].ValueData);
        }

        public class Node
        {
            public Node Parent { get; set; }
            public List<Node> Children { get; set; } = new List<Node>();
        }

        [Fact]
        public void CopyKeepsABackReference()
        {
            Node parent = new Node();
            parent.Children.Add(new Node { Parent = parent });

            // The copied child's Parent must be the copy itself, not the original parent, so the
            // copier maps a reference it has already copied back to that copy.
            Node copy = (Node)new Replica.Duplicator().Copy(parent);

            Assert.NotSame(parent, copy);
            Assert.Same(copy, copy.Children.Single().Parent);
        }
    }
}
