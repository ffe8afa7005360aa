using System;

namespace Replica {
    /// <summary>
    /// Handles one property. Copy reads it from instance and writes it to target, and the
    /// duplicator lets nested values reuse the same copy settings.
    /// </summary>
    interface IPropertyDuplicator {

        /// <summary>
        /// Copies the property.
        /// </summary>
        /// <param name="instance">The source object.</param>
        /// <param name="target">The target object.</param>
        /// <param name="duplicator">The orchestrating duplicator. Can be used for copying child properties with the proper context i.e. when copying collections.</param>
        void Copy(object instance, object target, Duplicator duplicator);

        /// <summary>
        /// Determines whether the property is decorated with an attribute of the specified type.
        /// </summary>
        /// <param name="attributeType">The type of the attribute.</param>
        /// <returns>
        ///   <c>true</c> if the property is decorated with an attribute of the specified type; otherwise, <c>false</c>.
        /// </returns>
        bool IsDecoratedWithAttribute(Type attributeType);
        string Name { get; }
    }
}
