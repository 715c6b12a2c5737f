// Stand-in for SQLiteNetExtensions (not served): the relationship attributes the HuntTag models use.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Which operations follow a relationship when a *WithChildren call runs with recursive: true.
    /// </summary>
    [Flags]
    public enum CascadeOperation
    {
        CascadeRead = 1,
        CascadeInsert = 2
    }

    /// <summary>
    /// Marks a navigation property. It derives from sqlite-net's Ignore, so the property gets no
    /// column of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    /// <summary>
    /// A list of the rows of another table whose [ForeignKey] property holds this row's key.
    /// </summary>
    public class OneToManyAttribute : RelationshipAttribute
    {
    }

    /// <summary>
    /// The row of another table whose key is held by this class's [ForeignKey] property for it.
    /// </summary>
    public class ManyToOneAttribute : RelationshipAttribute
    {
    }

    /// <summary>
    /// Marks the column that holds the key of a row of <see cref="ForeignType"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }
}
