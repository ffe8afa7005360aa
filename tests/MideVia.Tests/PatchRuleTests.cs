/*
 * Checks the rules applied around patching: build version restrictions, dependency status, the
 * execution log kept for rollback, and bitness matching. The first three tests set up a temporary
 * product with ProductFolder and work through the static Common object, whose version, dependency,
 * state and backup commands read Common.Patch and the folders that ProductFolder assigns. Each of
 * those tests disposes its product at the end of its using block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;
using Xunit;

namespace MideVia.Tests
{
    public class PatchRuleTests
    {
        [Fact]
        public void BuildRestrictionAllowsOnlyMatchingBuilds()
        {
            using (new ProductFolder())
            {
                // Every case below is judged against this build, 5.2.100.
                Common.BuildVersionString = "5.2.100";
                // Each tuple holds the type, ExactOrLowerVersion, HigherVersion and whether the
                // check passes. GreaterThan 5.2.100 and LessThan 5.2.100 both fail, so those
                // bounds are strict. Between 5.0 and 5.2.100 passes, so its upper bound is
                // inclusive, and None passes even with 9.9.
                var cases = new[]
                {
                    Tuple.Create(BuildRestrictionType.None, "9.9", "9.9", true),
                    Tuple.Create(BuildRestrictionType.Equals, "5.2.100", "", true),
                    Tuple.Create(BuildRestrictionType.Equals, "5.2.101", "", false),
                    Tuple.Create(BuildRestrictionType.GreaterThan, "5.2", "", true),
                    Tuple.Create(BuildRestrictionType.GreaterThan, "5.2.100", "", false),
                    Tuple.Create(BuildRestrictionType.LessThan, "", "6", true),
                    Tuple.Create(BuildRestrictionType.LessThan, "", "5.2.100", false),
                    Tuple.Create(BuildRestrictionType.Between, "5.0", "5.2.100", true),
                    Tuple.Create(BuildRestrictionType.Between, "5.3", "6.0", false),
                };

                foreach (var restriction in cases)
                {
                    Common.Patch.BuildRestriction = new BuildRestriction { Type = restriction.Item1, ExactOrLowerVersion = restriction.Item2, HigherVersion = restriction.Item3 };
                    // A pass is a call that returns normally, and a rejected build shows up as any
                    // exception. Record.Exception captures that exception so the loop can go on to
                    // the next case.
                    Exception error = Record.Exception(() => Common.VersionCommand.ProductVersionCheck());
                    // The message names the restriction that gave the wrong outcome.
                    Assert.True(restriction.Item4 == (error == null), string.Format("{0} {1} {2}", restriction.Item1, restriction.Item2, restriction.Item3));
                }

                // With the last restriction (Between 5.3 and 6.0) still set, an empty build string
                // must also make the check throw.
                Common.BuildVersionString = string.Empty;
                Assert.ThrowsAny<Exception>(() => Common.VersionCommand.ProductVersionCheck());
            }
        }

        [Fact]
        public void DependencyMustBeInstalledAndStatusIsKept()
        {
            using (new ProductFolder())
            {
                string dependency = Guid.NewGuid().ToString();
                // The dependency is listed in upper case but its status is saved under the
                // lower-case GUID text, so the passing check below shows that IDs are matched
                // regardless of case.
                Common.Patch.Dependancies.Add(dependency.ToUpperInvariant());
                Common.PatchStateCommand.SavePatchStatus(dependency, PatchStatus.Installing);
                // A dependency that is only Installing does not satisfy the check.
                Assert.ThrowsAny<Exception>(() => Common.DependancyCommand.DependancyCheck());

                Common.PatchStateCommand.SavePatchStatus(dependency, PatchStatus.Installed);
                // Saving the dependency twice and the patch's own ID once leaves two entries, not
                // three, so saving a status for an ID already stored replaces its entry.
                Common.PatchStateCommand.SavePatchStatus(Common.Patch.ID.ToString(), PatchStatus.Failed);
                Common.DependancyCommand.DependancyCheck();

                List<PatchState> states = Common.PatchStateCommand.LoadPatchStatusList();
                Assert.Equal(2, states.Count);
                Assert.Equal(PatchStatus.Failed, states.Single(state => state.PatchId == Common.Patch.ID.ToString()).Status);
            }
        }

        [Fact]
        public void ExecutionsAreWrittenAndReadBack()
        {
            using (ProductFolder product = new ProductFolder())
            {
                // Five executions of different kinds are appended in this order. The asserts read
                // them back and expect the same order and the values passed in here.
                Common.BackupExecutionCommand.AddServiceExecution("svc", ServiceControllerStatus.Stopped);
                Common.BackupExecutionCommand.AddFolderPermissionExecution(new List<FilePermission> { new FilePermission { AccountName = "Users", FileSystemRights = 278 } }, new List<FilePermission>(), "dir");
                Common.BackupExecutionCommand.AddRegistryExecution(RegistryAction.Delete, string.Empty, "key", "count", 7, RegistryValueKind.DWord, string.Empty, string.Empty, string.Empty, RegistryValueKind.Unknown);
                Common.BackupExecutionCommand.AddDatabaseExecution(new DatabaseScript { DatabaseType = DatabaseType.Firebird, RollbackScript = "DROP TABLE T" });
                Common.BackupExecutionCommand.AddProcessExecution(new ProcessCall { Type = ProcessCallType.Plugin, RollbackFilePath = "plugin.dll" });

                // The executions are read from the XML file on disk, not from the in-memory list,
                // so this also checks what was written.
                List<PatchExcecution> executions = product.ReadExecutions();

                Assert.Equal(new[] { ExecutionType.ServiceStatusChange, ExecutionType.PermissionSetFolder, ExecutionType.RegistryChange, ExecutionType.DBChange, ExecutionType.ProcessChange }, executions.Select(execution => execution.Type).ToArray());
                Assert.Equal(ServiceControllerStatus.Stopped, ((ServiceAction)executions[0].Action).Status);
                Assert.Equal(278, ((PermissionSetFolderAction)executions[1].Action).NewPermissions.Single().FileSystemRights);
                Assert.Equal(7, ((RegistryChangeAction)executions[2].Action).PreviousValueData);
                Assert.Equal("DROP TABLE T", ((DatabaseChangeAction)executions[3].Action).DatabaseScript.RollbackScript);
                Assert.Equal("plugin.dll", ((ProcessAction)executions[4].Action).ProcessCall.RollbackFilePath);
            }
        }

        [Fact]
        public void BitnessSelectsTheTasksOfThisSystem()
        {
            Assert.True(Common.IsTaskMatchBitness(new XMLChange { BitnessDependancy = Bitness.Any }));
            // x64 tasks match exactly on a 64-bit operating system, and x32 tasks match only in
            // the opposite case, so exactly one of the two holds.
            Assert.Equal(Environment.Is64BitOperatingSystem, Common.IsTaskMatchBitness(new XMLChange { BitnessDependancy = Bitness.x64 }));
            Assert.NotEqual(Common.IsTaskMatchBitness(new XMLChange { BitnessDependancy = Bitness.x32 }), Common.IsTaskMatchBitness(new XMLChange { BitnessDependancy = Bitness.x64 }));
        }
    }
}
