/*
 * Exposes a sequence of property duplicators, each copying one named property.
 */
using System.Collections.Generic;

namespace Replica {
    interface IDuplicatorMetadata {
        IEnumerable<IPropertyDuplicator> PropertyDuplicators { get; }
    }
}
