using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Replica
{
    /// <summary>
    /// Makes deep copies: every public read/write property that is not marked XmlIgnore is copied,
    /// lists, arrays and nested objects included; strings and values are shared.
    /// </summary>
    public class Duplicator
    {
        /// <summary>
        /// Copies the specified source.
        /// </summary>
        /// <param name="source">The source object.</param>
        /// <returns>A copy that shares no object with the source.</returns>
        public object Copy(object source)
        {
            if (source == null || source is string || source.GetType().IsValueType)
            {
                return source;
            }

            Type type = source.GetType();
            if (source is Array)
            {
                Array array = (Array)((Array)source).Clone();
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(Copy(array.GetValue(i)), i);
                }
                return array;
            }

            object target = Activator.CreateInstance(type);
            if (source is IList)
            {
                foreach (object item in (IList)source)
                {
                    ((IList)target).Add(Copy(item));
                }
                return target;
            }

            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(property => property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0 && !property.IsDefined(typeof(XmlIgnoreAttribute), true)))
            {
                property.SetValue(target, Copy(property.GetValue(source, null)), null);
            }
            return target;
        }
    }
}
