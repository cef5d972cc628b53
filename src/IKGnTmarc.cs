/*
 * Declares the COM-visible operations of KGnTmarc; every method but Set_Appserver is forwarded to
 * the service operation of the same name.
 */
namespace KGnTmarcBD
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM clients bind to this fixed GUID and to the method order, so changing either breaks
    /// existing callers.
    /// </summary>
    [ComVisible(true), Guid("922F6326-FEF5-43E3-9FD1-C3FFB2B996A8")]
    public interface IKGnTmarc
    {
        void ActualizarSalidas(string pStCodProg);
        void AsignaEmpresa(object pDataIN);
        DateTime BuscarFechaServidor();
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Generic(object pDataIN, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        void Set_Appserver(string valueA, string valueB);
    }
}
