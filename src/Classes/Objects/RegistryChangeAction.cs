/*
 * Records a registry change: key, value, data and kind before and after, plus a backed-up key
 * path.
 */
using System.Xml.Serialization;
using Microsoft.Win32;

namespace MideVia.Classes.Objects
{
    /// <summary>
    /// Lets the object-typed data properties be serialized when they hold string arrays.
    /// </summary>
    [XmlInclude(typeof(string[]))]
    public class RegistryChangeAction
    {
        public RegistryAction Action { get; set; }
        public string BackedUpKeyPath { get; set; }
        public string PreviousKeyPath { get; set; }
        public string PreviousValueName { get; set; }
        public object PreviousValueData { get; set; }
        public RegistryValueKind PreviousRegistryValueKind { get; set; }
        public string NewKeyPath { get; set; }
        public string NewValueName { get; set; }
        public object NewValueData { get; set; }
        public RegistryValueKind NewRegistryValueKind { get; set; }
    }
}
