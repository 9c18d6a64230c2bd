/*
 * Declares the COM contract through which a client points the component at an application server,
 * logs in and exchanges variant arrays for generic calls, SQL execution, program lookup, company
 * assignment and server date.
 */
using System.Runtime.InteropServices;

namespace KSoPlaemBD
{
    [ComVisible(true)]
    [Guid("D5879B56-43AA-495D-8F74-11F5BDBA3EFC")]
    public interface IKSoPlaem
    {
        void Set_Appserver(string pStServidor,string pStPuerto);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

       System.DateTime BuscarFechaServidor();

       void ActualizarSalidas(string pStCodProg);

       void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

       int GenerarRMT(object pDataIN);

       void AsignaEmpresa(object pDataIN);

       int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
