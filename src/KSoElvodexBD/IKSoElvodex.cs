/*
 * Declares the fixed-GUID COM contract for the application operations; the KSoElvodex class
 * implements each member by passing it on to the remote service operation of the same name.
 */
using System;
using System.Runtime.InteropServices;
using Midas;



namespace KSoElvodexBD
{
    [System.Runtime.InteropServices.Guid("4BA0986C-B8F4-4B22-8D7B-79D8B0796CF5")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IKSoElvodex
    {
        /// <summary>
        /// Call this before any other member, because it creates the channel that they all use.
        /// </summary>
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(System.String pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, System.String pStParams, System.String pStTipUsua, System.String pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
