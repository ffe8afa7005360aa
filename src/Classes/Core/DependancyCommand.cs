/*
 * Checks that every patch ID in Common.Patch.Dependancies has a status entry marked Installed,
 * comparing IDs without regard to case. Each missing ID is logged, and once all have been checked,
 * a single exception stops the caller if any was missing. An empty dependency list passes and logs
 * that there are none.
 */
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MideVia.Classes.Core
{
    public class DependancyCommand
    {
        public void DependancyCheck()
        {
            bool dependancyResult = true;
            foreach (string dependancyID in Common.Patch.Dependancies)
            {
                // The status list is loaded again on every pass of the loop, each time with
                // argument 0.
                List<PatchState> patchStatusList = Common.PatchStateCommand.LoadPatchStatusList(0);

                // For example, dependency "ABC" matches an entry with PatchId "abc" only if that
                // entry's Status is Installed; an entry with any other status does not count.
                bool dependancyPatchFound = patchStatusList.Where(patchStatus => patchStatus.Status == PatchStatus.Installed && 
                    patchStatus.PatchId.ToLowerInvariant() == dependancyID.ToLowerInvariant()).Count() > 0;
                if (dependancyPatchFound == false)
                {
                    Common.LogInThread("Dependancy patch {0} is not installed", dependancyID);
                    dependancyResult = false;
                }
            }

            if (dependancyResult == false)
            {
                // Thrown after the loop, so every missing dependency has already been logged.
                throw new Exception("Dependancy patch not installed");
            }
            else
            {
                if (Common.Patch.Dependancies.Count == 0)
                {
                    Common.LogInThread("No patch dependancies");
                }
                else
                {
                    Common.LogInThread("All patch dependancies found");
                }
            }
        }

    }
}
