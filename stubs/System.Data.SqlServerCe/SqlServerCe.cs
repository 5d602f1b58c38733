// Stand-in for SQL Server Compact, whose engine runs only on Windows: a small replacement with
// only the members that src/ calls, handing the work on to SQLite through Mono.Data.Sqlite.
// Engine errors surface as SqlCeException. The Data Source is used as given, as a file name.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        public SqlCeException(string message, Exception inner) : base(message, inner) { }

        internal static T Run<T>(Func<T> work)
        {
            try { return work(); }
            catch (SqliteException ex) { throw new SqlCeException(ex.Message, ex); }
        }
    }

    public class SqlCeEngine
    {
        readonly string connectionString;

        public SqlCeEngine(string connectionString) { this.connectionString = connectionString; }

        public void CreateDatabase()
        {
            string file = (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
            if (System.IO.File.Exists(file))
                throw new SqlCeException("The database file already exists: " + file, null);
            SqliteConnection.CreateFile(file);
        }
    }

    public class SqlCeConnection
    {
        internal SqliteConnection Sqlite;

        public string ConnectionString { get; set; }

        public ConnectionState State { get { return Sqlite == null ? ConnectionState.Closed : Sqlite.State; } }

        public void Open()
        {
            // As the real engine does, opening never creates a missing database file.
            Sqlite = new SqliteConnection(ConnectionString + ";FailIfMissing=True");
            SqlCeException.Run(() => { Sqlite.Open(); return 0; });
        }

        public void Close()
        {
            if (Sqlite != null) Sqlite.Close();
        }
    }

    public class SqlCeCommand : IDisposable
    {
        public CommandType CommandType { get; set; }
        public string CommandText { get; set; }
        public SqlCeConnection Connection { get; set; }

        public int ExecuteNonQuery()
        {
            using (var command = new SqliteCommand(CommandText, Connection == null ? null : Connection.Sqlite))
                return SqlCeException.Run(command.ExecuteNonQuery);
        }

        public void Dispose() { }
    }

    public class SqlCeDataAdapter : IDisposable
    {
        readonly SqliteDataAdapter adapter;

        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection connection)
        {
            adapter = new SqliteDataAdapter(selectCommandText, connection.Sqlite);
        }

        public int Fill(DataSet dataSet, string srcTable) { return SqlCeException.Run(() => adapter.Fill(dataSet, srcTable)); }

        public int Fill(DataTable dataTable) { return SqlCeException.Run(() => adapter.Fill(dataTable)); }

        public void Dispose() { adapter.Dispose(); }
    }
}
