// Stands in for SQLite4Unity3d's SQLiteConnection: sqlite-net-pcl's connection that also reads this namespace's PrimaryKey and AutoIncrement.
using System;
using System.Collections.Generic;
using System.Reflection;
using SQLite;

namespace SQLite4Unity3d
{
    public class SQLiteConnection : SQLite.SQLiteConnection
    {
        private readonly HashSet<TableMapping> mappingsRead = new HashSet<TableMapping>();

        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = true)
            : base(databasePath, (SQLite.SQLiteOpenFlags)openFlags, storeDateTimeAsTicks)
        {
        }

        /// <summary>
        /// Like every member declared new here, this reads this namespace's PrimaryKey and
        /// AutoIncrement only when called through this type; a call through a
        /// SQLite.SQLiteConnection reference, or any method not redeclared here, runs
        /// sqlite-net-pcl alone and sees those keys only if an earlier call here has already marked
        /// the cached mapping.
        /// </summary>
        public new CreateTableResult CreateTable<T>(CreateFlags createFlags = CreateFlags.None)
        {
            ReadKeyAttributes(typeof(T), createFlags);
            return base.CreateTable<T>(createFlags);
        }

        public new int Insert(object obj)
        {
            if (obj != null)
                ReadKeyAttributes(obj.GetType());
            return base.Insert(obj);
        }

        public new int Update(object obj)
        {
            if (obj != null)
                ReadKeyAttributes(obj.GetType());
            return base.Update(obj);
        }

        public new int Delete(object objectToDelete)
        {
            if (objectToDelete != null)
                ReadKeyAttributes(objectToDelete.GetType());
            return base.Delete(objectToDelete);
        }

        public new int DeleteAll<T>()
        {
            ReadKeyAttributes(typeof(T));
            return base.DeleteAll<T>();
        }

        public new int DropTable<T>()
        {
            ReadKeyAttributes(typeof(T));
            return base.DropTable<T>();
        }

        public new TableQuery<T> Table<T>() where T : new()
        {
            ReadKeyAttributes(typeof(T));
            return new TableQuery<T>(this);
        }

        /// <summary>
        /// sqlite-net-pcl knows only its own PrimaryKey and AutoIncrement types. This marks the
        /// columns that carry this namespace's ones on the connection's cached mapping of the type,
        /// before sqlite-net uses it, the way sqlite-net marks its own.
        /// </summary>
        private void ReadKeyAttributes(Type type, CreateFlags createFlags = CreateFlags.None)
        {
            TableMapping map = GetMapping(type, createFlags);
            lock (mappingsRead)
            {
                if (!mappingsRead.Add(map))
                    return;

                TableMapping.Column pk = map.PK;
                TableMapping.Column autoPk = map.HasAutoIncPK ? map.PK : null;
                foreach (TableMapping.Column column in map.Columns)
                {
                    PropertyInfo property = column.PropertyInfo;
                    if (property == null)
                        continue;
                    if (property.IsDefined(typeof(PrimaryKeyAttribute), true))
                    {
                        Set(column, nameof(column.IsPK), true);
                        Set(column, nameof(column.IsNullable), false);
                    }
                    if (property.IsDefined(typeof(AutoIncrementAttribute), true))
                    {
                        bool isGuid = column.ColumnType == typeof(Guid);
                        Set(column, nameof(column.IsAutoGuid), isGuid);
                        Set(column, nameof(column.IsAutoInc), !isGuid);
                    }
                    if (column.IsPK)
                    {
                        pk = column;
                        if (column.IsAutoInc)
                            autoPk = column;
                    }
                }

                Set(map, nameof(map.PK), pk);
                Set(map, nameof(map.HasAutoIncPK), autoPk != null);
                typeof(TableMapping).GetField("_autoPk", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(map, autoPk);
                // Inserts leave the auto-increment column out, so that SQLite numbers it.
                TableMapping.Column[] insertColumns = Array.FindAll(map.Columns, c => !c.IsAutoInc);
                typeof(TableMapping).GetField("_insertColumns", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(map, insertColumns);
                typeof(TableMapping).GetField("_insertOrReplaceColumns", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(map, map.Columns);
                Set(map, nameof(map.GetByPrimaryKeySql), pk != null
                    ? string.Format("select * from \"{0}\" where \"{1}\" = ?", map.TableName, pk.Name)
                    : string.Format("select * from \"{0}\" limit 1", map.TableName));
            }
        }

        private static void Set(object target, string property, object value) =>
            target.GetType().GetProperty(property).SetValue(target, value);
    }
}
