using System;
using System.Collections.Generic;

namespace Replica
{
	/// <summary>
	/// Represents a replica configuration.
	/// </summary>
	public interface IReplicaConfiguration {
		/// <summary>
		/// Gets the copy types.
		/// </summary>
		/// <value>The copy types.</value>
		IEnumerable<Type> CopyTypes { get; }
		
		/// <summary>
		/// Ignores the properties with name.
		/// </summary>
		/// <param name="propnames">The propnames.</param>
		void IgnorePropertiesWithName(params string[] propnames);
		
		/// <summary>
		/// Ignores the properties decorated with T.
		/// </summary>
		/// <typeparam name="T">The type of the attribute.</typeparam>
		void IgnorePropertiesDecoratedWith<T>()
			where T : System.Attribute;

		/// <summary>
		/// Gets or sets a value indicating whether [make deep copy].
		/// </summary>
		/// <value><c>true</c> if [make deep copy]; otherwise, <c>false</c>.</value>
		bool MakeDeepCopy { get; set; }

        /// <summary>
        /// Don't clone objects of the specified type.
        /// </summary>
        void DontCloneObjectsOfType<T>() where T : class;
	}
}
