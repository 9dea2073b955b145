using System;
using System.IO;
using KappsUtils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Primavera9Tests
{
    public class ErpSessionTests
    {
        public ErpSessionTests()
        {
            cAppUtils.CODIGO_EMPRESA = "DEMO";
            cAppUtils.UTILIZADOR_ERP = "admin";
            cAppUtils.PASSWORD_ERP = "";
            cAppUtils.BDSISTEMA = "";
            cAppUtils.iPlataforma = 1;
        }

        /// <summary>
        /// Console.Out is restored in finally, so an assertion that fails inside the call does not
        /// leave the console redirected.
        /// </summary>
        static string sConsola(Action aChamada)
        {
            TextWriter twOriginal = Console.Out;
            StringWriter swConsola = new StringWriter();
            Console.SetOut(swConsola);
            try
            {
                aChamada();
            }
            finally
            {
                Console.SetOut(twOriginal);
            }
            return swConsola.ToString();
        }

        [Fact]
        public void OpensTheCompanyFromTheSettingsAndClosesIt()
        {
            string sMsg = null;
            bool bOk = false;
            string sSaida = sConsola(() =>
            {
                Primavera9.Primavera9.pInitAPI(out sMsg);
                // Calling init a second time must still succeed.
                bOk = Primavera9.Primavera9.pInitAPI(out sMsg);
                Primavera9.Primavera9.pDisposeAPI();
            });
            // Two closings means the second init closed the first session, and dispose closed the
            // second.
            Assert.Equal(2, sSaida.Split("fechada").Length - 1);
            Assert.True(bOk);
            Assert.Equal("", sMsg);
            Assert.Contains("DEMO", sSaida);
            Assert.Contains("tpProfissional", sSaida);
            Assert.Contains("admin", sSaida);
            // With platform 1 and an empty BDSISTEMA, the instance shown is DEFAULT.
            Assert.Contains("DEFAULT", sSaida);
            // Further disposes, with no session open, must not throw.
            Primavera9.Primavera9.pDisposeAPI();
            Primavera9.Primavera9.pDisposeAPI();
        }

        [Fact]
        public void OtherPlatformsOpenTheEnterpriseEditionOnTheGivenInstance()
        {
            // Platform 2 selects the enterprise edition, and BDSISTEMA becomes the instance name.
            cAppUtils.iPlataforma = 2;
            cAppUtils.BDSISTEMA = "INST2";
            string sMsg = null;
            string sSaida = sConsola(() => Assert.True(Primavera9.Primavera9.pInitAPI(out sMsg)));
            Assert.Contains("tpEmpresarial", sSaida);
            Assert.Contains("INST2", sSaida);
            Primavera9.Primavera9.pDisposeAPI();
        }

        [Fact]
        public void PrintsTheSalesDocumentAndLogsIt()
        {
            // A new empty temp file lets the test count exactly the lines that printing logs.
            cAppUtils.LOGFILE = Path.GetTempFileName();
            string sMsg = null;
            bool bOk = false;
            string sSaida = sConsola(() =>
            {
                Primavera9.Primavera9.pInitAPI(out sMsg);
                bOk = Primavera9.Primavera9.Imprime("FA", "A", 7, "000", 2, "MAPA01", out sMsg);
                Primavera9.Primavera9.pDisposeAPI();
            });
            // The session opened before printing is closed, not left behind the printing one.
            Assert.Equal(2, sSaida.Split("fechada").Length - 1);
            Assert.True(bOk);
            Assert.Equal("", sMsg);
            Assert.Contains("FA A/7 filial 000, 2 cópia(s), mapa MAPA01", sSaida);
            string[] sLinhas = File.ReadAllLines(cAppUtils.LOGFILE);
            File.Delete(cAppUtils.LOGFILE);
            // One line is logged before the call to the ERP and one after it.
            Assert.Equal(2, sLinhas.Length);
            Assert.EndsWith("[Debug] [1] A imprimir o documento via iniapi", sLinhas[0]);
            Assert.EndsWith("[Debug] [1] Documento impresso", sLinhas[1]);
        }

        [Fact]
        public void AnEmptyCompanyCodeIsRefused()
        {
            cAppUtils.CODIGO_EMPRESA = "";
            Assert.False(Primavera9.Primavera9.pInitAPI(out string sMsg));
            Assert.StartsWith("Abrir empresa : ", sMsg);
            // Imprime opens its own session, so it fails the same way.
            Assert.False(Primavera9.Primavera9.Imprime("FA", "A", 7, "000", 1, "MAPA01", out sMsg));
            Assert.StartsWith("Abrir empresa : ", sMsg);
        }
    }
}
