// Stand-in for the application server's service: it answers each operation of IKNmRproaWCF from
// its input, with no fixed data, so that the library's code can run. Program.cs carries it over net.tcp.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmRproaBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// One session of the stand-in. Every operation but ProgramLogin needs LoggedIn (Program checks it).
    /// </summary>
    public class KNmRproaService : IKNmRproaWCF
    {
        /// <summary>
        /// Rows of each provider, made on first use and shared by all sessions.
        /// </summary>
        static readonly Dictionary<string, List<object>> Providers = new Dictionary<string, List<object>>();

        public bool LoggedIn;

        static List<object> Rows(string ProviderName)
        {
            if (!Providers.TryGetValue(ProviderName, out List<object> rows))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (Providers)
            {
                if (!Providers.ContainsKey(ProviderName))
                    Providers[ProviderName] = new List<object>();
                Providers[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] records;
            lock (Providers)
                records = Rows(ProviderName).Take(Count >= 0 ? Count : int.MaxValue).ToArray();
            RecsOut = records.Length;
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            lock (Providers)
                return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Providers)
                return Rows(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            LoggedIn = true;
            pDataOUT = new object[] { pDataIN[0] };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            string suffix = string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams;
            pDataOUT = pArrPrograma.Select(programa => (object)(programa + ".exe" + suffix)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            return 0;
        }
    }
}
