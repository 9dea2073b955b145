// Stand-in for the ERP's interop assemblies. The ERP is a host program and is not rebuilt here:
// these classes only hold the members that src/Primavera9.cs calls, keep the company session
// open or closed and write to the console what the ERP would do.
using System;

namespace Interop.StdBE900
{
    public enum EnumTipoPlataforma
    {
        tpProfissional,
        tpEmpresarial
    }

    public class StdBETransaccao
    {
    }
}

namespace Interop.GcpBE900
{
    public class GcpBENumerosSerie
    {
    }
}

namespace Interop.ErpBS900
{
    public class ErpBS
    {
        public string sEmpresaAberta { get; private set; } = "";
        public ErpComercial Comercial { get; }

        public ErpBS()
        {
            Comercial = new ErpComercial(this);
        }

        public void AbreEmpresaTrabalho(StdBE900.EnumTipoPlataforma tipoPlataforma, string sEmpresa, string sUtilizador, string sPassword, StdBE900.StdBETransaccao objTransaccao, string sInstancia, bool bAcesso)
        {
            if (string.IsNullOrEmpty(sEmpresa)) throw new Exception("Empresa não indicada.");
            sEmpresaAberta = sEmpresa;
            Console.WriteLine("ERP: empresa " + sEmpresa + " aberta (" + tipoPlataforma + ", utilizador " + sUtilizador + ", instância " + sInstancia + ")");
        }

        public void AbreEmpresaTrabalho(StdBE900.EnumTipoPlataforma tipoPlataforma, ref string sEmpresa, ref string sUtilizador, ref string sPassword, StdBE900.StdBETransaccao objTransaccao, ref string sInstancia, ref bool bAcesso)
        {
            AbreEmpresaTrabalho(tipoPlataforma, sEmpresa, sUtilizador, sPassword, objTransaccao, sInstancia, bAcesso);
        }

        public void FechaEmpresaTrabalho()
        {
            if (sEmpresaAberta != "") Console.WriteLine("ERP: empresa " + sEmpresaAberta + " fechada");
            sEmpresaAberta = "";
        }
    }

    public class ErpComercial
    {
        public ErpVendas Vendas { get; }

        public ErpComercial(ErpBS objErp)
        {
            Vendas = new ErpVendas(objErp);
        }
    }

    public class ErpVendas
    {
        readonly ErpBS objErp;

        public ErpVendas(ErpBS objErp)
        {
            this.objErp = objErp;
        }

        public void ImprimeDocumento(string sDoc, string sSerie, int iNum, string sFilial, short iCopias, string sReport, bool bPreview, string sDestino, int iEstado)
        {
            if (objErp.sEmpresaAberta == "") throw new Exception("Nenhuma empresa aberta.");
            Console.WriteLine("ERP: impresso " + sDoc + " " + sSerie + "/" + iNum + " filial " + sFilial + ", " + iCopias + " cópia(s), mapa " + sReport);
        }
    }
}
