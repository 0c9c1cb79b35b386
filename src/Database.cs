/*
 * Owns the local SQLite file at Settings.LocalDatabase. The static constructor creates the BCRECS
 * table before the first member call returns, so an empty Setup call is enough to force it. Each
 * GetConnection call opens a new connection, which the caller must dispose.
 */
using System.Data.Common;
using Community.CsharpSqlite.SQLiteClient;

namespace SeldaTia
{
    public static class Database
    {
        static Database()
        {
            using (DbConnection conn = GetConnection())
            using (DbCommand command = conn.CreateCommand())
            {
                // One row per exported record, keyed by table name plus padded record number,
                // holding its last hash and change time.
                command.CommandText = "CREATE TABLE IF NOT EXISTS BCRECS(id varchar(50) primary key, BCTABLE varchar(20), RECNO integer, HASH varchar(30) null, LastModified DATETIME)";
                command.ExecuteNonQuery();
                conn.Close();
            }
        }
        public static void Setup()
        {
        }
        public static SqliteConnection GetConnection()
        {
            var conn = new SqliteConnection()
            {
                ConnectionString = string.Format("Version=3,uri=file:{0}", Settings.LocalDatabase)
            };
            conn.Open();
            return conn;
        }
    }
}
