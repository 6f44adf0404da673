/*
 * Gives the tests their two database routes. Login builds the ldclasslibrary that each report
 * method takes, around an Oracle connection to the database named by Name. Exec runs seeding SQL
 * through a PostgreSQL connection to a database of that same name. Culture swaps the current
 * culture and hands back a disposable that puts the old one back.
 */
using System;
using Ldcommon;
using Npgsql;
using Oracle.ManagedDataAccess.Client;

namespace jalletro.Tests
{
    /// <summary>The host's part for the tests: a fresh open stand-in connection in an ldclasslibrary, and seeding in PostgreSQL.</summary>
    static class Db
    {
        /// <summary>
        /// Read once, when the class is first used; if the variable is unset, the name falls back
        /// to "jalletro".
        /// </summary>
        public static readonly string Name = Environment.GetEnvironmentVariable("JALLETRO_DB_NAME") ?? "jalletro";

        public static ldclasslibrary Login(string tcFirmnumber, bool tlOpen = true)
        {
            var loConn = new OracleConnection("User Id=jalletro;Password=jalletro;Data Source=" + Name);
            // With tlOpen false the connection stays closed, which is how the tests reach each
            // report's closed-connection message.
            if (tlOpen) loConn.Open();
            return new ldclasslibrary { gcConn = loConn, gcFirmnumber = tcFirmnumber, gnFinancialyear = 2024, gcFinancialyear = "2024", gcBranchid = "/", gcUserid = "TEST" };
        }

        /// <summary>Runs the test under a host's culture (by default hi-IN, month names in Hindi) until disposed.</summary>
        public static IDisposable Culture(string tcName = "hi-IN")
        {
            // Captured before the switch so that disposing restores this exact culture.
            var loCulture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(tcName);
            return new Restore(() => System.Globalization.CultureInfo.CurrentCulture = loCulture);
        }

        sealed class Restore : IDisposable
        {
            private readonly Action moRestore;
            public Restore(Action toRestore) { moRestore = toRestore; }
            /// <summary>
            /// Runs the captured action each time Dispose is called.
            /// </summary>
            public void Dispose() => moRestore();
        }

        /// <summary>
        /// Opens a new connection on every call and disposes the command and the connection on
        /// return; the whole multi-statement string runs as one ExecuteNonQuery.
        /// </summary>
        public static void Exec(string tcSql)
        {
            using var loConn = new NpgsqlConnection("Host=" + (Environment.GetEnvironmentVariable("JALLETRO_DB_HOST") ?? "localhost")
                + ";Port=" + (Environment.GetEnvironmentVariable("JALLETRO_DB_PORT") ?? "5432") + ";Username=jalletro;Password=jalletro;Database=" + Name);
            loConn.Open();
            using var loCommand = new NpgsqlCommand(tcSql, loConn);
            loCommand.ExecuteNonQuery();
        }
    }
}
