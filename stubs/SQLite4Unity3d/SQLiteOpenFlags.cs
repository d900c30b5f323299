// Stands in for SQLite4Unity3d's SQLiteOpenFlags: the same values as sqlite-net-pcl's flags.
using System;

namespace SQLite4Unity3d
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = SQLite.SQLiteOpenFlags.ReadOnly,
        ReadWrite = SQLite.SQLiteOpenFlags.ReadWrite,
        Create = SQLite.SQLiteOpenFlags.Create,
        NoMutex = SQLite.SQLiteOpenFlags.NoMutex,
        FullMutex = SQLite.SQLiteOpenFlags.FullMutex,
        SharedCache = SQLite.SQLiteOpenFlags.SharedCache,
        PrivateCache = SQLite.SQLiteOpenFlags.PrivateCache,
        ProtectionComplete = SQLite.SQLiteOpenFlags.ProtectionComplete,
        ProtectionCompleteUnlessOpen = SQLite.SQLiteOpenFlags.ProtectionCompleteUnlessOpen,
        ProtectionCompleteUntilFirstUserAuthentication = SQLite.SQLiteOpenFlags.ProtectionCompleteUntilFirstUserAuthentication,
        ProtectionNone = SQLite.SQLiteOpenFlags.ProtectionNone,
    }
}
