/*
 * Keeps per-patch status records in PatchStatus.xml under Common.ParentPatchFolder, stored as a
 * serialized List<PatchState>. Saving loads the whole list, updates or appends the entry for one
 * patch id, and then rewrites the entire file. Both reading and writing retry on IOException,
 * waiting 5 seconds between tries, and rethrow on the fifth failed attempt.
 */
using MideVia.Classes.Statics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MideVia.Classes.Objects;
using System.Xml.Serialization;
using System.IO;
using System.Threading;
using System.Security.Permissions;

namespace MideVia.Classes.Core
{
    public class PatchStateCommand
    {
        /// <summary>
        /// Returns an empty list when the file is missing or deserializes to null. On IOException,
        /// attempts 0 to 3 sleep and recurse, and attempt 4 rethrows: at most five reads and 20
        /// seconds of waiting.
        /// </summary>
        public List<PatchState> LoadPatchStatusList(int attempts = 0)
        {
            List<PatchState> patchStatus = null;
            try
            {
                string patchStatusPath = Path.Combine(Common.ParentPatchFolder, "PatchStatus.xml");
                if (File.Exists(patchStatusPath))
                {
                    // FileShare.ReadWrite lets other handles keep the file open for reading or
                    // writing while this read is in progress.
                    using (var fs = new FileStream(patchStatusPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(List<PatchState>));
                        patchStatus = serializer.Deserialize(fs) as List<PatchState>;
                    }
                }
                else
                {
                    patchStatus = new List<PatchState>();
                }
            }
            catch (IOException e)
            {
                if (attempts == 4)
                    throw;

                Common.LogInThread("PatchStatus.xml is currently locked. Trying again in 5 seconds. Message: {0}", e.Message);
                Thread.Sleep(5000);
                attempts++;
                patchStatus = LoadPatchStatusList(attempts);
            }
            if (patchStatus == null)
            {
                patchStatus = new List<PatchState>();
            }
            return patchStatus;
        }

        /// <summary>Saves the patch status</summary>
        public void SavePatchStatus(string patchId, PatchStatus status, int attempts = 0)
        {
            var currentPatchStatusList = LoadPatchStatusList();
            // Patch ids are matched case-insensitively through ToLower, so "AB" and "ab" update
            // the same entry.
            var currentPatchStatus = currentPatchStatusList.Where(state => state.PatchId.ToLower() == patchId.ToLower()).FirstOrDefault();
            if (currentPatchStatus != null)
            {
                currentPatchStatus.Status = status;
            }
            else
            {
                currentPatchStatus = new PatchState();
                currentPatchStatus.PatchId = patchId;
                currentPatchStatus.Status = status;
                currentPatchStatusList.Add(currentPatchStatus);
            }

            try
            {
                var patchStatusPath = Path.Combine(Common.ParentPatchFolder, "PatchStatus.xml");
                // FileMode.Create truncates the file and writes the whole list again.
                using (var fs = new FileStream(patchStatusPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    var serializer = new XmlSerializer(currentPatchStatusList.GetType());
                    serializer.Serialize(fs, currentPatchStatusList);
                }
            }
            catch (System.IO.IOException e)
            {
                if (attempts == 4)
                    throw;

                Common.LogInThread("PatchStatus.xml is currently locked. Trying again in 5 seconds. Message: {0}", e.Message);
                Thread.Sleep(5000);
                attempts++;
                // The retry reloads the list from disk and reapplies the status. Each reload has
                // its own five-attempt retry loop inside LoadPatchStatusList.
                this.SavePatchStatus(patchId, status, attempts);
            }
        }
    }
}
