/*
 * Declares the COM-visible contract for pointing the component at a service endpoint and calling
 * the custom operations. KNmRproa implements it by forwarding each call to a WCF channel. The
 * fixed Guid gives registered COM clients a stable interface identity.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRproaBD
{
    [ComVisible(true)]
    [GuidAttribute("E737D567-6CEC-4F69-8172-892A8407E1FD")]
    public interface IAppServerClient 
    {
        #region Cliente
        /// <summary>
        /// Must run before the other members, because it creates the channel that all of them call
        /// through.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        #endregion Cliente

        #region AnyDataset

        Int32 ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError);
        Int32 Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        Int32 GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        #endregion AnyDataset

    }


}
