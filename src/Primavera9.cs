/*
 * Keeps one static ERP session and offers helpers around it: pInitAPI and Imprime each close any
 * open session through pDisposeAPI, create the ERP object and open the company with the
 * credentials and platform held in the application settings, and Imprime then prints a sales
 * document on that session. pTipoDocIntegrar classifies the selected document type by reading the
 * current process's TypeID and then querying the sales, purchase, stock and internal document
 * tables in turn, filling its output flags and the shared bPassivelReserva field. Agrupa merges
 * rows of a stock table that match on every descriptive column, summing their quantities. While
 * doing so it records each input stamp in one temporary table and copies serials into another
 * under the stamp of the row that survived. Because the session lives in a static field, every
 * caller shares a single open company at a time.
 */
using System;
using System.Data;

namespace Primavera9
{
    public class Primavera9
    {
        /// <summary>
        /// The single ERP session shared by every method; it is null when no session is open, and
        /// pDisposeAPI is the only place that closes it and clears it.
        /// </summary>
        static Interop.ErpBS900.ErpBS PrimaveraApp;
        static string StampBI = "", StampLinha = "";
        /// <summary>
        /// Set by pTipoDocIntegrar: true only when the type matches a sales document whose
        /// tipodocumento is 2, and false after any other match; when no table matches, it keeps its
        /// earlier value.
        /// </summary>
        static bool bPassivelReserva = false;
        public static Interop.GcpBE900.GcpBENumerosSerie GcpNumerosSerie { get; private set; }
        
