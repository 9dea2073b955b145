using System;
using System.IO;

namespace KappsUtils
{
    /// <summary>
    /// Settings the calling program fills before it calls in, and the helpers it shares.
    /// </summary>
    public static class cAppUtils
    {
        public static string CODIGO_EMPRESA = "";
        public static string UTILIZADOR_ERP = "";
        public static string PASSWORD_ERP = "";
        public static string BDSISTEMA = "";
        public static int iPlataforma = 1;
        public static string sProcessIDSelecionado = "";
        public static string sTipoDoc = "";
        public static string LOGFILE = "Log.txt";

        /// <summary>
        /// Appends one dated line to the log file and, when asked, to the console.
        /// </summary>
        public static void AddLog(string sTipo, string sMensagem, int iNivel, out string sErro, bool bConsola)
        {
            sErro = "";
            string sLinha = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + sTipo + "] [" + iNivel + "] " + sMensagem;
            if (bConsola) Console.WriteLine(sLinha);
            try
            {
                File.AppendAllText(LOGFILE, sLinha + Environment.NewLine);
            }
            catch (Exception ex)
            {
                sErro = ex.Message;
            }
        }

        /// <summary>
        /// Inserts a line stamp into column StampLin of the given temporary table.
        /// </summary>
        public static void InsereStampTabelaTemporaria(string sStamp, string sTabela)
        {
            cDatabase.ERP_RunQryNoResult("INSERT INTO " + sTabela + "(StampLin) VALUES (@p0)", out string sMsg, sStamp);
            if (sMsg != "") throw new Exception(sMsg);
        }
    }
}
