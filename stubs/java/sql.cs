// Stand-in for java.sql: JDBC connections, prepared statements and result sets, handing on to Microsoft.Data.Sqlite.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace java.sql
{
    public class SQLException : java.lang.Exception { public SQLException(string message, System.Exception cause) : base(message, cause) { } }

    public interface Connection
    {
        PreparedStatement prepareStatement(string sql);
        DatabaseMetaData getMetaData();
        bool getAutoCommit();
        void commit();
    }

    public interface DatabaseMetaData { ResultSet getTables(string catalog, string schemaPattern, string tableNamePattern, string[] types); }

    public interface PreparedStatement
    {
        ResultSet executeQuery();
        ParameterMetaData getParameterMetaData();
        void setObject(int index, object value);
        void close();
    }

    public interface ParameterMetaData { int getParameterCount(); }

    public interface ResultSet
    {
        bool next();
        object getObject(int column);
        ResultSetMetaData getMetaData();
        void close();
    }

    public interface ResultSetMetaData
    {
        int getColumnCount();
        string getColumnLabel(int column);
    }

    public static class DriverManager
    {
        public static Connection getConnection(string url) => new SqliteJdbcConnection(url);

        internal static T run<T>(System.Func<T> f)
        {
            try { return f(); }
            catch (System.Exception e) { throw new SQLException(e.Message, e); }
        }
    }

    internal sealed class SqliteJdbcConnection : Connection, DatabaseMetaData
    {
        private readonly SqliteConnection connection;
        internal SqliteJdbcConnection(string url)
        {
            // Any URL is treated as SQLite: the prefix's length is cut off unchecked, whereas
            // DriverManager picks a driver by URL or throws.
            connection = new SqliteConnection("Data Source=" + url.Substring("jdbc:sqlite:".Length));
            DriverManager.run(() => { connection.Open(); return 0; });
        }
        public PreparedStatement prepareStatement(string sql) => new SqliteStatement(connection, sql);
        public DatabaseMetaData getMetaData() => this;
        public bool getAutoCommit() => true;
        /// <summary>
        /// Does nothing; JDBC's commit throws SQLException while auto-commit is on, which
        /// getAutoCommit always reports here.
        /// </summary>
        public void commit() { }

        public ResultSet getTables(string catalog, string schemaPattern, string tableNamePattern, string[] types)
        {
            // Only tableNamePattern is used, as a LIKE pattern over tables and views; catalog,
            // schema and types are ignored, and the result has only the TABLE_NAME column, not
            // JDBC's full set.
            var s = new SqliteStatement(connection, "SELECT name AS TABLE_NAME FROM sqlite_master WHERE type IN ('table', 'view') AND name LIKE ?");
            s.setObject(1, tableNamePattern);
            try { return s.executeQuery(); } finally { s.close(); }
        }
    }

    internal sealed class SqliteStatement : PreparedStatement, ParameterMetaData
    {
        private readonly SqliteCommand command;
        private readonly int count;

        internal SqliteStatement(SqliteConnection connection, string sql)
        {
            // The driver binds by name only, so each ? outside quotes becomes ?1, ?2, ...
            var text = new System.Text.StringBuilder();
            char quote = '\0';
            foreach (char c in sql)
            {
                if (quote != 0) { if (c == quote) quote = '\0'; }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '?') { text.Append('?').Append(++count); continue; }
                text.Append(c);
            }
            command = connection.CreateCommand();
            command.CommandText = text.ToString();
            DriverManager.run(() => { command.Prepare(); return 0; });
        }

        public ParameterMetaData getParameterMetaData() => this;
        public int getParameterCount() => count;
        public void close() => command.Dispose();

        public void setObject(int index, object value)
        {
            string name = "?" + index;
            if (command.Parameters.Contains(name)) command.Parameters.RemoveAt(name);
            command.Parameters.AddWithValue(name, value ?? System.DBNull.Value);
        }

        public ResultSet executeQuery() => DriverManager.run(() => { using var r = command.ExecuteReader(); return new SqliteResultSet(r); });
    }

    // Holds all rows, so the statement may run again while they are read.
    internal sealed class SqliteResultSet : ResultSet, ResultSetMetaData
    {
        private readonly string[] names;
        private readonly List<object[]> rows = new List<object[]>();
        private int row = -1;

        internal SqliteResultSet(SqliteDataReader reader)
        {
            names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
            while (reader.Read())
            {
                var values = new object[names.Length];
                reader.GetValues(values);
                rows.Add(values);
            }
        }

        public bool next() => ++row < rows.Count;
        public object getObject(int column) => rows[row][column - 1] is System.DBNull ? null : rows[row][column - 1];
        public ResultSetMetaData getMetaData() => this;
        public void close() => rows.Clear();
        public int getColumnCount() => names.Length;
        public string getColumnLabel(int column) => names[column - 1];
    }
}
