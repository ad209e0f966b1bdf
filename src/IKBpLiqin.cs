/*
 * Declares the contract that COM clients call on this component: a two-string channel setup, a
 * login, and operations that take and return untyped objects, mostly returning an integer result
 * with out parameters for data and error text.
 */
using System;

using System.Runtime.InteropServices;
namespace KBpLiqinBD
{
    [ComVisible(true)]
    [Guid("38AD45DC-DC02-4C90-B06A-222FCC156A8D")]
    public interface IKBpLiqin
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }
}
