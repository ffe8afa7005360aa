/*
 * Describes one registry task: the action, key path, value name, data and value kind.
 */
using System.Xml.Serialization;
using Microsoft.Win32;

namespace MideVia.Classes.Objects
{
    /// <summary>
    /// Lets XmlSerializer write the object-typed ValueData when it holds a string array.
    /// </summary>
    [XmlInclude(typeof(string[]))]
    public class RegistryChange : Task
    {
        public RegistryAction Action { get; set; }
        public string KeyPath { get; set; }
        public string ValueName { get; set; }
        public object ValueData { get; set; }
        public RegistryValueKind RegistryValueKind { get; set; }

        public override string ReadableDetail
        {
            get { return string.Format("Registry action: {0} {1} {2} = {3}. ", Action, KeyPath, ValueName, ValueData); }
        }
    }
}
