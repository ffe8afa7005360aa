/*
 * Describes an XML task: its file, the XPath to change, text and value. Its detail names type,
 * file and XPath.
 */
namespace MideVia.Classes.Objects
{
    public class XMLChange : Task
    {
        public XMLChangeType Type { get; set; }
        public string XMLPath { get; set; }
        public string XPath { get; set; }
        public string Text { get; set; }
        public string Value { get; set; }

        public override string ReadableDetail
        {
            get { return string.Format("XML action: {0} {1} at {2}. ", Type, XMLPath, XPath); }
        }
    }
}
