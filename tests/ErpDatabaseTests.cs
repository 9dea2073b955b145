/*
 * Integration tests that run pTipoDocIntegrar and Agrupa against a local PostgreSQL database.
 * xUnit builds a new instance for each fact, so the constructor seeds fresh rows and creates two
 * stamp tables before every test, and Dispose removes exactly those rows and tables afterwards.
 * Classifica drives classification through the static cAppUtils settings. The assembly-wide
 * setting in the session tests keeps these tests from running alongside them.
 */
using System;
using System.Data;
using System.Linq;
using KappsUtils;
using Npgsql;
using Xunit;

namespace Primavera9Tests
{
    public class ErpDatabaseTests : IDisposable
    {
        public ErpDatabaseTests()
        {
            cDatabase.ERP_Factory = NpgsqlFactory.Instance;
            cDatabase.ERP_ConnectionString = "Host=localhost;Database=erp;Username=kapps;Password=kapps";
            // Process 901 is a store-in and 902 a store-out; AMB is seeded below as both a sales
            // and a purchase document, so these two processes are what decide its side.
            Executa("INSERT INTO u_Kapps_Processes (ProcessId, TypeID) VALUES (901, 'STORE IN'), (902, 'STORE OUT')");
            Executa("INSERT INTO DocumentosVenda (Documento, TipoDocumento) VALUES ('AMB', 4)");
            Executa("INSERT INTO DocumentosCompra (Documento, TipoDocumento) VALUES ('AMB', 4)");
            // DIC has only the clients flag and DIF only the suppliers flag, which the
            // internal-document test reads as C and F.
            Executa("INSERT INTO DocumentosInternos (Documento, TipoDocumento, Clientes, Fornecedores) VALUES ('DIC', 0, 1, 0), ('DIF', 0, 0, 1)");
            // One serial for each pick stamp that Picks builds.
            Executa("INSERT INTO u_Kapps_Serials (StampLin, Serial) VALUES ('L1', 'S1'), ('L2', 'S2'), ('L3', 'S3')");
            // This is a plain CREATE, so a table left behind by an aborted run makes every setup
            // fail until it is dropped.
            Executa("CREATE TABLE t_AllStamps (StampLin varchar(50))");
            Executa("CREATE TABLE t_SerialStamps (StampLin varchar(50), Serial varchar(50))");
        }

        public void Dispose()
        {
            Executa("DELETE FROM u_Kapps_Processes WHERE ProcessId IN (901, 902)");
            Executa("DELETE FROM DocumentosVenda WHERE Documento = 'AMB'");
            Executa("DELETE FROM DocumentosCompra WHERE Documento = 'AMB'");
            Executa("DELETE FROM DocumentosInternos WHERE Documento IN ('DIC', 'DIF')");
            Executa("DELETE FROM u_Kapps_Serials WHERE StampLin IN ('L1', 'L2', 'L3')");
            Executa("DROP TABLE t_AllStamps, t_SerialStamps");
        }

        /// <summary>
        /// Asserting an empty message makes any setup or cleanup failure stop the test, instead of
        /// being silently ignored.
        /// </summary>
        static void Executa(string sQuery)
        {
            cDatabase.ERP_RunQryNoResult(sQuery, out string sMsg);
            Assert.Equal("", sMsg);
        }

        /// <summary>
        /// Sets the two static settings the classifier reads, then returns its outputs in their out
        /// order, message last.
        /// </summary>
        static (string, bool, bool, bool, bool, bool, string) Classifica(string sTipoDoc, string sProcessId)
        {
            cAppUtils.sTipoDoc = sTipoDoc;
            cAppUtils.sProcessIDSelecionado = sProcessId;
            Primavera9.Primavera9.pTipoDocIntegrar(out string sCFType, out bool bVendas, out bool bEncomendas, out bool bCompras, out bool bInternos, out bool bStock, out string sMsg);
            return (sCFType, bVendas, bEncomendas, bCompras, bInternos, bStock, sMsg);
        }

