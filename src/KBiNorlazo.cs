/*
 * Exposes a COM-creatable object that passes each call on to a WCF service channel, converting
 * COM-style arguments to the object arrays the contract expects and WCF errors to COMException.
 * Set_Appserver must run first to build the channel, and ProgramLogin stores its input so that
 * InicializaServer can later rebuild the channel and log in again with the same data. On
 * CommunicationException or TimeoutException, some methods reconnect and repeat the call one time,
 * while others throw with the inactivity text in Message. Dispose closes the channel, and aborts
 * it if it is faulted or if closing fails.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;


using KactusDiscovery;


namespace KBiNorlazoBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("B13A3418-5CBF-4106-8324-1618972BBABB")]
    [ProgId("KBiNorlazoBD.KBiNorlazo")]

    public class KBiNorlazo : IKBiNorlazo, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Used when a communication or timeout failure is reported instead of retried, appended to
        /// the exception's type name.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs, and every forwarding method dereferences it, so calls
        /// made before then fail. It is replaced on each reconnect.
        /// </summary>
        KBiNorlazoBD.ServiceReference.IKBiNorlazoWCF com = null;
        /// <summary>
        /// Input of the latest ProgramLogin call, replayed by InicializaServer when a method
        /// reconnects.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login, which no shown method reads back.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Receives the error text of a replayed login and becomes the COMException message when
        /// that login reports failure.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Last server and port given to Set_Appserver, reused on reconnect.
        /// </summary>
        string g_servidor;
        string g_puerto;

        /// <summary>
        /// COM activation through the ProgId needs a public parameterless constructor. No
        /// connection is made here.
        /// </summary>
        public KBiNorlazo()
        {

        }
        /// <summary>
        /// Rebuilds the channel from the stored server and port, then logs in again with the stored
        /// login input. It relies on earlier Set_Appserver and ProgramLogin calls having filled
        /// those fields.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // Only a result of 1 counts as failure here. ProgramLogin returns 0 from its own
            // communication and timeout handlers, so those cases do not stop the caller's retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);

        }


        #region Funciones Propias
        /// <summary>
        /// Server and port are stored before the channel is built so that InicializaServer can
        /// rebuild it the same way.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;

            // The cast works because WCF channel proxies implement IClientChannel. The old channel
            // is aborted so it is not left open once it is replaced.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<KBiNorlazoBD.ServiceReference.IKBiNorlazoWCF>(servidor, puerto).Channel;
        }

        private void OnChannelFaulted(Object sender, EventArgs e)
        {
            
        }
        #endregion

        #region Funciones AppServer
        /// <summary>
        /// Passes through to the service. A null result becomes DBNull.Value for the COM caller,
        /// and a communication or timeout failure triggers one reconnect and a repeated call.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors,
        out int ErrorCount, ref object OwnerData)
        {
            object obj;
            try
            {
                obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                    return System.DBNull.Value;
                else
                    return obj;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of that one. Otherwise a service fault would trigger a reconnect instead
                // of reporting the server's message.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // An exception from the repeated call is not handled by the later catch clauses of
                // this try, so it leaves the method as it is, without being wrapped.
                InicializaServer();
                obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                    return System.DBNull.Value;
                else
                    return obj;

            }
            catch (TimeoutException)
            {
                InicializaServer();
                obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                    return System.DBNull.Value;
                else
                    return obj;
            }
            catch (Exception e)
            {
                // The type name and the message are joined with no separator, for example
                // "System.InvalidCastException" followed directly by the message text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Normalizes COM input before the call: a null CommandText becomes "", and a DBNull Params
        /// becomes "". Any non-array value is then wrapped, so DBNull ends up sent as a one-element
        /// array holding "".
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
                Params = "";
            object[] objParams;
            if (Params is object[])
                objParams = (object[])Params;
            else
            {
                objParams = new object[1];
                objParams[0] = Params;
            }
            try
            {
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                // Params is reset to "" instead of taking objParams, so values the service writes
                // back into the array do not reach the caller.
                Params = "";
                return obj;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return obj;

            }
            catch (TimeoutException)
            {
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Sends the data as an object array, with DBNull replaced by a one-element array holding
        /// "". Only a communication failure is retried; a timeout is reported with the inactivity
        /// message.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objDatos;
            // Anything other than DBNull must already be an object array, or the cast throws an
            // InvalidCastException before the call.
            if (!(Data is System.DBNull))
                objDatos = (object[])Data;
            else
            {
                objDatos = new object[1];
                objDatos[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, objDatos);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objDatos);

            }
            catch (TimeoutException e)
            {
                // No reconnect on timeout. The text is the exception's type name followed directly
                // by the inactivity message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Takes no input. It reconnects and repeats only on a communication failure.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();

            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();

            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// OwnerData is passed by reference, so the service's value comes back to the caller. Retry
        /// rules are the same as in AS_GetProviderNames.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }
        /// <summary>
        /// Row is passed as received, with no conversion to an array, unlike Data in
        /// AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Params and OwnerData travel by reference, so the service's updated values return
                // to the caller.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)//Si ya se cayo no puede resolverlo
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        #region Funciones Kactus
        /// <summary>
        /// The login input is stored before the cast and the call, so InicializaServer replays
        /// whatever was last passed here, even if that login failed.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] inData = (object[])p_data_in;
                object[] oData;
                int resultado = com.ProgramLogin(inData, out oData, out p_txtError);
                p_data_out = oData;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // On a communication failure or timeout the method returns 0, with a boxed 0 as
                // output and the exception text as the error, instead of throwing.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }

        }
        /// <summary>
        /// DBNull input is sent as a one-element array holding "". Every communication or timeout
        /// failure is reported with the inactivity message, with no reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] inData;
            if (pDataIN is System.DBNull)
            {
                inData = new object[1];
                inData[0] = "";
            }
            else
            {
                // Any other value must already be an object array; this cast is outside the try,
                // so an InvalidCastException is not converted to COMException.
                inData = (object[])pDataIN;
            }
            try
            {
                object[] oData;
                int resultado = com.Generic(inData, out oData);
                pDataOUT = oData;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Never reconnects. The messages here and in the methods below join the type name and the
        /// text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Forwards the program code unchanged; nothing is returned to the caller.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array argument becomes a COMException
                // carrying the InvalidCastException type name.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] oData;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out oData);
                pDataOUT = oData;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Casting inside the try converts a bad argument into COMException, as in
                // BuscarPathProgramaArreglo.
                object[] inData = (object[])pDataIN;
                return com.GenerarRMT(inData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] inData = (object[])pDataIN;
                // No result or output comes back. Errors are reported in the same format as in
                // GenerarRMT.
                com.AsignaEmpresa(inData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Reconnects and repeats the call once on a communication failure or timeout, copying the
        /// service's output array and error text to the COM out parameters.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] inData = (object[])pDataIN;
                object[] oData;
                int resultado = com.EjecutarSQL(inData, out oData, out pStError);
                pDataOUT = oData;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The array cast in the try block is out of scope in this catch, so the input is
                // cast again before the repeated call.
                object[] inData = (object[])pDataIN;
                object[] oData;
                int resultado = com.EjecutarSQL(inData, out oData, out pStError);
                pDataOUT = oData;
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] inData = (object[])pDataIN;
                object[] oData;
                int resultado = com.EjecutarSQL(inData, out oData, out pStError);
                pDataOUT = oData;
                return resultado;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// Releases the channel without throwing on the usual WCF failures.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    // Calling Close on a faulted channel throws, so a faulted channel is aborted
                    // directly.
                    channel.Abort();
                }
                else
                {
                    try
                    {
                        channel.Close();
                    }
                    catch (CommunicationException)
                    {
                        // If Close fails partway, Abort still tears the channel down so the
                        // failure does not escape Dispose.
                        channel.Abort();
                    }
                    catch (TimeoutException)
                    {
                        channel.Abort();
                    }
                }
            }
        }
        #endregion



    }
}
