// Stand-in for the Jet OLE DB provider (System.Data.OleDb), which Mono does not implement.
// Only the types and members that ECMDatabase uses; the SQL is handed on unchanged to SQLite
// through Mono.Data.Sqlite, the "Data Source" of the Jet connection string naming the file.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Date,
        Double,
        Integer
    }

    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbConnection
    {
        private string m_file;
        internal SqliteConnection Sqlite;

        public OleDbConnection(string connectionString)
        {
            m_file = DataSource(connectionString);
            Sqlite = new SqliteConnection("Data Source=" + m_file);
        }

        internal static string DataSource(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
            {
                string[] pair = part.Split(new char[] { '=' }, 2);
                if (pair.Length == 2 && pair[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    return pair[1].Trim();
            }
            return "";
        }

        public ConnectionState State
        {
            get { return Sqlite.State; }
        }

        public void Open()
        {
            // Jet does not create a missing database file on open, so neither does this.
            if (!File.Exists(m_file))
                throw new FileNotFoundException("Could not find file '" + Path.GetFullPath(m_file) + "'.");
            Sqlite.Open();
        }

        public void Close()
        {
            Sqlite.Close();
        }

        /// <summary>
        /// Lists the user tables in the layout of the Jet schema rowset: TABLE_NAME is column 2.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            DataTable table = new DataTable("Tables");
            table.Columns.Add("TABLE_CATALOG");
            table.Columns.Add("TABLE_SCHEMA");
            table.Columns.Add("TABLE_NAME");
            table.Columns.Add("TABLE_TYPE");
            using (SqliteCommand command = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%';", Sqlite))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                    table.Rows.Add(null, null, reader.GetString(0), "TABLE");
            }
            return table;
        }
    }

    public class OleDbParameter
    {
        public object Value;
    }

    public class OleDbParameterCollection : List<OleDbParameter>
    {
        public OleDbParameter Add(string name, OleDbType type)
        {
            OleDbParameter parameter = new OleDbParameter();
            Add(parameter);
            return parameter;
        }

        public OleDbParameter AddWithValue(string name, object value)
        {
            OleDbParameter parameter = Add(name, OleDbType.Integer);
            parameter.Value = value;
            return parameter;
        }
    }

    public class OleDbCommand
    {
        public OleDbConnection Connection;
        public string CommandText;
        public OleDbParameterCollection Parameters = new OleDbParameterCollection();

        public OleDbCommand()
        {
        }

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public void Prepare()
        {
            // SQLite prepares the statement when it is run.
        }

        /// <summary>
        /// OLE DB binds the ? marks by position, so they are bound here in the order the
        /// parameters were added, whatever their names.
        /// </summary>
        internal SqliteCommand ToSqlite()
        {
            SqliteCommand command = new SqliteCommand(CommandText, Connection.Sqlite);
            foreach (OleDbParameter parameter in Parameters)
                command.Parameters.Add(new SqliteParameter { Value = parameter.Value ?? DBNull.Value });
            return command;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = ToSqlite())
                return command.ExecuteNonQuery();
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(ToSqlite());
        }
    }

    /// <summary>
    /// Jet gives back each column in its declared type; SQLite keeps what was stored, so values
    /// are converted to the type that the caller asks for.
    /// </summary>
    public class OleDbDataReader : IDisposable
    {
        private SqliteCommand m_command;
        private SqliteDataReader m_reader;

        internal OleDbDataReader(SqliteCommand command)
        {
            m_command = command;
            m_reader = command.ExecuteReader();
        }

        public bool HasRows
        {
            get { return m_reader.HasRows; }
        }

        public bool Read()
        {
            return m_reader.Read();
        }

        private object Value(int ordinal)
        {
            // The text as stored, so that no declared column type decides how it is parsed.
            return m_reader.GetFieldType(ordinal) == typeof(DateTime) ? m_reader.GetString(ordinal) : m_reader.GetValue(ordinal);
        }

        public long GetInt64(int ordinal)
        {
            return Convert.ToInt64(Value(ordinal));
        }

        public int GetInt32(int ordinal)
        {
            return Convert.ToInt32(Value(ordinal));
        }

        public double GetDouble(int ordinal)
        {
            return Convert.ToDouble(Value(ordinal));
        }

        public DateTime GetDateTime(int ordinal)
        {
            return Convert.ToDateTime(Value(ordinal));
        }

        public void Close()
        {
            m_reader.Close();
            m_command.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class OleDbDataAdapter
    {
        private OleDbCommand m_command;

        public OleDbDataAdapter(string commandText, OleDbConnection connection)
        {
            m_command = new OleDbCommand(commandText, connection);
        }

        public int Fill(DataSet dataSet)
        {
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(m_command.ToSqlite()))
                return adapter.Fill(dataSet);
        }
    }
}
