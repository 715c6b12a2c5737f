// Stand-in for SQLiteNetExtensions.Async (not served): finds the relationship and foreign key properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensionsAsync.Extensions
{
    internal static class Relationships
    {
        public static IEnumerable<(PropertyInfo Property, RelationshipAttribute Attribute)> Of(Type type)
        {
            return type.GetProperties()
                .Select(p => (p, p.GetCustomAttribute<RelationshipAttribute>(true)))
                .Where(r => r.Item2 != null);
        }

        /// <summary>
        /// The property of <paramref name="type"/> marked [ForeignKey(typeof(target))].
        /// </summary>
        public static PropertyInfo ForeignKey(Type type, Type target)
        {
            var property = type.GetProperties()
                .FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == target);
            if (property == null)
            {
                throw new InvalidOperationException($"{type.Name} has no property marked [ForeignKey(typeof({target.Name}))].");
            }

            return property;
        }

        /// <summary>
        /// The row type of a one-to-many list property (List&lt;T&gt;).
        /// </summary>
        public static Type ElementType(PropertyInfo property)
        {
            return property.PropertyType.GetGenericArguments()[0];
        }

        public static bool Cascades(RelationshipAttribute attribute, CascadeOperation operation, bool recursive)
        {
            return recursive && (attribute.CascadeOperations & operation) == operation;
        }
    }
}
