/*
 * Declares the COM-visible contract that KNmRpyec exposes alongside IAppServer. Its members take
 * and return loosely typed objects, and the implementation casts most of them to object arrays
 * before forwarding them to the WCF service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRpyecBD
{

    [ComVisible(true)]
    [Guid("D78AED44-E51B-42C4-8B06-0D8D9BD35899")]
    public interface IAppServerClient
    {
        void Set_Appserver(String valueA, String valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
