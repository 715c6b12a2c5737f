// Stand-in for SQLiteNetExtensions.Async (not served): writes rows together with their related rows.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class WriteOperations
    {
        /// <summary>
        /// Updates the row and the foreign keys of its relationships; related rows are not written.
        /// </summary>
        public static async Task UpdateWithChildrenAsync(this SQLiteAsyncConnection connection, object element)
        {
            await SetForeignKeysAsync(connection, element);
            await connection.UpdateAsync(element);
            await WriteChildrenAsync(connection, element, false, new HashSet<object>(ReferenceEqualityComparer.Instance) { element });
        }

        /// <summary>
        /// Inserts or replaces the row and sets the foreign keys of its relationships. With
        /// recursive: true the related rows of relationships that cascade inserts are inserted or
        /// replaced too, each object once.
        /// </summary>
        public static Task InsertOrReplaceWithChildrenAsync(this SQLiteAsyncConnection connection, object element,
            bool recursive = false)
        {
            return InsertOrReplaceAsync(connection, element, recursive, new HashSet<object>(ReferenceEqualityComparer.Instance));
        }

        public static async Task InsertOrReplaceAllWithChildrenAsync(this SQLiteAsyncConnection connection,
            IEnumerable elements, bool recursive = false)
        {
            var written = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (var element in elements)
            {
                await InsertOrReplaceAsync(connection, element, recursive, written);
            }
        }

        private static async Task InsertOrReplaceAsync(SQLiteAsyncConnection connection, object element, bool recursive,
            HashSet<object> written)
        {
            // An object met again through a back reference is already being written.
            if (element == null || !written.Add(element))
            {
                return;
            }

            // The rows this one points at come first, so their keys are known.
            foreach (var (property, attribute) in Relationships.Of(element.GetType()).Where(r => r.Attribute is ManyToOneAttribute))
            {
                if (Relationships.Cascades(attribute, CascadeOperation.CascadeInsert, recursive))
                {
                    await InsertOrReplaceAsync(connection, property.GetValue(element), recursive, written);
                }
            }

            await SetForeignKeysAsync(connection, element);
            await connection.InsertOrReplaceAsync(element);
            await WriteChildrenAsync(connection, element, recursive, written);
        }

        /// <summary>
        /// Copies the key of each many-to-one object into its foreign key. A null object leaves
        /// the foreign key as it is.
        /// </summary>
        private static async Task SetForeignKeysAsync(SQLiteAsyncConnection connection, object element)
        {
            foreach (var (property, attribute) in Relationships.Of(element.GetType()).Where(r => r.Attribute is ManyToOneAttribute))
            {
                var related = property.GetValue(element);
                if (related != null)
                {
                    var relatedMapping = await connection.GetMappingAsync(related.GetType());
                    Relationships.ForeignKey(element.GetType(), property.PropertyType).SetValue(element, relatedMapping.PK.GetValue(related));
                }
            }
        }

        /// <summary>
        /// Puts the element's key in the foreign key of each one-to-many child, then writes the
        /// child (cascaded insert) or only its foreign key column.
        /// </summary>
        private static async Task WriteChildrenAsync(SQLiteAsyncConnection connection, object element, bool recursive,
            HashSet<object> written)
        {
            var key = (await connection.GetMappingAsync(element.GetType())).PK.GetValue(element);

            foreach (var (property, attribute) in Relationships.Of(element.GetType()).Where(r => r.Attribute is OneToManyAttribute))
            {
                if (!(property.GetValue(element) is IEnumerable children))
                {
                    continue;
                }

                var childType = Relationships.ElementType(property);
                var childMapping = await connection.GetMappingAsync(childType);
                var foreignKey = Relationships.ForeignKey(childType, element.GetType());
                var column = childMapping.FindColumnWithPropertyName(foreignKey.Name);

                foreach (var child in children)
                {
                    foreignKey.SetValue(child, key);
                    if (Relationships.Cascades(attribute, CascadeOperation.CascadeInsert, recursive))
                    {
                        await InsertOrReplaceAsync(connection, child, recursive, written);
                    }
                    else
                    {
                        await connection.ExecuteAsync(
                            $"update \"{childMapping.TableName}\" set \"{column.Name}\" = ? where \"{childMapping.PK.Name}\" = ?",
                            key, childMapping.PK.GetValue(child));
                    }
                }
            }
        }
    }
}
