// Small working replacement for SQL Server Compact's ADO.NET provider (System.Data.SqlServerCe),
// written from the calls that AlleMex.ObjectDBAccess makes. The file named by "Data Source=" is
// a SQLite database and every command is handed on to SQLite through Mono.Data.Sqlite. The SQL
// the library sends for SQL Server Compact (INFORMATION_SCHEMA, IDENTITY, ALTER COLUMN,
// DATEPART) is turned into SQLite's form here. All the connections to one file share one SQLite
// connection, and a transaction begun while another is open becomes a savepoint, so a second
// connection can work on the file while the first holds a transaction, as SQL Server Compact
// allows.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>The one SQLite connection of a file, shared by the SqlCeConnections open on it.</summary>
    internal sealed class SqlCeFile
    {
        static readonly Dictionary<string, SqlCeFile> OpenFiles = new Dictionary<string, SqlCeFile>();
        readonly string Path;
        int Users;
        int Savepoints;
        internal readonly SqliteConnection Sqlite;
        internal readonly List<SqlCeTransaction> Transactions = new List<SqlCeTransaction>();

        SqlCeFile(string path)
        {
            Path = path;
            Sqlite = new SqliteConnection("Data Source=" + path + ";FailIfMissing=True");
        }

        internal static SqlCeFile Open(string dataSource)
        {
            string path = System.IO.Path.GetFullPath(dataSource);
            lock (OpenFiles)
            {
                SqlCeFile file;
                if (!OpenFiles.TryGetValue(path, out file))
                {
                    file = new SqlCeFile(path);
                    SqlCeException.Translate(() => file.Sqlite.Open());
                    OpenFiles.Add(path, file);
                }
                file.Users++;
                return file;
            }
        }

        internal void Release()
        {
            lock (OpenFiles)
            {
                if (--Users > 0)
                    return;
                OpenFiles.Remove(Path);
                Sqlite.Close();
            }
        }

        internal string NewSavepoint()
        {
            return "sp" + (++Savepoints).ToString(CultureInfo.InvariantCulture);
        }

        internal void Execute(string sql)
        {
            using (var command = new SqliteCommand(sql, Sqlite))
                SqlCeException.Translate(() => command.ExecuteNonQuery());
        }
    }

    public sealed class SqlCeConnection : DbConnection
    {
        SqlCeFile File;

        public SqlCeConnection()
        {
        }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; } = "";

        /// <summary>
        /// Only the Data Source keyword is read from the connection string; any other, such as a
        /// password, is ignored in this stub, while SQL Server Compact applies them.
        /// </summary>
        public override string DataSource
        {
            get
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
                object value;
                return builder.TryGetValue("Data Source", out value) ? (string)value : "";
            }
        }

        /// <summary>As in SQL Server Compact, the database is the file itself.</summary>
        public override string Database => DataSource;

        /// <summary>
        /// This stub reports the SQLite library's version, whereas SQL Server Compact reports its
        /// own engine version.
        /// </summary>
        public override string ServerVersion => "SQLite " + SqliteConnection.SQLiteVersion;

        public override ConnectionState State => File == null ? ConnectionState.Closed : ConnectionState.Open;

        internal SqlCeFile OpenFile
        {
            get
            {
                if (File == null)
                    throw new InvalidOperationException("The connection is not open.");
                return File;
            }
        }

        public override void Open()
        {
            if (File == null)
                File = SqlCeFile.Open(DataSource);
        }

        /// <summary>Closing rolls back the transactions of this connection still pending.</summary>
        public override void Close()
        {
            if (File == null)
                return;
            foreach (var transaction in File.Transactions.ToArray())
                if (transaction.Owner == this)
                    transaction.Rollback();
            File.Release();
            File = null;
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("SQL Server Compact has one database per file.");
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlCeTransaction(this, isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCeCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }

    /// <summary>A savepoint on the file's SQLite connection: outside any other it is the whole transaction.</summary>
    public sealed class SqlCeTransaction : DbTransaction
    {
        internal readonly SqlCeConnection Owner;
        readonly SqlCeFile File;
        readonly IsolationLevel Level;
        readonly string Name;
        bool Completed;

        internal SqlCeTransaction(SqlCeConnection owner, IsolationLevel level)
        {
            Owner = owner;
            File = owner.OpenFile;
            Level = level;
            Name = File.NewSavepoint();
            File.Execute("SAVEPOINT " + Name);
            File.Transactions.Add(this);
        }

        protected override DbConnection DbConnection => Owner;

        public override IsolationLevel IsolationLevel => Level;

        public override void Commit()
        {
            if (Completed)
                throw new InvalidOperationException("The transaction has already been committed or rolled back.");
            End("RELEASE " + Name);
        }

        public override void Rollback()
        {
            if (!Completed)
                End("ROLLBACK TO " + Name + "; RELEASE " + Name);
        }

        /// <summary>Ending a savepoint ends the ones begun after it too.</summary>
        void End(string sql)
        {
            int index = File.Transactions.IndexOf(this);
            if (index < 0)
            {
                Completed = true;
                return;
            }
            File.Execute(sql);
            for (int i = index; i < File.Transactions.Count; i++)
                File.Transactions[i].Completed = true;
            File.Transactions.RemoveRange(index, File.Transactions.Count - index);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Rollback();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeCommand : DbCommand
    {
        readonly SqlCeParameterCollection ParameterList = new SqlCeParameterCollection();
        SqlCeConnection CommandConnection;

        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get; set; }
        /// <summary>
        /// CommandType is kept but never read, so CommandText always runs as SQL text, whereas SQL
        /// Server Compact also opens a whole table when CommandType is TableDirect.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SqlCeParameterCollection Parameters => ParameterList;

        protected override DbParameterCollection DbParameterCollection => ParameterList;

        protected override DbConnection DbConnection
        {
            get { return CommandConnection; }
            set { CommandConnection = (SqlCeConnection)value; }
        }

        /// <summary>The file's SQLite connection already runs inside its open savepoints.</summary>
        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel()
        {
        }

        /// <summary>
        /// Prepare does nothing in this stub, whereas SQL Server Compact creates a prepared version
        /// of the command on the data source.
        /// </summary>
        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlCeParameter();
        }

        public override int ExecuteNonQuery()
        {
            if (AlterColumn())
                return 0;
            using (var command = ToSqlite())
                return SqlCeException.Translate(() => command.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            using (var command = ToSqlite())
                return SqlCeException.Translate(() => command.ExecuteScalar());
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var command = ToSqlite();
            return new SqlCeDataReader(SqlCeException.Translate(() => command.ExecuteReader(behavior)), command);
        }

        SqliteCommand ToSqlite()
        {
            var command = new SqliteCommand(Translate(CommandText), CommandConnection.OpenFile.Sqlite);
            foreach (SqlCeParameter parameter in ParameterList)
                command.Parameters.Add(new SqliteParameter("@" + SqlCeParameterCollection.BareName(parameter.ParameterName), parameter.SqliteValue()));
            return command;
        }

        /// <summary>SQL Server Compact's catalogue and dialect in SQLite's terms.</summary>
        static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.TABLES\b",
                "(SELECT name AS TABLE_NAME FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite%')", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.COLUMNS\b",
                "(SELECT t.name AS TABLE_NAME, c.name AS COLUMN_NAME, c.type AS DATA_TYPE FROM sqlite_master t, pragma_table_info(t.name) c WHERE t.type='table')",
                RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bIDENTITY\b(\s*\(\s*\d+\s*,\s*\d+\s*\))?", "", RegexOptions.IgnoreCase);
            // Only DATEPART with the year part is rewritten; any other part reaches SQLite
            // unchanged and fails there, while SQL Server Compact accepts the other date parts.
            return Regex.Replace(sql, @"\bDATEPART\s*\(\s*year\s*,\s*([^()]+?)\s*\)", "CAST(strftime('%Y',$1) AS INTEGER)", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// SQLite cannot change a column's type: ALTER COLUMN to the type the column already has
        /// does nothing, to another type it fails.
        /// </summary>
        bool AlterColumn()
        {
            // SQL Server Compact can change a column's type and nullability with ALTER COLUMN;
            // this stub runs no SQL at all and returns 0 when the new type equals the current one,
            // compared without white space and ignoring case, so "INT" matches a column of type
            // int. A trailing NULL or NOT NULL is left out of the comparison and has no effect,
            // and an unknown column or a different type throws SqlCeException with native error
            // 25000.
            var match = Regex.Match(CommandText, @"^\s*ALTER\s+TABLE\s+(\w+)\s+ALTER\s+COLUMN\s+(\w+)\s+(.+?)(\s+(NOT\s+)?NULL)?\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
                return false;
            using (var command = new SqliteCommand("SELECT type FROM pragma_table_info(@t) WHERE name=@c COLLATE NOCASE", CommandConnection.OpenFile.Sqlite))
            {
                command.Parameters.Add(new SqliteParameter("@t", match.Groups[1].Value));
                command.Parameters.Add(new SqliteParameter("@c", match.Groups[2].Value));
                var type = SqlCeException.Translate(() => command.ExecuteScalar()) as string;
                if (type == null || !string.Equals(Regex.Replace(type, @"\s", ""), Regex.Replace(match.Groups[3].Value, @"\s", ""), StringComparison.OrdinalIgnoreCase))
                    throw new SqlCeException("Cannot change column '" + match.Groups[2].Value + "' of table '" + match.Groups[1].Value + "' to " + match.Groups[3].Value + ".", 25000, false, null);
            }
            return true;
        }
    }

    public sealed class SqlCeParameter : DbParameter
    {
        public SqlCeParameter()
        {
        }

        public SqlCeParameter(string parameterName, SqlDbType dbType)
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
        }

        public SqlDbType SqlDbType { get; set; } = SqlDbType.Variant;
        public override DbType DbType { get; set; } = DbType.Object;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = "";
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.Object;
        }

        /// <summary>The value as SQLite stores it: a character as text, a missing value as NULL.</summary>
        internal object SqliteValue()
        {
            if (Value == null)
                return DBNull.Value;
            if (Value is char)
                return Value.ToString();
            return Value;
        }
    }

    /// <summary>Parameters are found by name with or without the leading "@".</summary>
    public sealed class SqlCeParameterCollection : DbParameterCollection
    {
        readonly List<SqlCeParameter> Items = new List<SqlCeParameter>();

        internal static string BareName(string name)
        {
            return (name ?? "").TrimStart('@');
        }

        public SqlCeParameter Add(SqlCeParameter value)
        {
            Items.Add(value);
            return value;
        }

        public override int Add(object value)
        {
            Items.Add((SqlCeParameter)value);
            return Items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
                Add(value);
        }

        public override void Clear() => Items.Clear();
        public override bool Contains(object value) => Items.Contains((SqlCeParameter)value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)Items).CopyTo(array, index);
        public override int Count => Items.Count;
        public override IEnumerator GetEnumerator() => Items.GetEnumerator();
        public override int IndexOf(object value) => Items.IndexOf((SqlCeParameter)value);
        public override int IndexOf(string parameterName) => Items.FindIndex(p => string.Equals(BareName(p.ParameterName), BareName(parameterName), StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => Items.Insert(index, (SqlCeParameter)value);
        public override void Remove(object value) => Items.Remove((SqlCeParameter)value);
        public override void RemoveAt(int index) => Items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => Items.RemoveAt(IndexOf(parameterName));
        public override object SyncRoot => ((ICollection)Items).SyncRoot;
        protected override DbParameter GetParameter(int index) => Items[index];
        protected override DbParameter GetParameter(string parameterName) => Items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => Items[index] = (SqlCeParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => Items[IndexOf(parameterName)] = (SqlCeParameter)value;
    }

    /// <summary>
    /// Reads SQLite's rows with the .NET types SQL Server Compact gives its column types, so that
    /// an integer column is read as Int32 and a real one as Single.
    /// </summary>
    public sealed class SqlCeDataReader : DbDataReader
    {
        static readonly Dictionary<string, Type> ColumnTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "integer", typeof(int) }, { "int", typeof(int) }, { "smallint", typeof(short) }, { "tinyint", typeof(byte) },
            { "bigint", typeof(long) }, { "real", typeof(float) }, { "float", typeof(double) }, { "bit", typeof(bool) },
        };

        readonly SqliteDataReader Reader;
        readonly SqliteCommand Command;

        internal SqlCeDataReader(SqliteDataReader reader, SqliteCommand command)
        {
            Reader = reader;
            Command = command;
        }

        Type ColumnType(int ordinal)
        {
            Type type;
            return ColumnTypes.TryGetValue(Reader.GetDataTypeName(ordinal) ?? "", out type) ? type : null;
        }

        public override object GetValue(int ordinal)
        {
            object value = Reader.GetValue(ordinal);
            Type type = ColumnType(ordinal);
            if (type == null || value is DBNull || value.GetType() == type)
                return value;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public override Type GetFieldType(int ordinal) => ColumnType(ordinal) ?? Reader.GetFieldType(ordinal);
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int GetOrdinal(string name) => Reader.GetOrdinal(name);
        public override string GetName(int ordinal) => Reader.GetName(ordinal);
        public override string GetDataTypeName(int ordinal) => Reader.GetDataTypeName(ordinal);
        public override int FieldCount => Reader.FieldCount;
        public override bool HasRows => Reader.HasRows;
        public override bool IsClosed => Reader.IsClosed;
        public override int RecordsAffected => Reader.RecordsAffected;
        public override int Depth => 0;
        public override bool Read() => Reader.Read();
        public override bool NextResult() => Reader.NextResult();
        public override bool IsDBNull(int ordinal) => Reader.IsDBNull(ordinal);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal));
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal));
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal));
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal));
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal));
        public override Guid GetGuid(int ordinal) => Reader.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal));
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));
        public override string GetString(int ordinal) => Convert.ToString(GetValue(ordinal));
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => Reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => Reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

        public override void Close()
        {
            Reader.Close();
            Command.Dispose();
        }
    }

    /// <summary>Creates the file of a new database.</summary>
    public sealed class SqlCeEngine
    {
        readonly string ConnectionString;

        public SqlCeEngine(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public void CreateDatabase()
        {
            string path = new SqlCeConnection(ConnectionString).DataSource;
            if (File.Exists(path))
                throw new SqlCeException("The database file already exists: " + path, 25114, false, null);
            SqliteConnection.CreateFile(path);
        }
    }

    /// <summary>
    /// A SQLite error in SQL Server Compact's terms: a duplicate key comes with the codes of SQL
    /// Server Compact's own duplicate value error.
    /// </summary>
    [Serializable]
    public sealed class SqlCeException : DbException
    {
        const int E_FAIL = -2147467259;
        const int DB_E_INTEGRITYVIOLATION = -2147217873;

        internal SqlCeException(string message, int nativeError, bool duplicate, Exception inner) : base(message, inner)
        {
            NativeError = nativeError;
            HResult = duplicate ? DB_E_INTEGRITYVIOLATION : E_FAIL;
        }

        public int NativeError { get; private set; }

        public override int ErrorCode => E_FAIL;

        internal static T Translate<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SqliteException e)
            {
                bool duplicate = e.ErrorCode == SQLiteErrorCode.Constraint && e.Message.IndexOf("UNIQUE", StringComparison.OrdinalIgnoreCase) >= 0;
                throw new SqlCeException(e.Message, duplicate ? 25016 : (int)e.ErrorCode, duplicate, e);
            }
        }

        internal static void Translate(Action action)
        {
            Translate(() => { action(); return 0; });
        }
    }

    /// <summary>A record of a result; the library reads it by ordinal.</summary>
    public class SqlCeUpdatableRecord
    {
        /// <summary>
        /// This stub keeps a read-only copy of the values, whereas SQL Server Compact's
        /// SqlCeUpdatableRecord also has setters that change the row.
        /// </summary>
        readonly object[] Values;

        public SqlCeUpdatableRecord(IDataRecord record)
        {
            Values = new object[record.FieldCount];
            record.GetValues(Values);
        }

        public object this[int ordinal] => Values[ordinal];
    }
}
