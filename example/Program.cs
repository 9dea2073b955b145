/*
 * Runs the connector once against a local PostgreSQL database. It fills the shared settings from
 * the two arguments and opens the ERP company. It then prints how the document type is classified,
 * groups three sample picks through two scratch stamp tables, prints a document and closes the
 * company. The settings and the database provider must be set before pInitAPI and
 * pTipoDocIntegrar, which read them, and the scratch tables must exist before Agrupa writes into
 * them.
 */
using System;
using System.Data;
using KappsUtils;
using Npgsql;

namespace Example
{
    /// <summary>
    /// Does the warehouse program's part: fills the settings, then runs each job of the connector once.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // Both the document type and the process id are required; with fewer arguments nothing
            // is opened and the exit code is 1.
            if (args.Length < 2)
            {
                Console.WriteLine("Uso: dotnet run --project example -- <TipoDoc> <ProcessId>");
                return 1;
            }
            cAppUtils.CODIGO_EMPRESA = "DEMO";
            cAppUtils.UTILIZADOR_ERP = "admin";
            cAppUtils.PASSWORD_ERP = "";
            // Per the session tests, platform 1 opens the professional edition and 2 opens the
            // enterprise one.
            cAppUtils.iPlataforma = 1;
            cAppUtils.BDSISTEMA = "";
            cAppUtils.sTipoDoc = args[0];
            cAppUtils.sProcessIDSelecionado = args[1];
            cDatabase.ERP_Factory = NpgsqlFactory.Instance;
            cDatabase.ERP_ConnectionString = "Host=localhost;Database=erp;Username=kapps;Password=kapps";

            // A failed open ends the run with code 1, after printing the message from the ERP.
            if (!Primavera9.Primavera9.pInitAPI(out string sMsg))
            {
                Console.WriteLine(sMsg);
                return 1;
            }

            Primavera9.Primavera9.pTipoDocIntegrar(out string sCFType, out bool bVendas, out bool bEncomendas, out bool bCompras, out bool bInternos, out bool bStock, out sMsg);
            Console.WriteLine("Tipo: '" + sCFType + "' vendas=" + bVendas + " encomendas=" + bEncomendas + " compras=" + bCompras + " internos=" + bInternos + " stock=" + bStock);
            if (sMsg != "") Console.WriteLine(sMsg);

            // If the tables are left over from an earlier run, the error is only printed and the
            // run goes on with them.
            cDatabase.ERP_RunQryNoResult("CREATE TABLE ex_AllStamps (StampLin varchar(50)); CREATE TABLE ex_SerialStamps (StampLin varchar(50), Serial varchar(50))", out sMsg);
            if (sMsg != "") Console.WriteLine(sMsg);
            try
            {
                // Agrupa on no picks hands back the empty grouped table, whose columns are a pick's.
                DataTable dtPicks = Primavera9.Primavera9.Agrupa(new DataTable(), "", "");
                dtPicks.Rows.Add("P1", "", "REF1", 3, 3, "UN", "LOTE1", null, null, null, "A1", "A1.01");
                // P2 matches P1 in all but stamp and quantity, as L2 matches L1 in the database
                // tests, so it should print merged into P1's line with Qty 5.
                dtPicks.Rows.Add("P2", "", "REF1", 2, 2, "UN", "LOTE1", null, null, null, "A1", "A1.01");
                dtPicks.Rows.Add("P3", "", "REF2", 1, 1, "UN", "LOTE2", null, null, null, "A1", "A1.02");
                foreach (DataRow dr in Primavera9.Primavera9.Agrupa(dtPicks, "ex_AllStamps", "ex_SerialStamps").Rows)
                {
                    Console.WriteLine("Ref " + dr["Ref"] + " Lote " + dr["Lot"] + " Qtd " + dr["Qty"] + " StampLin " + dr["StampLin"]);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // This runs even when grouping threw, because the catch above only prints the message.
            cDatabase.ERP_RunQryNoResult("DROP TABLE IF EXISTS ex_AllStamps, ex_SerialStamps", out sMsg);

            if (!Primavera9.Primavera9.Imprime(cAppUtils.sTipoDoc, "A", 1, "000", 1, "MAPA01", out sMsg)) Console.WriteLine(sMsg);
            Primavera9.Primavera9.pDisposeAPI();
            return 0;
        }
    }
}
