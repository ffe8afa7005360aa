using System;

namespace MideVia.Classes.Objects
{
    public class PatchRelease
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Build { get; set; }
        public DateTime Date { get; set; }
        public PatchSeverity Severity { get; set; }
        public string ReadMe { get; set; }
        public string Url { get; set; }
    }
}
