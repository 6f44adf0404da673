// The host's part: open a connection, fill the login's globals, call one report and print its rows.
// Usage: dotnet run --project example -- <firm number> <financial year> <branch id> <date yyyy-MM-dd>
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

var loLdcommon = new Ldcommon.ldclasslibrary
{
    gcConn = new OracleConnection("User Id=jalletro;Password=jalletro;Data Source=jalletro"),
    gcFirmnumber = args[0],
    gnFinancialyear = int.Parse(args[1]),
    gcFinancialyear = args[1],
    gcBranchid = args[2],
};
loLdcommon.gcConn.Open();
using var loReport = new jalletro.Sebienreport();
DataTable loTable = loReport.JalletroLedgerbalance(DateTime.Parse(args[3]), 0, loLdcommon, 1, 0, 0);
Console.WriteLine(loLdcommon.gcErrormessage);
foreach (DataRow loRow in loTable?.Rows ?? new DataTable().Rows)
{
    Console.WriteLine($"{loRow["accountid"],-10} {loRow["cliname"],-20} {loRow["commodityname"],-12} {loRow["quantity"],12}");
}
