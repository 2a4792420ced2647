/*
 * Declares the COM-visible contract, under a fixed GUID, for the bridge's non-Midas calls:
 * choosing server and service, program login, a generic call, server date lookup, program path
 * lookup and SQL execution, all taking untyped object arguments that COM clients can pass.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

namespace KBpMzMarBD
{
    [ComVisible(true)]
    [Guid("F5EC9872-B09A-44D3-A70D-6B1BECBBFD3F")]
    public interface IServerBridge
    {
        void Set_Appserver(string pStServidor, string pStServicio);

        int ProgramLogin(object p_data_in, out Object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(Object pDataIN);

        void AsignaEmpresa(Object pDataIN);

        int EjecutarSQL(System.Object pDataIN, out System.Object pDataOUT, out string pStError);
    }
}
