// Stands in for SQLite4Unity3d's mapping attributes; Index and Ignore are sqlite-net-pcl's own kinds, PrimaryKey and AutoIncrement are read by SQLiteConnection.
using System;

namespace SQLite4Unity3d
{
    /// <summary>Makes the property the table's primary key.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>Lets SQLite number the primary key on insert; the new number is written back.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }

    /// <summary>Indexes the column; columns that share a name form one index, in order.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class IndexAttribute : SQLite.IndexedAttribute
    {
        public IndexAttribute()
        {
        }

        public IndexAttribute(string name, int order) : base(name, order)
        {
        }
    }

    /// <summary>Leaves the property out of the table.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : SQLite.IgnoreAttribute
    {
    }
}
