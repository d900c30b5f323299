// Stands in for SQLite4Unity3d's TableQuery<T>: sqlite-net-pcl's query over one table.

namespace SQLite4Unity3d
{
    public class TableQuery<T> : SQLite.TableQuery<T>
    {
        public TableQuery(SQLite.SQLiteConnection connection) : base(connection)
        {
        }
    }
}