        /// <summary>
        /// Creates the ERP object and opens the company session. Returns false with a message
        /// prefixed by the failing stage, so callers can tell creation errors from login errors.
        /// Any session already open is closed first.
        /// </summary>
        public static bool pInitAPI(out string sMsg)
        {
            sMsg = "";
            try
            {
                // The previous session is closed before the field is overwritten, so its company
                // connection is not left open with no reference to it.
                pDisposeAPI();
                PrimaveraApp = new Interop.ErpBS900.ErpBS();

            }
            catch (Exception ex)
            {
                sMsg = "Create Object App : " + ex.Message;
                return false;
            }
            try
            {
                string empresa = KappsUtils.cAppUtils.CODIGO_EMPRESA;
                string utilizador = KappsUtils.cAppUtils.UTILIZADOR_ERP;
                string password = KappsUtils.cAppUtils.PASSWORD_ERP;
                // No transaction is handed to the open call.
                Interop.StdBE900.StdBETransaccao transaccao = null;
                string bdSistema = KappsUtils.cAppUtils.BDSISTEMA;
                // An empty system database setting falls back to "DEFAULT"; any other value is
                // passed through unchanged.
                if (bdSistema == "") bdSistema = "DEFAULT";
                bool acesso = true;
                // A platform value of 1 opens on the professional platform with plain arguments;
                // any other value uses the enterprise overload, whose ref parameters let the call
                // write back into these locals.
                if (KappsUtils.cAppUtils.iPlataforma == 1)
                {
                    PrimaveraApp.AbreEmpresaTrabalho(
                        Interop.StdBE900.EnumTipoPlataforma.tpProfissional, empresa, utilizador, password, transaccao, bdSistema, acesso
                   );
                }
                else
                {
                    PrimaveraApp.AbreEmpresaTrabalho(
                    Interop.StdBE900.EnumTipoPlataforma.tpEmpresarial, ref empresa, ref utilizador, ref password, transaccao, ref bdSistema, ref acesso
                    );
                }

            }
            catch (Exception ex)
            {
                // Any failure after creation, including a rejected login, lands here; the created
                // object stays in PrimaveraApp, so a later pDisposeAPI still calls
                // FechaEmpresaTrabalho on it.
                sMsg = "Abrir empresa : " + ex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Closes any session already open, then opens a fresh session and prints a sales document;
        /// the printing session stays open until pDisposeAPI.
        /// </summary>
        public static bool Imprime(string doc, string serie, int num, string filial, short copias, string report, out string sMsg)
        {
            sMsg = "";
            try
            {
                // Same reset as pInitAPI: any open session is closed and a new object is built, so
                // printing always runs on a freshly opened company.
                pDisposeAPI();
                PrimaveraApp = new Interop.ErpBS900.ErpBS();

            }
            catch (Exception ex)
            {
                sMsg = "Create Object App : " + ex.Message;
                return false;
            }

            try
            {
                string empresa = KappsUtils.cAppUtils.CODIGO_EMPRESA;
                string utilizador = KappsUtils.cAppUtils.UTILIZADOR_ERP;
                string password = KappsUtils.cAppUtils.PASSWORD_ERP;
                Interop.StdBE900.StdBETransaccao transaccao = null;
                string bdSistema = KappsUtils.cAppUtils.BDSISTEMA;

                if (bdSistema == "") bdSistema = "DEFAULT";
                bool acesso = true;


                // Receives AddLog's error text, which nothing reads.
                string sErro;


                if (KappsUtils.cAppUtils.iPlataforma == 1)
                {
                    PrimaveraApp.AbreEmpresaTrabalho(
                        Interop.StdBE900.EnumTipoPlataforma.tpProfissional, empresa, utilizador, password, transaccao, bdSistema, acesso
                   );
                }
                else
                {
                    PrimaveraApp.AbreEmpresaTrabalho(
                    Interop.StdBE900.EnumTipoPlataforma.tpEmpresarial, ref empresa, ref utilizador, ref password, transaccao, ref bdSistema, ref acesso
                    );    
                }
                KappsUtils.cAppUtils.AddLog("Debug", "A imprimir o documento via iniapi", 1, out sErro, false);
                // The document is identified by type, series, number and branch; copies and report
                // name come from the caller, and the last three arguments are fixed.
                PrimaveraApp.Comercial.Vendas.ImprimeDocumento(doc, serie, num, filial, copias, report, false, "", 1);
                KappsUtils.cAppUtils.AddLog("Debug", "Documento impresso", 1, out sErro, false);
            }
            catch (Exception ex)
            {
                // Errors from opening the company and from printing share the "Abrir empresa : "
                // prefix, so the prefix alone does not tell them apart.
                sMsg = "Abrir empresa : " + ex.Message;
                return false;
            }
            // On success the session stays open in PrimaveraApp until the next pDisposeAPI,
            // pInitAPI or Imprime.
            return true;
        }
        /// <summary>
        /// Does nothing when no session exists, so repeated calls are harmless. If
        /// FechaEmpresaTrabalho throws, the field is not cleared and the exception reaches the
        /// caller.
        /// </summary>
        public static void pDisposeAPI()
        {
            if (PrimaveraApp != null)
            {
                PrimaveraApp.FechaEmpresaTrabalho();
                PrimaveraApp = null;
            }
        }

        /// <summary>
        /// Outputs start cleared, and the first table that contains the type wins, in the order
        /// sales, purchases, stock, internal. sCFType ends as "C", "F" or "S", or as the CASE
        /// result for internal documents, and stays empty when nothing matches. For example, under
        /// a "STORE IN" process, a type present in both sales and purchases yields "F", because
        /// sales is skipped.
        /// </summary>
        public static void pTipoDocIntegrar(out string sCFType, out bool bVendas, out bool bEncomendas, out bool bCompras, out bool bInternos, out bool bStock, out string sMsg)
        {
            sMsg = "";
            sCFType = "";
            bVendas = false;
            bEncomendas = false;
            bCompras = false;
            bInternos = false;
            bStock = false;
            try
            {
                // Only a first-row TypeID equal to "STORE IN" clears bStoreOut; a missing row or
                // any other value keeps the sales lookup enabled.
                string sqlProcesso = "SELECT TypeID FROM u_Kapps_Processes WHERE ProcessId=" + KappsUtils.cAppUtils.sProcessIDSelecionado;
                bool bStoreOut = true;
                // sMsg is overwritten by every query, so after a run it holds the message of the
                // last query made, or the not-found text set below.
                DataTable dtRes = KappsUtils.cDatabase.ERP_RunQryWithResult(sqlProcesso, out sMsg);
                if (dtRes != null && dtRes.Rows.Count > 0)
                {
                    DataRow drProcesso = dtRes.Rows[0];
                    if (drProcesso != null)
                    {
                        if (drProcesso[0].ToString() == "STORE IN")
                        {
                            bStoreOut = false;
                        }
                    }
                }
                // A null type becomes empty, and single quotes are doubled so the code can sit
                // inside the SQL string literals below.
                string sTipoDocSql = (KappsUtils.cAppUtils.sTipoDoc ?? "").Replace("'", "''");
                string sql = "";
                if (bStoreOut)//32019WSCEED
                {
                    sql = "select 'C' as tp, tdoc.tipodocumento from DocumentosVenda tdoc (NOLOCK)  where tdoc.Documento =  '" + sTipoDocSql + "'";
                    dtRes = KappsUtils.cDatabase.ERP_RunQryWithResult(sql, out sMsg);
                    if (dtRes != null && dtRes.Rows.Count > 0)
                    {
                        DataRow dr = dtRes.Rows[0];
                        if (dr != null)
                        {
                            sCFType = "C"; bVendas = true; bEncomendas = true; bCompras = false; bInternos = false; bStock = false;bPassivelReserva = false;
                            // The second column, tipodocumento, is converted with sysStringToInt;
                            // only the value 2 marks the document as reservable.
                            if (MSSDUtils.cConversions.sysStringToInt(dr[1].ToString()) == 2) bPassivelReserva = true; //verificar se é doc de encomenda de cliente 32019WSCEED
                        }
                    }
                }
                // Purchases are looked up only when sales did not match, either because no row
                // came back or because the process is "STORE IN".
                if (sCFType == "")
                {
                    sql = "select 'F' as tp, tdoc.tipodocumento from DocumentosCompra tdoc (NOLOCK)  where tdoc.Documento =  '" + sTipoDocSql + "'";
                    dtRes = KappsUtils.cDatabase.ERP_RunQryWithResult(sql, out sMsg);
                    if (dtRes != null && dtRes.Rows.Count > 0)
                        {
                        DataRow dr = dtRes.Rows[0];
                            if (dr != null)
                            {
                                sCFType = "F"; bVendas = false; bEncomendas = false; bCompras = true;bInternos=false; bStock = false; bPassivelReserva = false;
                            }
                    }
                }
                // Stock documents are tried only after both the sales and the purchase lookups
                // fail.
                if (sCFType == "")
                {
                    sql = "select 'S' as tp, tdoc.tipodocumento from DocumentosStk tdoc (NOLOCK)  where tdoc.Documento =  '" + sTipoDocSql + "'";
                    dtRes = KappsUtils.cDatabase.ERP_RunQryWithResult(sql, out sMsg);
                    if (dtRes != null && dtRes.Rows.Count > 0)
                    {
                        DataRow dr = dtRes.Rows[0];
                        if (dr != null)
                        {
                            sCFType = "S"; bVendas = false; bEncomendas = false; bCompras = false; bInternos = false; bStock = true; bPassivelReserva = false;
                        }
                    }
                }
                if (sCFType == "")
                {
                    // For internal documents the entity side comes from the row itself: "C" when
                    // CLIENTES = 1, otherwise "F" when FORNECEDORES = '1', otherwise "I";
                    // bInternos is set for all three.
                    sql = "SELECT CASE WHEN CLIENTES = 1 THEN 'C' " +
                        "WHEN FORNECEDORES = '1' THEN 'F' ELSE 'I' END AS tp, tdoc.tipodocumento " +
                        "FROM DocumentosInternos tdoc (NOLOCK)  WHERE tdoc.Documento =  '" + sTipoDocSql + "'";
                    dtRes = KappsUtils.cDatabase.ERP_RunQryWithResult(sql, out sMsg);
                    // This is the only lookup that writes an error text when nothing is found, so
                    // an unknown type returns with sCFType empty and that message in sMsg.
                    if (dtRes != null && dtRes.Rows.Count > 0)
                    {
                        DataRow dr = dtRes.Rows[0];
                        if (dr != null)
                        {
                            sCFType = dr["tp"].ToString(); bVendas = false; bEncomendas = false; bCompras = false; bInternos = true; bStock = false; bPassivelReserva = false;
                        }
                        else sMsg = "Erro a listar o tipo de documento";
                    }
                    else sMsg = "Erro a listar o tipo de documento";
                }
            }
            catch (Exception ex)
            {
                // Outputs keep whatever was assigned before the exception; an empty exception
                // message is replaced by a generic one so callers always get non-empty text.
                sMsg = ex.Message;
                if (sMsg == "") sMsg = "Erro a verificar o tipo de documento";
            }
        }

        /// <summary>
        /// Two input rows merge when every descriptive column matches as text; only StampLin, Qty
        /// and Qty2 may differ. The merged row keeps the first row's stamp and the summed
        /// quantities. Example: rows A (Qty 2) and B (Qty 3) that match otherwise give one row with
        /// stamp A and Qty 5, and B's serials are inserted under stamp A. The SSCC column is
        /// created but never filled here.
        /// </summary>
        public static DataTable Agrupa(DataTable dtORIGINAL, string sTabelaTemporariaAllStamps, string sTabelaTemporariaSerialStamps)
        {
            string StampLin, newStampLin;
            //agrupar as linhas iguais no stock
            DataTable dtNovo = new DataTable();
            dtNovo.Columns.Add("StampLin", typeof(string));
            dtNovo.Columns.Add("SSCC", typeof(string));
            dtNovo.Columns.Add("Ref", typeof(string));
            dtNovo.Columns.Add("Qty", typeof(decimal));
            dtNovo.Columns.Add("Qty2", typeof(decimal));
            dtNovo.Columns.Add("Qty2UM", typeof(string));
            dtNovo.Columns.Add("Lot", typeof(string));
            dtNovo.Columns.Add("UnitPrice", typeof(string));
            dtNovo.Columns.Add("Serial", typeof(string));
            dtNovo.Columns.Add("TipoNumeroSerie", typeof(string));
            dtNovo.Columns.Add("Warehouse", typeof(string));
            dtNovo.Columns.Add("Location", typeof(string));
            dtNovo.Columns.Add("WarehouseOut", typeof(string));
            dtNovo.Columns.Add("LocationOut", typeof(string));
            dtNovo.Columns.Add("ProductionDate", typeof(string));
            dtNovo.Columns.Add("MovDate", typeof(string));
            dtNovo.Columns.Add("Validade", typeof(string));
            dtNovo.Columns.Add("CabUserField1", typeof(string));
            dtNovo.Columns.Add("CabUserField2", typeof(string));
            dtNovo.Columns.Add("CabUserField3", typeof(string));
            dtNovo.Columns.Add("LinUserField1", typeof(string));
            dtNovo.Columns.Add("LinUserField2", typeof(string));
            dtNovo.Columns.Add("LinUserField3", typeof(string));
            dtNovo.Columns.Add("EntityType", typeof(string));
            dtNovo.Columns.Add("EntityNumber", typeof(string));
            bool foundRow = false;
            // Each input row is compared against every grouped row so far, so cost grows with the
            // square of the row count; input order decides which stamp survives.
            foreach (DataRow drORIGINAL in dtORIGINAL.Rows)
            {
                StampLin = drORIGINAL["StampLin"].ToString();
                newStampLin = StampLin;
                // Every input stamp is recorded, merged or not, so that table lists the full
                // original set.
                KappsUtils.cAppUtils.InsereStampTabelaTemporaria(StampLin, sTabelaTemporariaAllStamps);
                foundRow = false;
                foreach (DataRow drNovo in dtNovo.Rows)
                {
                    // Comparison is on ToString, so DBNull and an empty string match, while values
                    // such as prices with different text forms stay in separate groups.
                    if (drORIGINAL["Ref"].ToString() == drNovo["Ref"].ToString()
                        && drORIGINAL["Qty2UM"].ToString() == drNovo["Qty2UM"].ToString()
                        && drORIGINAL["Lot"].ToString() == drNovo["Lot"].ToString()
                        && drORIGINAL["UnitPrice"].ToString() == drNovo["UnitPrice"].ToString()
                        && drORIGINAL["Serial"].ToString() == drNovo["Serial"].ToString()
                        && drORIGINAL["TipoNumeroSerie"].ToString() == drNovo["TipoNumeroSerie"].ToString()
                        && drORIGINAL["Warehouse"].ToString() == drNovo["Warehouse"].ToString()
                        && drORIGINAL["Location"].ToString() == drNovo["Location"].ToString()
                        && drORIGINAL["WarehouseOut"].ToString() == drNovo["WarehouseOut"].ToString()
                        && drORIGINAL["LocationOut"].ToString() == drNovo["LocationOut"].ToString()
                        && drORIGINAL["ProductionDate"].ToString() == drNovo["ProductionDate"].ToString()
                        && drORIGINAL["MovDate"].ToString() == drNovo["MovDate"].ToString()
                        && drORIGINAL["Validade"].ToString() == drNovo["Validade"].ToString()
                        && drORIGINAL["CabUserField1"].ToString() == drNovo["CabUserField1"].ToString()
                        && drORIGINAL["CabUserField2"].ToString() == drNovo["CabUserField2"].ToString()
                        && drORIGINAL["CabUserField3"].ToString() == drNovo["CabUserField3"].ToString()
                        && drORIGINAL["LinUserField1"].ToString() == drNovo["LinUserField1"].ToString()
                        && drORIGINAL["LinUserField2"].ToString() == drNovo["LinUserField2"].ToString()
                        && drORIGINAL["LinUserField3"].ToString() == drNovo["LinUserField3"].ToString()
                        && drORIGINAL["EntityType"].ToString() == drNovo["EntityType"].ToString()
                        && drORIGINAL["EntityNumber"].ToString() == drNovo["EntityNumber"].ToString()
                        )
                    {
                        // Quantities are summed as decimals; a null or non-numeric Qty or Qty2
                        // makes Convert.ToDecimal throw, which aborts the whole grouping.
                        drNovo["Qty"] = System.Convert.ToDecimal(drNovo["Qty"]) + System.Convert.ToDecimal(drORIGINAL["Qty"]);
                        drNovo["Qty2"] = System.Convert.ToDecimal(drNovo["Qty2"]) + System.Convert.ToDecimal(drORIGINAL["Qty2"]);
                        // Serials of this input row will be filed under the surviving row's stamp,
                        // not under the row's own stamp.
                        newStampLin = drNovo["StampLin"].ToString();
                        foundRow = true;
                        break;
                    }
                }
                if (!foundRow)
                {
                    DataRow drNovo = dtNovo.NewRow();
                    drNovo["StampLin"] = drORIGINAL["StampLin"].ToString();
                    drNovo["Ref"] = drORIGINAL["Ref"].ToString();
                    drNovo["Qty2UM"] = drORIGINAL["Qty2UM"].ToString();
                    drNovo["Lot"] = drORIGINAL["Lot"].ToString();
                    drNovo["UnitPrice"] = drORIGINAL["UnitPrice"].ToString();
                    drNovo["Serial"] = drORIGINAL["Serial"].ToString();
                    drNovo["TipoNumeroSerie"] = drORIGINAL["TipoNumeroSerie"].ToString();
                    drNovo["Warehouse"] = drORIGINAL["Warehouse"].ToString();
                    drNovo["Location"] = drORIGINAL["Location"].ToString();
                    drNovo["WarehouseOut"] = drORIGINAL["WarehouseOut"].ToString();
                    drNovo["LocationOut"] = drORIGINAL["LocationOut"].ToString();
                    drNovo["ProductionDate"] = drORIGINAL["ProductionDate"].ToString();
                    drNovo["MovDate"] = drORIGINAL["MovDate"].ToString();
                    drNovo["Validade"] = drORIGINAL["Validade"].ToString();
                    drNovo["CabUserField1"] = drORIGINAL["CabUserField1"].ToString();
                    drNovo["CabUserField2"] = drORIGINAL["CabUserField2"].ToString();
                    drNovo["CabUserField3"] = drORIGINAL["CabUserField3"].ToString();
                    drNovo["LinUserField1"] = drORIGINAL["LinUserField1"].ToString();
                    drNovo["LinUserField2"] = drORIGINAL["LinUserField2"].ToString();
                    drNovo["LinUserField3"] = drORIGINAL["LinUserField3"].ToString();
                    drNovo["EntityType"] = drORIGINAL["EntityType"].ToString();
                    drNovo["EntityNumber"] = drORIGINAL["EntityNumber"].ToString();


                    // Quantities are parsed from their string form, so the current culture's
                    // number format applies.
                    drNovo["Qty"] = System.Convert.ToDecimal(drORIGINAL["Qty"].ToString());
                    drNovo["Qty2"] = System.Convert.ToDecimal(drORIGINAL["Qty2"].ToString());
                    newStampLin = drORIGINAL["StampLin"].ToString();

                    dtNovo.Rows.Add(drNovo);
                }
                // Runs once per input row, copying that row's serials from u_Kapps_Serials into
                // the second temporary table keyed by the resulting stamp.
                string sql = "INSERT INTO " + sTabelaTemporariaSerialStamps + "(StampLin, Serial)"; //update serial
                sql += " SELECT '" + newStampLin.Replace("'", "''") + "', Serial FROM u_Kapps_Serials WHERE StampLin='" + StampLin.Replace("'", "''") + "'";
                KappsUtils.cDatabase.ERP_RunQryNoResult(sql, out string sMsg);
                // A database error stops the loop by throwing; stamps and serials already inserted
                // for earlier rows remain in the temporary tables.
                if (sMsg != "") throw new Exception(sMsg);
            }
            return dtNovo;
        }
    }
}
