using System.Collections.Generic;
using System.Linq;
using MideVia.Classes.Statics;

namespace MideVia.Classes.Objects
{
    public class ConditionalPlugin
    {
        /// <summary>
        /// A new plug-in takes the next ID after those defined so far; 0 stands for "New".
        /// </summary>
        public ConditionalPlugin()
        {
            ID = Common.ConditionalPlugins.Select(plugin => plugin.ID).DefaultIfEmpty(0).Max() + 1;
        }

        public int ID { get; set; }
        public string FilePath { get; set; }
        public string Paramaters { get; set; }
        public bool ExpectedResult { get; set; }
        public List<string> ReferenceList { get; set; } = new List<string>();

        public override string ToString()
        {
            return string.Format("{0} {1} is {2}", FilePath, Paramaters, ExpectedResult);
        }
    }
}
