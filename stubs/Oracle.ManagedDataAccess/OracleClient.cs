// Stand-in for Oracle.ManagedDataAccess.Client (Oracle's ODP.NET), which needs an Oracle server that cannot run here.
// It keeps only the members jalletro calls and hands every statement to PostgreSQL through Npgsql, after
// converting Oracle's dialect with Debian's ora2pg (-t QUERY). Bind variables (:name) are protected from
// ora2pg and sent as PostgreSQL parameters of unknown type, so the server converts them as Oracle would.
// Host and port: JALLETRO_DB_HOST and JALLETRO_DB_PORT (default this machine, 5432).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection : IDisposable
    {
        internal NpgsqlConnection Inner;
        internal OracleTransaction Current;

        /// <summary>
        /// Only User Id, Password and Data Source are read, and only the part of Data Source after
        /// its last slash is kept, as the PostgreSQL database name. ODP.NET instead resolves Data
        /// Source to an Oracle service and honours its other keywords.
        /// </summary>
        public OracleConnection(string connectionString)
        {
            var lcParts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string lcPart in connectionString.Split(';'))
            {
                int lnAt = lcPart.IndexOf('=');
                if (lnAt > 0) lcParts[lcPart.Substring(0, lnAt).Trim()] = lcPart.Substring(lnAt + 1).Trim();
            }
            lcParts.TryGetValue("Data Source", out string lcDatabase);
            lcDatabase = (lcDatabase ?? "jalletro").Substring((lcDatabase ?? "").LastIndexOf('/') + 1);
            var loBuilder = new NpgsqlConnectionStringBuilder
            {
                Host = Environment.GetEnvironmentVariable("JALLETRO_DB_HOST") ?? "localhost",
                Port = int.Parse(Environment.GetEnvironmentVariable("JALLETRO_DB_PORT") ?? "5432"),
                Username = lcParts.TryGetValue("User Id", out string lcUser) ? lcUser : "jalletro",
                Password = lcParts.TryGetValue("Password", out string lcPassword) ? lcPassword : "",
                Database = lcDatabase,
                Options = "-c DateStyle=ISO,DMY",
            };
            Inner = new NpgsqlConnection(loBuilder.ConnectionString);
        }

        public ConnectionState State => Inner.State;
        public void Open() => Inner.Open();
        public void Close() => Inner.Close();
        public void Dispose() => Inner.Dispose();
        public OracleCommand CreateCommand() => new OracleCommand(null, this);

        public OracleTransaction BeginTransaction()
        {
            Current = new OracleTransaction { Inner = Inner.BeginTransaction(), Connection = this };
            return Current;
        }
    }

    public class OracleTransaction : IDisposable
    {
        internal NpgsqlTransaction Inner;
        internal OracleConnection Connection;
        public void Commit() { Inner.Commit(); Connection.Current = null; }
        public void Rollback() { Inner.Rollback(); Connection.Current = null; }
        public void Dispose() => Inner.Dispose();
    }

    /// <summary>
    /// Only a name and a value are kept, with no Direction or OracleDbType, so every parameter acts
    /// as input, unlike ODP.NET, which can return output parameters.
    /// </summary>
    public class OracleParameter
    {
        public OracleParameter() { }
        public OracleParameter(string tcName, object toValue) { ParameterName = tcName; Value = toValue; }
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class OracleParameterCollection : List<OracleParameter>
    {
        public new OracleParameter Add(OracleParameter toParameter) { base.Add(toParameter); return toParameter; }
        public OracleParameter Add(string tcName, object toValue) => Add(new OracleParameter(tcName, toValue));
    }

    public class OracleCommand : IDisposable
    {
        public OracleCommand() { }
        public OracleCommand(string tcText, OracleConnection toConnection) { CommandText = tcText; Connection = toConnection; }
        public string CommandText { get; set; }
        /// <summary>
        /// CommandType is stored but never read, so the text is always sent as SQL; ODP.NET with
        /// StoredProcedure calls the procedure named by CommandText.
        /// </summary>
        public CommandType CommandType { get; set; } = CommandType.Text;
        public OracleConnection Connection { get; set; }
        public OracleTransaction Transaction { get; set; }
        public bool BindByName { get; set; }
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public int ExecuteNonQuery() { using (NpgsqlCommand loCommand = ToNpgsql()) return loCommand.ExecuteNonQuery(); }
        public object ExecuteScalar() { using (NpgsqlCommand loCommand = ToNpgsql()) return loCommand.ExecuteScalar(); }
        /// <summary>
        /// This does nothing in this stub, unlike ODP.NET, where disposing a command releases its
        /// resources.
        /// </summary>
        public void Dispose() { }

        internal NpgsqlCommand ToNpgsql()
        {
            if (string.IsNullOrWhiteSpace(CommandText)) throw new InvalidOperationException("ORA-00900: invalid SQL statement");
            var loNames = new List<string>();
            string lcSql = SqlDialect.Convert(CommandText, loNames);
            var loCommand = new NpgsqlCommand(lcSql, Connection.Inner, (Transaction ?? Connection.Current)?.Inner);
            if (BindByName)
            {
                foreach (string lcName in loNames)
                {
                    OracleParameter loParameter = Parameters.Find(p => string.Equals(p.ParameterName.TrimStart(':'), lcName, StringComparison.OrdinalIgnoreCase))
                        ?? throw new InvalidOperationException("ORA-01008: not all variables bound: " + lcName);
                    loCommand.Parameters.Add(ToUnknown(loParameter.Value));
                }
            }
            else
            {
                if (Parameters.Count < loNames.Count) throw new InvalidOperationException("ORA-01008: not all variables bound");
                for (int i = 0; i < loNames.Count; i++) loCommand.Parameters.Add(ToUnknown(Parameters[i].Value));
            }
            return loCommand;
        }

        // Oracle converts a bound value to the type the statement needs; an "unknown" text parameter lets PostgreSQL do the same.
        static NpgsqlParameter ToUnknown(object toValue)
        {
            string lcText = toValue switch
            {
                null or DBNull => null,
                DateTime ldDate => ldDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                IFormattable loNumber => loNumber.ToString(null, CultureInfo.InvariantCulture),
                _ => toValue.ToString(),
            };
            // Every value goes to the server as untyped text for it to cast; ODP.NET binds a typed
            // value, with an OracleDbType that is set or inferred from the value.
            return new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown, Value = (object)lcText ?? DBNull.Value };
        }
    }

    public class OracleDataAdapter : IDisposable
    {
        public OracleDataAdapter(OracleCommand toCommand) { SelectCommand = toCommand; }
        public OracleDataAdapter(string tcSql, OracleConnection toConnection) { SelectCommand = new OracleCommand(tcSql, toConnection); }
        public OracleCommand SelectCommand { get; set; }

        public int Fill(DataTable toTable)
        {
            using (NpgsqlCommand loCommand = SelectCommand.ToNpgsql())
            using (var loAdapter = new NpgsqlDataAdapter(loCommand))
                return loAdapter.Fill(toTable);
        }

        public int Fill(DataSet toSet) => Fill(toSet, "Table");

        public int Fill(DataSet toSet, string tcTable)
        {
            using (NpgsqlCommand loCommand = SelectCommand.ToNpgsql())
            using (var loAdapter = new NpgsqlDataAdapter(loCommand))
                return loAdapter.Fill(toSet, tcTable);
        }

        /// <summary>
        /// This does nothing in this stub, unlike ODP.NET, where disposing the adapter releases its
        /// resources.
        /// </summary>
        public void Dispose() { }
    }

    // Oracle SQL to PostgreSQL: ora2pg does the dialect; this class protects binds and rewrites what ora2pg leaves.
    static class SqlDialect
    {
        static readonly ConcurrentDictionary<string, string> moConverted = new ConcurrentDictionary<string, string>();
        static readonly Regex moLiteral = new Regex(@"('(?:[^']|'')*')", RegexOptions.Compiled);

        public static string Convert(string tcSql, List<string> toNames)
        {
            // :name outside literals becomes orabindNx, and name@link the local name.
            string lcSql = Outside(tcSql, s => Regex.Replace(Regex.Replace(s, @"(?<![:\w]):([A-Za-z_][A-Za-z0-9_#$]*)", m =>
            {
                toNames.Add(m.Groups[1].Value);
                return " orabind" + toNames.Count + "x ";
            }), @"([\w$#.""]+)@[A-Za-z_][\w$#.]*", "$1"));
            lcSql = moConverted.GetOrAdd(lcSql, Ora2pg);
            return Outside(lcSql, s =>
            {
                s = Regex.Replace(s, @"orabind(\d+)x", "$$$1");
                s = Regex.Replace(s, @"(?<![\w.$])(\d+(?:\.\d+)?)(?=[A-Za-z_])", "$1 ");
                // Oracle takes OUTER as a derived table's alias, PostgreSQL reserves it (quoted here); ora2pg numbers the rows of ROWNUM in a
                // select list but leaves it in GROUP BY, where PostgreSQL has no such column: it is dropped from the GROUP BY list.
                s = Regex.Replace(s, @"\)\s*OUTER\b(?!\s+JOIN)", ") \"outer\"", RegexOptions.IgnoreCase);
                s = Regex.Replace(s, @"(\bGROUP\s+BY\b(?:(?!\bGROUP\s+BY\b).)*?),\s*ROWNUM\b", "$1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return UnwrapTable(s);
            });
        }

        static string Outside(string tcSql, Func<string, string> toRewrite)
        {
            string[] laParts = moLiteral.Split(tcSql);
            var loText = new StringBuilder();
            for (int i = 0; i < laParts.Length; i++) loText.Append(i % 2 == 0 ? toRewrite(laParts[i]) : laParts[i]);
            return loText.ToString();
        }

        // TABLE(fn(...)) in a FROM clause is a plain fn(...) in PostgreSQL.
        static string UnwrapTable(string tcSql)
        {
            Match loMatch;
            while ((loMatch = Regex.Match(tcSql, @"\bTABLE\s*\(", RegexOptions.IgnoreCase)).Success)
            {
                int lnDepth = 1, i = loMatch.Index + loMatch.Length;
                for (; i < tcSql.Length && lnDepth > 0; i++) lnDepth += tcSql[i] == '(' ? 1 : tcSql[i] == ')' ? -1 : 0;
                tcSql = tcSql.Substring(0, loMatch.Index) + tcSql.Substring(loMatch.Index + loMatch.Length, i - 1 - loMatch.Index - loMatch.Length) + tcSql.Substring(i);
            }
            return tcSql;
        }

        // ora2pg appends "aliasN" to a scalar sub-query compared in a join condition (ON x = (SELECT ...) aliasN WHERE ...): drop it there.
        static string DropScalarAlias(string tcSql)
        {
            for (Match loMatch = Regex.Match(tcSql, @"\)(\s+alias\d+)\b"); loMatch.Success; loMatch = loMatch.NextMatch())
            {
                int lnDepth = 0, i = loMatch.Index;
                for (; i >= 0 && (lnDepth += tcSql[i] == ')' ? 1 : tcSql[i] == '(' ? -1 : 0) > 0; i--) { }
                if (Regex.IsMatch(tcSql.Substring(0, Math.Max(i, 0)), @"[=<>]\s*$"))
                    return DropScalarAlias(tcSql.Remove(loMatch.Groups[1].Index, loMatch.Groups[1].Length));
            }
            return tcSql;
        }

        static string Ora2pg(string tcSql)
        {
            string lcDir = Path.Combine(Path.GetTempPath(), "ora2pg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lcDir);
            try
            {
                File.WriteAllText(Path.Combine(lcDir, "in.sql"), tcSql.TrimEnd().TrimEnd(';') + ";\n");
                var loStart = new ProcessStartInfo("ora2pg", "-q -t QUERY -i in.sql -o out.sql -b .") { WorkingDirectory = lcDir, RedirectStandardOutput = true, RedirectStandardError = true };
                using (Process loProcess = Process.Start(loStart))
                {
                    string lcError = loProcess.StandardError.ReadToEnd();
                    loProcess.StandardOutput.ReadToEnd();
                    loProcess.WaitForExit();
                    if (loProcess.ExitCode != 0) throw new InvalidOperationException("ora2pg: " + lcError);
                }
                string lcOut = File.ReadAllText(Path.Combine(lcDir, "out.sql"));
                lcOut = lcOut.Substring(lcOut.IndexOf("ON_ERROR_STOP ON", StringComparison.Ordinal) + 16).Trim();
                return DropScalarAlias(lcOut.TrimEnd(';'));
            }
            finally
            {
                Directory.Delete(lcDir, true);
            }
        }
    }
}
