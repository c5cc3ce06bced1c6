// Stands in for Microsoft SQL Server, which can't be had here: keeps the data in an in-memory
// SQLite database and runs T-SQL scripts, batches and stored procedures against it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// The TDS column types the stand-in sends.
    /// </summary>
    internal enum ColumnKind
    {
        Int,
        BigInt,
        DateTime,
        NVarChar,
        NText
    }

    /// <summary>
    /// One result set, fully read: column names, their TDS types and the rows.
    /// </summary>
    internal sealed class ResultSet
    {
        public string[] Names;
        public ColumnKind[] Kinds;
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>
    /// What one batch or procedure call produced.
    /// </summary>
    internal sealed class BatchResult
    {
        public List<ResultSet> ResultSets = new List<ResultSet>();
        public int RecordsAffected = -1;
    }

    /// <summary>
    /// A failure that goes back to the client as an ERROR token.
    /// </summary>
    internal sealed class SqlFailure : Exception
    {
        public SqlFailure(int number, string message)
            : base(message)
        {
            Number = number;
        }

        public int Number { get; private set; }
    }

    /// <summary>
    /// The SQL side of the stand-in: an in-memory SQLite database plus the stored procedures
    /// (each a single SELECT) read from CREATE PROCEDURE batches.
    /// </summary>
    internal sealed class SqlEngine : IDisposable
    {
        /// <summary>Format datetimes are stored in, so text comparison orders them.</summary>
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

        private static readonly Regex _goLine = new Regex(@"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        /// <summary>
        /// Only a procedure whose body after AS is a single SELECT is stored. Any other CREATE
        /// PROCEDURE falls through to SQLite, which has no such statement, whereas SQL Server
        /// accepts any T-SQL body.
        /// </summary>
        private static readonly Regex _createProcedure = new Regex(
            @"^\s*CREATE\s+PROC(?:EDURE)?\s+(?<name>[\w\.\[\]]+)(?<params>.*?)\bAS\s+(?<body>SELECT\b.*)$",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex _parameterName = new Regex(@"@\w+");
        private static readonly Regex _ddl = new Regex(@"^\s*(CREATE|ALTER|DROP)\b", RegexOptions.IgnoreCase);
        private static readonly Regex _leadingComments = new Regex(@"^(\s*(--[^\n]*|/\*.*?\*/))*\s*", RegexOptions.Singleline);
        private static readonly Regex _maxLength = new Regex(@"\(\s*MAX\s*\)", RegexOptions.IgnoreCase);

        /// <summary>
        /// One lock and one SQLite connection serve every client, so connection state such as
        /// temporary tables and open transactions is shared between connections. SQL Server keeps
        /// that state per session.
        /// </summary>
        private readonly object _sync = new object();
        private readonly SqliteConnection _connection;
        private readonly Dictionary<string, Procedure> _procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);

        private sealed class Procedure
        {
            public string Body;
            public List<string> Parameters = new List<string>();
        }

        /// <summary>
        /// Opens a new, empty in-memory database.
        /// </summary>
        public SqlEngine()
        {
            _connection = new SqliteConnection("Data Source=:memory:");
            _connection.Open();
        }

        /// <summary>
        /// Runs a .sql file: batches split on GO lines.
        /// </summary>
        public void RunScript(string path)
        {
            foreach (string batch in _goLine.Split(File.ReadAllText(path)))
            {
                if (batch.Trim().Length == 0)
                {
                    continue;
                }
                try
                {
                    Execute(batch, new List<KeyValuePair<string, object>>());
                }
                catch (SqlFailure ex)
                {
                    throw new InvalidDataException(string.Format("{0}: {1}\n{2}", path, ex.Message, batch.Trim()), ex);
                }
            }
        }

        /// <summary>
        /// Runs a batch (a CREATE PROCEDURE is stored, anything else goes to SQLite) with
        /// parameters named with their '@'.
        /// </summary>
        public BatchResult Execute(string sql, IList<KeyValuePair<string, object>> parameters)
        {
            string statement = sql.Substring(_leadingComments.Match(sql).Length);
            Match procedure = _createProcedure.Match(statement);
            if (procedure.Success)
            {
                Procedure stored = new Procedure { Body = procedure.Groups["body"].Value.Trim().TrimEnd(';') };
                // Only the @names of the declaration are kept; types, default values and OUTPUT
                // markers are dropped, unlike SQL Server, which applies them.
                foreach (Match name in _parameterName.Matches(procedure.Groups["params"].Value))
                {
                    stored.Parameters.Add(name.Value);
                }
                lock (_sync)
                {
                    _procedures[ProcedureKey(procedure.Groups["name"].Value)] = stored;
                }
                return new BatchResult();
            }
            if (!_ddl.IsMatch(statement))
            {
                return Run(sql, parameters);
            }
            // SQLite only takes numbers as type lengths, and its change count still holds the last
            // INSERT/UPDATE/DELETE's.
            BatchResult result = Run(_maxLength.Replace(sql, "(2147483647)"), parameters);
            result.RecordsAffected = -1;
            return result;
        }

        /// <summary>
        /// Runs a stored procedure's SELECT; its declared parameters not passed are NULL.
        /// </summary>
        public BatchResult ExecuteProcedure(string name, IList<KeyValuePair<string, object>> arguments)
        {
            Procedure procedure;
            lock (_sync)
            {
                if (!_procedures.TryGetValue(ProcedureKey(name), out procedure))
                {
                    throw new SqlFailure(2812, string.Format("Could not find stored procedure '{0}'.", name));
                }
            }
            List<KeyValuePair<string, object>> bound = new List<KeyValuePair<string, object>>();
            foreach (string parameter in procedure.Parameters)
            {
                // A declared parameter the caller leaves out is bound as NULL here, where SQL
                // Server raises error 201 for a missing parameter that has no default.
                object value = null;
                foreach (KeyValuePair<string, object> argument in arguments)
                {
                    if (string.Equals(argument.Key, parameter, StringComparison.OrdinalIgnoreCase))
                    {
                        value = argument.Value;
                    }
                }
                bound.Add(new KeyValuePair<string, object>(parameter, value));
            }
            foreach (KeyValuePair<string, object> argument in arguments)
            {
                if (!procedure.Parameters.Exists(p => string.Equals(p, argument.Key, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new SqlFailure(8145, string.Format("{0} is not a parameter for procedure {1}.", argument.Key, name));
                }
            }
            return Run(procedure.Body, bound);
        }

        /// <summary>
        /// Closes the database; its data is gone.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                _connection.Dispose();
            }
        }

        private static string ProcedureKey(string name)
        {
            // Brackets and any schema or database prefix are removed, so dbo.P and sales.P share
            // one entry, while SQL Server keeps procedures of different schemas apart.
            name = name.Replace("[", "").Replace("]", "");
            return name.Substring(name.LastIndexOf('.') + 1);
        }

        private BatchResult Run(string sql, IList<KeyValuePair<string, object>> parameters)
        {
            BatchResult result = new BatchResult();
            lock (_sync)
            {
                using (SqliteCommand command = _connection.CreateCommand())
                {
                    command.CommandText = sql;
                    foreach (KeyValuePair<string, object> parameter in parameters)
                    {
                        command.Parameters.Add(new SqliteParameter(parameter.Key, parameter.Value ?? DBNull.Value));
                    }
                    try
                    {
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount > 0)
                                {
                                    result.ResultSets.Add(ReadResultSet(reader));
                                }
                            }
                            while (reader.NextResult());
                            result.RecordsAffected = reader.RecordsAffected;
                        }
                    }
                    catch (SqliteException ex)
                    {
                        string message = ex.Message.Replace("\r", "");
                        if (message.StartsWith("SQLite error\n", StringComparison.Ordinal))
                        {
                            message = message.Substring("SQLite error\n".Length);
                        }
                        // Every SQLite error becomes number 50000 with SQLite's own wording, not
                        // the number and message SQL Server gives for the same fault.
                        throw new SqlFailure(50000, message.Replace('\n', ' '));
                    }
                }
            }
            return result;
        }

        private static ResultSet ReadResultSet(SqliteDataReader reader)
        {
            ResultSet set = new ResultSet();
            int count = reader.FieldCount;
            set.Names = new string[count];
            set.Kinds = new ColumnKind[count];
            string[] declared = new string[count];
            for (int i = 0; i < count; i++)
            {
                set.Names[i] = reader.GetName(i);
                declared[i] = (reader.GetDataTypeName(i) ?? "").ToUpperInvariant();
            }
            while (reader.Read())
            {
                object[] row = new object[count];
                for (int i = 0; i < count; i++)
                {
                    row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                }
                set.Rows.Add(row);
            }
            for (int i = 0; i < count; i++)
            {
                set.Kinds[i] = ChooseKind(declared[i], set.Rows, i);
                foreach (object[] row in set.Rows)
                {
                    row[i] = Convert(row[i], set.Kinds[i]);
                }
            }
            return set;
        }

        /// <summary>
        /// Picks the TDS type from the declared SQL type, or from the values for expressions.
        /// </summary>
        private static ColumnKind ChooseKind(string declared, List<object[]> rows, int column)
        {
            object sample = null;
            bool outsideInt = false;
            bool longText = false;
            foreach (object[] row in rows)
            {
                object value = row[column];
                sample = sample ?? value;
                if (value is long)
                {
                    outsideInt |= (long)value < int.MinValue || (long)value > int.MaxValue;
                }
                if (value is string)
                {
                    longText |= ((string)value).Length > 4000;
                }
            }
            if (declared.Contains("INT"))
            {
                return declared.Contains("BIGINT") || outsideInt ? ColumnKind.BigInt : ColumnKind.Int;
            }
            if (declared.Contains("DATE") || declared.Contains("TIME"))
            {
                return ColumnKind.DateTime;
            }
            if (declared.Contains("CHAR") || declared.Contains("TEXT") || declared.Contains("XML"))
            {
                Match length = Regex.Match(declared, @"\((\d+)\)");
                bool large = declared.Contains("TEXT") || declared.Contains("XML") || (length.Success && long.Parse(length.Groups[1].Value) > 4000);
                return large || longText ? ColumnKind.NText : ColumnKind.NVarChar;
            }
            if (sample is long || sample is int)
            {
                return outsideInt ? ColumnKind.BigInt : ColumnKind.Int;
            }
            if (sample is DateTime)
            {
                return ColumnKind.DateTime;
            }
            if (sample == null || sample is string)
            {
                return longText ? ColumnKind.NText : ColumnKind.NVarChar;
            }
            // Values other than integers, dates and text, such as SQLite REAL numbers or blobs,
            // end in this failure, while SQL Server returns float, decimal and binary columns.
            throw new SqlFailure(50000, string.Format("Values of type {0} are not supported by the SQL Server stand-in.", sample.GetType().Name));
        }

        private static object Convert(object value, ColumnKind kind)
        {
            if (value == null)
            {
                return null;
            }
            switch (kind)
            {
                case ColumnKind.Int:
                    return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case ColumnKind.BigInt:
                    return System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case ColumnKind.DateTime:
                    return value is DateTime ? value : DateTime.Parse(System.Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                default:
                    return value is DateTime
                        ? ((DateTime)value).ToString(DateTimeFormat, CultureInfo.InvariantCulture)
                        : System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
