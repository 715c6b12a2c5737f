// Stand-in for SQLiteNetExtensions.Async (not served): reads rows together with their related rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class ReadOperations
    {
        public static async Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection connection,
            Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
        {
            var rows = filter == null
                ? await connection.Table<T>().ToListAsync()
                : await connection.Table<T>().Where(filter).ToListAsync();

            var reader = new GraphReader(connection, recursive);
            var result = new List<T>();
            foreach (var row in rows)
            {
                result.Add((T)await reader.AddAsync(row, true));
            }

            return result;
        }

        /// <summary>
        /// Null (default) when there is no row with that key.
        /// </summary>
        public static async Task<T> FindWithChildrenAsync<T>(this SQLiteAsyncConnection connection, object pk,
            bool recursive = false) where T : new()
        {
            var row = await connection.FindAsync<T>(pk);
            if (row == null)
            {
                return default;
            }

            return (T)await new GraphReader(connection, recursive).AddAsync(row, true);
        }

        /// <summary>
        /// Throws (sqlite-net's Get) when there is no row with that key.
        /// </summary>
        public static async Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection connection, object pk,
            bool recursive = false) where T : new()
        {
            var row = await connection.GetAsync<T>(pk);
            return (T)await new GraphReader(connection, recursive).AddAsync(row, true);
        }

        /// <summary>
        /// Loads one object graph. Each row is kept once by table and key, so a row met again (a
        /// back reference such as Tag.Customer, or Customer.ParentCustomer of a dependent) is the
        /// same instance, and a row's relationships are loaded at most once: cycles end there.
        /// </summary>
        private class GraphReader
        {
            private readonly SQLiteAsyncConnection _connection;
            private readonly bool _recursive;
            private readonly Dictionary<(Type, object), object> _loaded = new Dictionary<(Type, object), object>();
            private readonly HashSet<object> _expanded = new HashSet<object>(ReferenceEqualityComparer.Instance);

            public GraphReader(SQLiteAsyncConnection connection, bool recursive)
            {
                _connection = connection;
                _recursive = recursive;
            }

            /// <summary>
            /// Returns the instance kept for this row; when <paramref name="expand"/> is true its
            /// relationships are loaded too.
            /// </summary>
            public async Task<object> AddAsync(object row, bool expand)
            {
                var mapping = await _connection.GetMappingAsync(row.GetType());
                var key = (row.GetType(), mapping.PK.GetValue(row));
                if (_loaded.TryGetValue(key, out var known))
                {
                    row = known;
                }
                else
                {
                    _loaded.Add(key, row);
                }

                if (expand && _expanded.Add(row))
                {
                    await LoadRelationshipsAsync(row, mapping);
                }

                return row;
            }

            /// <summary>
            /// One level is always loaded; the related rows' own relationships only when the call is
            /// recursive and the relationship cascades reads.
            /// </summary>
            private async Task LoadRelationshipsAsync(object owner, TableMapping ownerMapping)
            {
                foreach (var (property, attribute) in Relationships.Of(owner.GetType()))
                {
                    var expand = Relationships.Cascades(attribute, CascadeOperation.CascadeRead, _recursive);

                    if (attribute is OneToManyAttribute)
                    {
                        // The child rows whose foreign key holds the owner's key.
                        var childType = Relationships.ElementType(property);
                        var childMapping = await _connection.GetMappingAsync(childType);
                        var foreignKey = childMapping.FindColumnWithPropertyName(Relationships.ForeignKey(childType, owner.GetType()).Name);
                        var rows = await _connection.QueryAsync(childMapping,
                            $"select * from \"{childMapping.TableName}\" where \"{foreignKey.Name}\" = ?",
                            ownerMapping.PK.GetValue(owner));

                        var children = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(childType));
                        foreach (var row in rows)
                        {
                            children.Add(await AddAsync(row, expand));
                        }

                        property.SetValue(owner, children);
                    }
                    else if (attribute is ManyToOneAttribute)
                    {
                        // The row whose key the owner's foreign key holds.
                        var relatedType = property.PropertyType;
                        var key = Relationships.ForeignKey(owner.GetType(), relatedType).GetValue(owner);
                        object related = null;
                        if (key != null)
                        {
                            if (!_loaded.TryGetValue((relatedType, key), out related))
                            {
                                related = await _connection.FindAsync(key, await _connection.GetMappingAsync(relatedType));
                            }

                            if (related != null)
                            {
                                related = await AddAsync(related, expand);
                            }
                        }

                        property.SetValue(owner, related);
                    }
                }
            }
        }
    }
}
