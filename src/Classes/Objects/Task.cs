/*
 * Base of the patch tasks. It holds the bitness a task is for, the priority that orders
 * Patch.Tasks, and its conditional plug-ins. ReadableDetail falls back to ToString.
 */
using System.Collections.Generic;

namespace MideVia.Classes.Objects
{
    public abstract class Task
    {
        public Bitness BitnessDependancy { get; set; }
        public int Priority { get; set; }
        public List<ConditionalPlugin> ConditionalPlugins { get; set; } = new List<ConditionalPlugin>();

        public virtual string ReadableDetail
        {
            get { return ToString(); }
        }
    }
}
