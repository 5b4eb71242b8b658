// Stand-in for System.Data.OleDb and the Jet engine, which Mono does not have: the members that
// WinNote.Common calls, over SQLite (Mono.Data.Sqlite). Compiled in only off Windows.
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        private SqliteConnection _connection = new SqliteConnection();

        internal SqliteConnection Connection { get { return _connection; } }

        public string ConnectionString
        {
            get { return _connection.ConnectionString; }
            set { _connection.ConnectionString = value; }
        }

        public ConnectionState State { get { return _connection.State; } }

        // a store that does not exist yet is made, with its folder, from store.sql
        public void Open()
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = ConnectionString;
            string path = (string)builder["Data Source"];
            bool create = !File.Exists(path);
            if (create)
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            _connection.Open();
            if (create)
            {
                using (StreamReader reader = new StreamReader(
                    typeof(OleDbConnection).Assembly.GetManifestResourceStream("store.sql")))
                using (SqliteCommand cmd = new SqliteCommand(reader.ReadToEnd(), _connection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void Close()
        {
            _connection.Close();
        }
    }

    public class OleDbCommand
    {
        private SqliteCommand _cmd;
        private OleDbConnection _connection;
        private OleDbParameterCollection _parameters;

        // the Jet-only bits of the SQL are rewritten for SQLite
        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            _cmd = new SqliteCommand(cmdText.Replace("DELETE *", "DELETE")
                .Replace("NOW()", "datetime('now', 'localtime')"), connection.Connection);
            _connection = connection;
            _parameters = new OleDbParameterCollection(_cmd);
        }

        public OleDbConnection Connection { get { return _connection; } }
        public OleDbParameterCollection Parameters { get { return _parameters; } }

        public int ExecuteNonQuery()
        {
            return _cmd.ExecuteNonQuery();
        }

        public IDataReader ExecuteReader()
        {
            return _cmd.ExecuteReader();
        }
    }

    public class OleDbParameterCollection
    {
        private SqliteCommand _cmd;

        internal OleDbParameterCollection(SqliteCommand cmd)
        {
            _cmd = cmd;
        }

        // SQLite binds parameters that have no name to the ? markers, in order
        public void AddWithValue(string parameterName, object value)
        {
            SqliteParameter parameter = new SqliteParameter();
            parameter.Value = value;
            _cmd.Parameters.Add(parameter);
        }
    }
}
