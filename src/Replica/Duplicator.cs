using System;
using System.Collections;
using System.Collections.Generic;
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
            return Copy(source, new List<KeyValuePair<object, object>>());
        }

        private object Copy(object source, List<KeyValuePair<object, object>> copies)
        {
            if (source == null || source is string || source.GetType().IsValueType)
            {
                return source;
            }

            // An object met again (such as a child's reference back to its parent) gets its one copy
            KeyValuePair<object, object> copied = copies.FirstOrDefault(pair => ReferenceEquals(pair.Key, source));
            if (copied.Key != null)
            {
                return copied.Value;
            }

            Type type = source.GetType();
            if (source is Array)
            {
                Array array = (Array)((Array)source).Clone();
                copies.Add(new KeyValuePair<object, object>(source, array));
                int[] index = new int[array.Rank];
                for (int i = 0; i < array.Length; i++)
                {
                    for (int dimension = array.Rank - 1, rest = i; dimension >= 0; rest /= array.GetLength(dimension), dimension--)
                    {
                        index[dimension] = array.GetLowerBound(dimension) + rest % array.GetLength(dimension);
                    }
                    array.SetValue(Copy(array.GetValue(index), copies), index);
                }
                return array;
            }

            object target = Activator.CreateInstance(type);
            copies.Add(new KeyValuePair<object, object>(source, target));
            if (source is IList)
            {
                foreach (object item in (IList)source)
                {
                    ((IList)target).Add(Copy(item, copies));
                }
                return target;
            }

            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(property => property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0 && !property.IsDefined(typeof(XmlIgnoreAttribute), true)))
            {
                property.SetValue(target, Copy(property.GetValue(source, null), copies), null);
            }
            return target;
        }
    }
}
