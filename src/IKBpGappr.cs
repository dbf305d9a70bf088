/*
 * Declares the COM contract for the service client: choosing the server, logging in, and the
 * specific calls. Most arrays pass as object so COM callers can hand over variants. In KBpGappr,
 * Set_Appserver must come before any other call.
 */
using System;
using System.Runtime.InteropServices;

namespace KBpGapprBD
{
    [ComVisible(true)]
    [Guid("38BBE409-F6DE-4940-AC86-57F2D9419EBC")]
    public interface IKBpGappr

    {
        void Set_Appserver(string host, string service);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int DiviPol(object pDataIn, out object pDataOut, out string pStError);
    }
}
