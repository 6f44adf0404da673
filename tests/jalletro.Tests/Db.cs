using System;
using Ldcommon;
using Npgsql;
using Oracle.ManagedDataAccess.Client;

namespace jalletro.Tests
{
    /// <summary>The host's part for the tests: a fresh open stand-in connection in an ldclasslibrary, and seeding in PostgreSQL.</summary>
    static class Db
    {
        public static readonly string Name = Environment.GetEnvironmentVariable("JALLETRO_DB_NAME") ?? "jalletro";

        public static ldclasslibrary Login(string tcFirmnumber, bool tlOpen = true)
        {
            var loConn = new OracleConnection("User Id=jalletro;Password=jalletro;Data Source=" + Name);
            if (tlOpen) loConn.Open();
            return new ldclasslibrary { gcConn = loConn, gcFirmnumber = tcFirmnumber, gnFinancialyear = 2024, gcFinancialyear = "2024", gcBranchid = "/", gcUserid = "TEST" };
        }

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