        [Fact]
        public void ClassifiesASalesDocument()
        {
            // ECL under the store-out process is a sales order: side C, with both sales and orders
            // set.
            Assert.Equal(("C", true, true, false, false, false, ""), Classifica("ECL", "902"));
        }

        [Fact]
        public void ClassifiesPurchaseStockAndUnknownDocuments()
        {
            Assert.Equal(("F", false, false, true, false, false, ""), Classifica("VFA", "902"));
            Assert.Equal(("S", false, false, false, false, true, ""), Classifica("SS", "902"));
            // An unknown type gives an empty side, no flags and the listing error.
            Assert.Equal(("", false, false, false, false, false, "Erro a listar o tipo de documento"), Classifica("XYZ", "902"));
        }

        [Fact]
        public void InternalDocumentsTakeTheirSideFromTheirFlags()
        {
            Assert.Equal(("C", false, false, false, true, false, ""), Classifica("DIC", "902"));
            Assert.Equal(("F", false, false, false, true, false, ""), Classifica("DIF", "902"));
            // DI has no seeded row, yet it still counts as internal, with side I.
            Assert.Equal(("I", false, false, false, true, false, ""), Classifica("DI", "902"));
        }

        [Fact]
        public void AStoreInProcessSkipsTheSalesDocuments()
        {
            // The same AMB code reads as purchase under store-in and as sales under store-out.
            Assert.Equal("F", Classifica("AMB", "901").Item1);
            Assert.Equal("C", Classifica("AMB", "902").Item1);
        }

        /// <summary>
        /// Rows.Add with seven values fills the leading columns and leaves the rest at their
        /// defaults. L1 and L2 share Ref A and lot X, while L3 has Ref B.
        /// </summary>
        static DataTable Picks()
        {
            // Agrupa on no picks hands back the empty grouped table, whose columns are a pick's.
            DataTable dtPicks = Primavera9.Primavera9.Agrupa(new DataTable(), "", "");
            dtPicks.Rows.Add("L1", "001", "A", 3, 1, "UN", "X");
            dtPicks.Rows.Add("L2", "002", "A", 2, 1, "UN", "X");
            dtPicks.Rows.Add("L3", "003", "B", 1, 1, "UN", "X");
            return dtPicks;
        }

        static string[] Linhas(string sQuery)
        {
            // Each row becomes its values joined by spaces, for example "L1 S1".
            DataTable dtRes = cDatabase.ERP_RunQryWithResult(sQuery, out string sMsg);
            Assert.Equal("", sMsg);
            return dtRes.Rows.Cast<DataRow>().Select(dr => string.Join(" ", dr.ItemArray)).ToArray();
        }

        [Fact]
        public void GroupsPicksAndMovesTheirSerialsToTheSurvivingLine()
        {
            DataTable dtRes = Primavera9.Primavera9.Agrupa(Picks(), "t_AllStamps", "t_SerialStamps");
            // L1 and L2 merge under the first stamp: Qty 3+2=5 and Qty2 1+1=2, while L3 stays
            // alone with 1 and 1.
            Assert.Equal(new[] { "L1 A 5 2", "L3 B 1 1" }, dtRes.Rows.Cast<DataRow>().Select(dr => dr["StampLin"] + " " + dr["Ref"] + " " + dr["Qty"] + " " + dr["Qty2"]));
            // Every stamp is recorded, including L2, even though its line was merged away.
            Assert.Equal(new[] { "L1", "L2", "L3" }, Linhas("SELECT StampLin FROM t_AllStamps ORDER BY StampLin"));
            // S2 belonged to L2 and is now filed under the surviving L1.
            Assert.Equal(new[] { "L1 S1", "L1 S2", "L3 S3" }, Linhas("SELECT StampLin, Serial FROM t_SerialStamps ORDER BY Serial"));
        }

        [Fact]
        public void AFailingSerialInsertThrowsTheDatabaseMessage()
        {
            Exception ex = Assert.Throws<Exception>(() => Primavera9.Primavera9.Agrupa(Picks(), "t_AllStamps", "t_Inexistente"));
            // PostgreSQL folds unquoted names to lower case, so the message names t_inexistente.
            Assert.Contains("t_inexistente", ex.Message);
        }
    }
}
