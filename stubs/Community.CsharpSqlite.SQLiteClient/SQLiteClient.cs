// Stand-in for the C# SQLite client (Community.CsharpSqlite.SQLiteClient), which no registry
// here serves. It takes that client's connection string and parameter types and hands the
// real work on to Mono.Data.Sqlite, whose classes are sealed and so are wrapped here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using MonoSqlite = Mono.Data.Sqlite;

namespace Community.CsharpSqlite.SQLiteClient
{
    /// <summary>
    /// Each class wraps or stands in for its Mono.Data.Sqlite counterpart and forwards calls to it.
    /// Setting ConnectionString keeps everything after "uri=file:" as the path, so
    /// "Version=3,uri=file:data.db" opens data.db. A command from CreateDbCommand wraps the inner
    /// connection's command and keeps its own parameter list, which it copies into the inner
    /// command before each execute.
    /// </summary>
    public class SqliteConnection : DbConnection
    {
        private readonly MonoSqlite.SqliteConnection inner = new MonoSqlite.SqliteConnection();
        private string connectionString;

        /// <summary>
        /// The form "Version=3,uri=file:PATH".
        /// </summary>
        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                string path = value.Substring(value.IndexOf("uri=file:", StringComparison.OrdinalIgnoreCase) + "uri=file:".Length);
                inner.ConnectionString = new MonoSqlite.SqliteConnectionStringBuilder { DataSource = path, Version = 3 }.ConnectionString;
            }
        }

        public override string Database => inner.Database;
        public override string DataSource => inner.DataSource;
        public override string ServerVersion => inner.ServerVersion;
        public override ConnectionState State => inner.State;
        public override void ChangeDatabase(string databaseName) => inner.ChangeDatabase(databaseName);
        public override void Open() => inner.Open();
        public override void Close() => inner.Close();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => new SqliteCommand(inner.CreateCommand());

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public class SqliteCommand : DbCommand
    {
        private readonly MonoSqlite.SqliteCommand inner;
        private readonly SqliteParameterCollection parameters = new SqliteParameterCollection();

        internal SqliteCommand(MonoSqlite.SqliteCommand inner)
        {
            this.inner = inner;
        }

        public override string CommandText { get => inner.CommandText; set => inner.CommandText = value; }
        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }
        /// <summary>
        /// Unlike the library's command, a connection set here is only stored and never reaches the
        /// wrapped command, which keeps the connection it was created from.
        /// </summary>
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbTransaction DbTransaction { get => inner.Transaction; set => inner.Transaction = (MonoSqlite.SqliteTransaction)value; }
        public override void Cancel() => inner.Cancel();
        public override void Prepare() => inner.Prepare();
        protected override DbParameter CreateDbParameter() => new SqliteParameter();

        public override int ExecuteNonQuery()
        {
            bindParameters();
            return inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            bindParameters();
            return inner.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            bindParameters();
            return inner.ExecuteReader(behavior);
        }

        private void bindParameters()
        {
            inner.Parameters.Clear();
            foreach (DbParameter p in parameters)
            {
                // Only the name and value are passed on, so DbType, Direction and Size set on a
                // parameter have no effect here, unlike the library, which uses them.
                inner.Parameters.Add(new MonoSqlite.SqliteParameter(p.ParameterName, p.Value));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public class SqliteParameter : DbParameter
    {
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() => DbType = DbType.String;
    }

    public class SqliteParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> items = new List<DbParameter>();

        public override int Count => items.Count;
        public override object SyncRoot => items;
        public override int Add(object value)
        {
            items.Add((DbParameter)value);
            return items.Count - 1;
        }
        public override void AddRange(Array values) => items.AddRange(values.Cast<DbParameter>());
        public override void Clear() => items.Clear();
        public override bool Contains(object value) => items.Contains((DbParameter)value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => items.GetEnumerator();
        public override int IndexOf(object value) => items.IndexOf((DbParameter)value);
        public override int IndexOf(string parameterName) => items.FindIndex(p => p.ParameterName == parameterName);
        public override void Insert(int index, object value) => items.Insert(index, (DbParameter)value);
        public override void Remove(object value) => items.Remove((DbParameter)value);
        public override void RemoveAt(int index) => items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => items[index];
        protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => items[index] = value;
        protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = value;
    }
}
