/*
 * Applies one described edit to an XML file under the root folder. It loads the file, selects
 * elements by XPath and applies the chosen edit type to each match. It then backs up the untouched
 * on-disk file, once per path across the recorded executions, and overwrites the file with the
 * edited document. A missing file is only logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Xml.XPath;
using MideVia.Classes.Statics;
using MideVia.Classes.Objects;

namespace MideVia.Classes.Core
{
    public class XMLCommand
    {
        public void XMLChangePatch(XMLChange xmlChange)
        {
            Common.LogInThread("XML Action Started");
            Common.LogInThread("Type: {0}", xmlChange.Type);
            Common.LogInThread("XMLPath: {0}", xmlChange.XMLPath);
            Common.LogInThread("XPath: {0}", xmlChange.XPath);
            Common.LogInThread("Text: {0}", xmlChange.Text);
            Common.LogInThread("Value: {0}", xmlChange.Value);
            Common.LogInThread("BitnessDependancy: {0}", xmlChange.BitnessDependancy);

            // Path.Combine returns XMLPath unchanged when it is already absolute, so the root
            // folder is ignored in that case.
            string xmlPath = Path.Combine(Common.RootFolder, xmlChange.XMLPath);
            if (File.Exists(xmlPath))
            {
                XDocument xDocument = XDocument.Load(xmlPath);
                // ToList fixes the match set before any edit, so removing or renaming elements
                // inside the loops cannot disturb the XPath enumeration. With no matches nothing
                // is edited, but the file is still backed up and re-saved.
                List<XElement> elementSelected = xDocument.XPathSelectElements(xmlChange.XPath).ToList();

                // None, or any other unlisted type, makes no change, yet the backup and save below
                // still run.
                switch (xmlChange.Type)
                {
                    case XMLChangeType.NodeAdd:
                        foreach (var element in elementSelected)
                        {
                            // A new element is built for each match, named by Text with Value as
                            // its text content, so three matches get three separate children.
                            XElement newElement = new XElement(xmlChange.Text, xmlChange.Value);
                            element.Add(newElement);
                            Common.LogInThread("Node Added");
                        }
                        break;
                    case XMLChangeType.NodeRename:
                        foreach (var element in elementSelected)
                        {
                            element.Name = xmlChange.Text;
                            Common.LogInThread("Node Renamed");
                        }
                        break;
                    case XMLChangeType.NodeChangeValue:
                        foreach (var element in elementSelected)
                        {
                            element.Value = xmlChange.Value;
                            Common.LogInThread("Node Value Changed");
                        }
                        break;
                    case XMLChangeType.NodeRemove:
                        foreach (var element in elementSelected)
                        {
                            element.Remove();
                            Common.LogInThread("Node Removed");
                        }
                        break;
                    case XMLChangeType.AttributeAdd:
                        foreach (var element in elementSelected)
                        {
                            // XElement.Add throws if the element already has an attribute with the
                            // name in Text.
                            XAttribute newAttribute = new XAttribute(xmlChange.Text, xmlChange.Value);
                            element.Add(newAttribute);
                            Common.LogInThread("Attribute Added");
                        }
                        break;
                    case XMLChangeType.AttributeRename:
                        foreach (var element in elementSelected)
                        {
                            // Text holds the existing attribute name and Value the new one.
                            // Elements lacking the attribute are skipped. Because the copy is
                            // added before the original is removed, the renamed attribute moves to
                            // the end of the attribute list.
                            XAttribute oldAttribute = element.Attribute(xmlChange.Text);
                            if (oldAttribute == null)
                            {
                                continue;
                            }
                            XAttribute newAttribute = new XAttribute(xmlChange.Value, oldAttribute.Value);
                            element.Add(newAttribute);
                            oldAttribute.Remove();
                            Common.LogInThread("Attribute Renamed");
                        }
                        break;
                    case XMLChangeType.AttributeChangeValue:
                        foreach (var element in elementSelected)
                        {
                            XAttribute attribute = element.Attribute(xmlChange.Text);
                            if (attribute == null)
                            {
                                continue;
                            }
                            attribute.Value = xmlChange.Value;
                            Common.LogInThread("Attribute Value Changed");
                        }
                        break;
                    case XMLChangeType.AttributeRemove:
                        foreach (var element in elementSelected)
                        {
                            XAttribute attribute = element.Attribute(xmlChange.Text);
                            if (attribute == null)
                            {
                                continue;
                            }
                            attribute.Remove();
                            Common.LogInThread("Attribute Removed");
                        }
                        break;
                    case XMLChangeType.AddFreeText:
                        foreach (var element in elementSelected)
                        {
                            // Value is wrapped in a throwaway root so that a fragment with several
                            // top-level elements parses. It is parsed again for each match, so
                            // every match receives its own nodes. Only the root's child elements
                            // are moved, so top-level text or comments in the fragment are
                            // dropped. A malformed fragment throws from Parse.
                            XDocument fileToAdd = XDocument.Parse(string.Format("<PatchExcuterRoot>{0}</PatchExcuterRoot>", xmlChange.Value));

                            foreach (var add in fileToAdd.Root.Elements())
                            {
                                element.Add(add);
                            }
                            Common.LogInThread("Free Text Added");
                        }
                        break;
                }

                // Finds an earlier execution that already backed up this same path. For executions
                // of that type, the Action is expected to be a BackupFileAction.
                var checkForBackupAlready = from patchExecution in Common.PatchExecutions
                                            where patchExecution.Type == ExecutionType.BackedUpAndCopiedExistingFile &&
                                            ((BackupFileAction)patchExecution.Action).OriginalFilePath == xmlPath
                                            select patchExecution;

                if (checkForBackupAlready.Count() == 0)
                {
                    // For example, a settings.xml file becomes settings.xml.bak in the patch
                    // folder. The name is then passed through FilePatchHandleSameFilename before
                    // copying.
                    string backupFilePath = Path.Combine(Common.PatchFolderPath, string.Format("{0}.bak", Path.GetFileName(xmlPath)));
                    backupFilePath = Common.FileCore.FilePatchHandleSameFilename(backupFilePath, false);
                    // The copy runs before the save below, so the backup holds the file as it was
                    // before this change.
                    Common.FileIO.CopyFile(xmlPath, backupFilePath, false, 0);
                    // Recording the backup lets later changes to the same file take the
                    // already-backed-up branch, so the first original is kept.
                    Common.BackupExecutionCommand.AddBackupExecution(backupFilePath, xmlPath);
                    Common.LogInThread("Original xml file backed up.");
                }
                else
                {
                    Common.LogInThread("Original xml file already backed up.");
                }

                // FileMode.Create truncates the existing file, so a shorter document leaves no
                // stale trailing bytes.
                using (FileStream fileStream = new FileStream(xmlPath, FileMode.Create))
                {
                    xDocument.Save(fileStream);
                    Common.LogInThread("XML Document saved");
                }
            }
            else
            {
                Common.LogInThread("The xml file does not exist. Skipping...");
            }

            Common.LogInThread("XML Action Complete");
        }
    }
}
