/*
 * Keeps a SQLite database file under the app's persistent data path as a game module. The
 * constructor creates the file if it is missing, opens one connection that every method shares,
 * and makes sure the two key-value tables exist. Generic passthroughs let callers create, query,
 * insert, update, delete and drop rows of their own types, and the setting helpers store loose int
 * and float values by string key. Insert, Update, Delete and the setting setters raise
 * DataChanged; DeleteAll and the drop methods do not. Dispose closes the connection, and nothing
 * here reopens it.
 */
using SQLite4Unity3d;
using System;
using UnityEngine;
using System.IO;

namespace Rebellion
{
    // 整数
    class KeyIntRecord
    {
        /// <summary>
        /// Row shape for an integer setting. Key is not unique: SetIntSetting appends a new row on
        /// every call.
        /// </summary>
        public string Key { get; set; }
        public int IntValue { get; set; }
    }
    // 浮点
    class KeyFloatRecord
    {
        public string Key { get; set; }
        public float FloatValue { get; set; }
    }

    public class LocalDatabase : GameModule, IDisposable
    {
        /// <summary>
        /// The single connection opened in the constructor and used by every method. The FullMutex
        /// flag lets it be shared across threads.
        /// </summary>
        private SQLiteConnection connection;

        /// <summary>
        /// Raised after writes that notify. Dispose clears it.
        /// </summary>
        public event Action DataChanged;        // 数据更新事件

        public LocalDatabase(string fileName)
        {
            var filePath = string.Format("{0}/{1}", UnityEngine.Application.persistentDataPath, fileName);
            // An empty file is created when absent. Dispose closes the stream File.Create returns,
            // so that handle is not still open when SQLite opens the same path.
            if (!File.Exists(filePath))
            {
                Debug.Log("Database not in Persistent path");

                File.Create(filePath).Dispose();

                Debug.Log("Database written");
            }

            string dbPath = filePath;
            connection = new SQLiteConnection(dbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, false);
            Debug.Log("Final PATH: " + dbPath);


            // Runs on every construction, so the setting methods can assume both tables exist.
            CreateTables();       // 生成数据表
        }

        /// <summary>
        /// 生成数据表
        /// </summary>
        private void CreateTables()
        {
            // 整数
            connection.CreateTable<KeyIntRecord>();
            // 浮点
            connection.CreateTable<KeyFloatRecord>();
        }

        public void CreateTable<T>() => 
            connection.CreateTable<T>();

        /// <summary>
        /// 增加数据
        /// </summary>
        /// <param name="obj">类对象</param>
        /// <param name="notify">是否发送数据更新信号</param>
        public void Insert(object obj, bool notify = true)
        {
            connection.Insert(obj);
            // Passing false for notify skips the event. Handlers run synchronously on the calling
            // thread after the row is written.
            if (notify && DataChanged != null)
                DataChanged();
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="obj">类对象</param>
        public void Update(object obj, bool notify = true)
        {
            connection.Update(obj);
            if (notify && DataChanged != null)
                DataChanged();
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="obj"></param>
        public void Delete(object obj)
        {
            connection.Delete(obj);

            // Delete has no notify flag, so it raises the event whenever a handler is attached.
            DataChanged?.Invoke();
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        public TableQuery<T> GetTable<T>() where T : new() => 
            connection.Table<T>();

        /// <summary>
		/// 清理表中的所有行
		/// </summary>
        public void DeleteAll<T>() =>
            connection.DeleteAll<T>();

        #region 特定数据开放接口
        // 方便哪些没有类的地方存储小块信息
        /// <summary>
        /// 存储数据(整数)
        /// </summary>
        public void SetIntSetting(string key, int value, bool notify = true)
        {
            // Each call appends a new row instead of updating. Setting k to 1 and then to 5 leaves
            // two rows for k, and GetIntSetting returns 5.
            connection.Insert(new KeyIntRecord() { Key = key, IntValue = value });
            if (notify && DataChanged != null)
                DataChanged();
        }

        /// <summary>
        /// The value last stored for key, or defaultValue when none was.
        /// </summary>
        public int GetIntSetting(string key, int defaultValue)
        {
            // ORDER BY rowid DESC LIMIT 1 picks the most recently inserted row for the key. When
            // there is no row, defaultValue is returned.
            var rows = connection.Query<KeyIntRecord>("SELECT * FROM KeyIntRecord WHERE Key = ? ORDER BY rowid DESC LIMIT 1", key);
            return rows.Count > 0 ? rows[0].IntValue : defaultValue;
        }

        /// <summary>
        /// Whether an int or float value was ever stored for key.
        /// </summary>
        public bool HasSetting(string key)
        {
            // Counts rows in both tables. A key stored only as a float therefore also reports
            // true.
            return connection.ExecuteScalar<int>("SELECT COUNT(*) FROM KeyIntRecord WHERE Key = ?", key) > 0
                || connection.ExecuteScalar<int>("SELECT COUNT(*) FROM KeyFloatRecord WHERE Key = ?", key) > 0;
        }

        public void SetFloatSetting(string key, float value, bool notify = true)
        {
            connection.Insert(new KeyFloatRecord() { Key = key, FloatValue = value });
            if (notify && DataChanged != null)
                DataChanged();
        }

        #endregion

        /// <summary>
		/// 清理所有的表
		/// </summary>
        public void DropTables()
        {
            // Neither drop raises DataChanged, and CreateTables is not run again afterwards.
            connection.DropTable<KeyIntRecord>();
            connection.DropTable<KeyFloatRecord>();
        }
    
        /// <summary>
        /// 清理表
        /// </summary>
        public void DropTable<T>() =>
            connection.DropTable<T>();

#region IDispose
        public void Dispose()
        {
            Dispose3(true);
            // The finalizer is suppressed because the connection has already been closed.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose3(bool disposing)
        {
            if (disposing)
            {
                connection.Dispose();
                // Removing all handlers releases the references to subscribers.
                DataChanged = null;
            }
        }

        ~LocalDatabase()
        {
            // Passing false leaves the connection and the event alone during finalization, since
            // Dispose3 only touches them when disposing is true.
            Dispose3(false);
        }
#endregion
    }
}
