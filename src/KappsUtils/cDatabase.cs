using System;
using System.Data;
using System.Data.Common;

namespace KappsUtils
{
    /// <summary>
    /// Runs queries on the ERP database through the provider the calling program sets.
    /// Each call opens and closes its own connection.
    /// </summary>
    public static class cDatabase
    {
        public static DbProviderFactory ERP_Factory;
        public static string ERP_ConnectionString = "";

        /// <summary>
        /// Returns the rows of a query, or null with the database's message in sMsg.
        /// </summary>
        public static DataTable ERP_RunQryWithResult(string sQuery, out string sMsg)
        {
            sMsg = "";
            try
            {
                using (DbConnection dbConn = pAbreLigacao())
                using (DbCommand dbCmd = dbConn.CreateCommand())
                {
                    dbCmd.CommandText = sQuery;
                    DataTable dtRes = new DataTable();
                    using (DbDataReader dbReader = dbCmd.ExecuteReader())
                    {
                        dtRes.Load(dbReader);
                    }
                    return dtRes;
                }
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Runs a statement, binding each extra value as @p0, @p1, ... in order.
        /// </summary>
        public static void ERP_RunQryNoResult(string sQuery, out string sMsg, params object[] oParams)
        {
            sMsg = "";
            try
            {
                using (DbConnection dbConn = pAbreLigacao())
                using (DbCommand dbCmd = dbConn.CreateCommand())
                {
                    dbCmd.CommandText = sQuery;
                    for (int i = 0; i < oParams.Length; i++)
                    {
                        DbParameter dbParam = dbCmd.CreateParameter();
                        dbParam.ParameterName = "@p" + i;
                        dbParam.Value = oParams[i] ?? DBNull.Value;
                        dbCmd.Parameters.Add(dbParam);
                    }
                    dbCmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
            }
        }

        static DbConnection pAbreLigacao()
        {
            DbConnection dbConn = ERP_Factory.CreateConnection();
            dbConn.ConnectionString = ERP_ConnectionString;
            dbConn.Open();
            return dbConn;
        }
    }
}
