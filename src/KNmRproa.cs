/*
 * Exposes a session-based WCF service to COM callers. Each public method forwards its arguments to
 * the IKNmRproaWCF channel held in com, turning COM-style inputs such as DBNull or a single value
 * into object arrays and most failures into a COMException. A caller runs Set_Appserver to build
 * the channel and then ProgramLogin to open the session, and both store their inputs in fields.
 * When a call fails with a CommunicationException, or a TimeoutException in some methods,
 * InicializaServer rebuilds the channel from those fields, logs in again and repeats the call
 * once. The methods without a retry report the exception type and an inactivity message.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;
using KNmRproaBD.ServiceReference;

namespace KNmRproaBD
{
    /// <summary>
    /// Registered for COM under the ProgId and Guid below; AutoDual adds a dual class interface
    /// next to IAppServerClient and Midas.IAppServer.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("E406A6FD-BE7D-405E-B1A5-1A9473529408")]
    [ProgId("KNmRproaBD.KNmRproa")]
    public class KNmRproa : IAppServerClient, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Current WCF channel, null until Set_Appserver runs; a call made before that fails with a
        /// NullReferenceException, which the general catch turns into a COMException. Each
        /// reconnect replaces it.
        /// </summary>
        IKNmRproaWCF com;

        /// <summary>
        /// Last payload given to ProgramLogin, replayed by InicializaServer so that a reconnect
        /// logs in with the same data.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// g_data_out and g_Txterror only receive the outputs of the replayed login; the error text
        /// becomes the COMException message when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint arguments from the last Set_Appserver call, reused by InicializaServer to build
        /// a new channel.
        /// </summary>
        string g_valueA;
        string g_valueB;

        /// <summary>
        /// Sent to the caller after the exception type name when a communication or timeout error
        /// is not retried. Generic and the AS_ methods append it directly, as in
        /// "System.TimeoutException" followed at once by this text; BuscarFechaServidor and the
        /// four methods after it put two spaces between.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region Método interno
        /// <summary>
        /// Rebuilds the channel and opens a new session from the fields stored by the last
        /// Set_Appserver and ProgramLogin, so both must have run before the first reconnect.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // A CommunicationException or timeout here makes ProgramLogin return 1 as well, so the
            // call is not repeated on a channel without a session.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #endregion Método interno

        #region Constructor
        /// <summary>
        /// COM creates the object through this parameterless constructor; no channel exists yet, so
        /// Set_Appserver has to come next.
        /// </summary>
        public KNmRproa()
        {
        }
        #endregion Constructor

        #region IAppServer Members

        /// <summary>
        /// Sends a delta to the service and returns its result. A CommunicationException or
        /// TimeoutException leads to one reconnect and one repeat with the same arguments. An
        /// exception from that repeat is thrown inside a catch block, so the clauses after it do
        /// not handle it and it leaves the method unchanged.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object pDataOUT;

            try
            {
                pDataOUT = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, which COM interop marshals as a null VARIANT
                // rather than an empty one.
                if (pDataOUT == null)
                    return DBNull.Value;
                else
                    return pDataOUT;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // before the CommunicationException clause. Otherwise a fault sent by the service
                // would trigger a reconnect instead of reaching the caller with the service's
                // message.
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                pDataOUT = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (pDataOUT == null)
                    return DBNull.Value;
                else
                    return pDataOUT;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                pDataOUT = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (pDataOUT == null)
                    return DBNull.Value;
                else
                    return pDataOUT;
            }
            catch (Exception ex)
            {
                // Other errors keep their type name at the front of the message; an
                // InvalidCastException, for example, yields "System.InvalidCastException" followed
                // directly by its text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Reads records for a provider. The service takes Params as an object array, so the COM
        /// value is adjusted first: DBNull becomes a one-element array holding an empty string, an
        /// array passes through, and any other value, say 5, becomes the array {5}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] pObjParams;
            if (Params is object[])
            {
                pObjParams = (object[])Params;
            }
            else
            {
                pObjParams = new object[1];
                pObjParams[0] = Params;
            }
            try
            {
                // RecsOut and OwnerData are filled by the channel call; when the call is repeated,
                // they come from the repeat.
                object pDataOUT = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pObjParams, ref OwnerData);
                // Params is reset to an empty string, so values the service writes back into
                // pObjParams do not reach the COM caller.
                Params = "";
                return pDataOUT;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }            
            catch (CommunicationException)
            {
                // The repeat reuses the array already built from Params.
                InicializaServer();
                object pDataOUT = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pObjParams, ref OwnerData);
                Params = "";
                return pDataOUT;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object pDataOUT = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pObjParams, ref OwnerData);
                Params = "";
                return pDataOUT;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Sends a data request. Data must be DBNull or an object array: DBNull becomes {""}, and
        /// any other type fails the cast inside the try and reaches the caller as a COMException
        /// naming InvalidCastException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objArGen = null;
            try
            {
                if (!(Data is DBNull))
                    objArGen = (object[])Data;
                else
                {
                    objArGen = new object[1];
                    objArGen[0] = "";
                }
                return com.AS_DataRequest(ProviderName, objArGen);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // objArGen was built before the failure, so the repeat sends the same array.
                return com.AS_DataRequest(ProviderName, objArGen);
            }
            catch (TimeoutException e)
            {
                // Unlike AS_ApplyUpdates and AS_GetRecords, a timeout here is not retried; the
                // caller gets the inactivity message instead.
                throw new COMException(e.GetType().FullName + Message );
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// AS_GetProviderNames, AS_GetParams and AS_RowRequest share one pattern: one reconnect and
        /// repeat on a lost connection, and the inactivity message on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message );
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message );
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is sent as it is, without the DBNull handling of AS_DataRequest.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message );
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Runs a command without any reconnect. A lost connection is reported with its own message
        /// and no type name, and a timeout with the inactivity message. Params and OwnerData go by
        /// reference straight to the channel, so the service's values come back to the caller.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message );
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region Metodos Personalizados

        /// <summary>
        /// Stores the login data before sending it, so that a later reconnect can repeat the same
        /// login. A lost connection or a timeout returns 1 with the error text, and p_data_out is
        /// set to 0.
        /// </summary>
        public Int32 ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so a later reconnect replays exactly this
                // payload even if this call fails.
                g_data_in = p_data_in;
                object[] objArGen;
                // A non-array input throws InvalidCastException here; the last catch turns it into
                // a COMException carrying only the message text.
                objArGen = (object[])p_data_in;
                object[] objArGen2;
                Int32 xRetorno = com.ProgramLogin(objArGen, out objArGen2, out p_txtError);
                p_data_out = objArGen2;
                return xRetorno;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                // A fault from the service is thrown to the caller, while lost connections and
                // timeouts below come back as return code 1.
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException cex)
            {
                p_data_out = 0;
                p_txtError = cex.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Passes a generic request without any reconnect. DBNull becomes {""}. The cast of other
        /// values sits before the try, so an input that is not an object array raises an
        /// InvalidCastException that the handlers below do not catch.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objArGen;
            if (pDataIN is DBNull)
            {
                objArGen = new object[1];
                objArGen[0] = "";
            }
            else
                objArGen = (object[])pDataIN;
            try
            {
                object[] objArGen2;
                Int32 xRetorno = com.Generic(objArGen, out objArGen2);
                pDataOUT = objArGen2;
                return xRetorno;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException e) {
                // A lost connection is reported here the same way as a timeout: the type name
                // followed directly by the inactivity message.
                throw new COMException( e.GetType().FullName +  Message );
            }
            catch (TimeoutException e) {
                throw new COMException(e.GetType().FullName + Message );
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This method and the four after it share one pattern: no reconnect, and any exception in
        /// the try becomes a COMException. Communication and timeout errors carry the inactivity
        /// message after the type name and two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException e) {
                throw new COMException(e.GetType().FullName + "  " + Message );
            }
            catch (TimeoutException e) {
                throw new COMException(e.GetType().FullName + "  " + Message );
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException e) {
                throw new COMException(e.GetType().FullName + "  " + Message );
            }
            catch (TimeoutException e) {
                throw new COMException(e.GetType().FullName + "  " + Message );
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object array; the cast is inside the try, so another
                // type reaches the caller as a COMException naming InvalidCastException.
                object[] objArGen = (object[])pArrPrograma;
                object[] objArGen2;
                com.BuscarPathProgramaArreglo(objArGen, pStParams, pStTipUsua, pStCodUsua, out objArGen2);
                pDataOUT = objArGen2;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException e) {
                throw new COMException(e.GetType().FullName + "  " + Message );
            }
            catch (TimeoutException e) {
                throw new COMException(e.GetType().FullName + "  " + Message );
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public Int32 GenerarRMT(object pDataIN)
        {
            try
            {
                // The cast is inline, so a non-array input is handled as in
                // BuscarPathProgramaArreglo.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException e) {
                throw new COMException(e.GetType().FullName + "  " + Message );
            }
            catch (TimeoutException e) {
                throw new COMException(e.GetType().FullName + "  " + Message );
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException e) {
                throw new COMException(e.GetType().FullName + "  " + Message );
            }
            catch (TimeoutException e) {
                throw new COMException(e.GetType().FullName + "  " + Message );
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs a SQL request and returns the service's code, output array and error text. It
        /// reconnects on both a lost connection and a timeout and then sends pDataIN again. If the
        /// repeated login fails, the COMException from InicializaServer replaces the result.
        /// </summary>
        public Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] objArGen, objArGen2;
            Int32 xRetorno;
            try
            {
                objArGen = (object[])pDataIN;
                xRetorno =com.EjecutarSQL(objArGen, out objArGen2, out pStError);
                pDataOUT = objArGen2;
                return xRetorno;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Cast again because C# does not treat objArGen as definitely assigned inside a
                // catch block.
                objArGen = (object[])pDataIN;
                xRetorno = com.EjecutarSQL(objArGen, out objArGen2, out pStError);
                pDataOUT = objArGen2;
                return xRetorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                objArGen = (object[])pDataIN;
                xRetorno = com.EjecutarSQL(objArGen, out objArGen2, out pStError);
                pDataOUT = objArGen2;
                return xRetorno;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region ClienteCom
        /// <summary>
        /// Stores the endpoint arguments for later reconnects, then replaces the current channel.
        /// The old channel, often faulted, is aborted first so that its connection is released.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // On the first call com is still null, so there is nothing to abort.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Every later call on this object, including the repeats after a reconnect, goes
            // through the channel taken here.
            com = new ServiceWrapper<IKNmRproaWCF>(valueA, valueB).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted channel is aborted instead and any
        /// other state gets a normal Close. Nothing happens if Set_Appserver never ran, and com is
        /// not cleared afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
        }
        #endregion ClienteCom

    }
}
