/*
 * Exposes an application server to COM clients by forwarding every IKSoPlaem and Midas.IAppServer
 * call to a WCF channel of IAppServerService held in com. On the way it converts COM variants such
 * as DBNull or single values into the object arrays the contract expects. Set_Appserver must run
 * before any forwarding call, since it creates com and records the server and port; ProgramLogin
 * records its input so InicializaServer can rebuild the channel and log in again. Every forwarding
 * method turns a FaultException into a COMException; on CommunicationException or TimeoutException
 * some reconnect and retry once, others throw a COMException, and ProgramLogin returns 0 with the
 * error text.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KSoPlaemBD.ServiceReference;

namespace KSoPlaemBD
{
    /// <summary>
    /// AutoDual exposes the class's own public methods through a dual interface, so both late-bound
    /// and early-bound COM clients can call them; the ProgId is the name clients use to create it.
    /// </summary>
    [ComVisible(true)]
    [Guid("2329C38D-B58B-4DFB-A1C7-9AA5075C870B")]
    [ProgId("KSoPlaemBD.KSoPlaem")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KSoPlaem : IKSoPlaem, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced on every Set_Appserver and every reconnect. The channel it held before is
        /// aborted first.
        /// </summary>
        private IAppServerService com;
        /// <summary>
        /// Last input given to ProgramLogin, kept so InicializaServer can log in again with the
        /// same data after rebuilding the channel; it stays null until ProgramLogin has run.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of that replayed login; g_Txterror becomes the
        /// COMException message when the replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Server and port from the most recent Set_Appserver call, reused by InicializaServer to
        /// build a fresh channel.
        /// </summary>
        private string g_Servidor;
        private string g_Puerto;

        #region METODOS MIDAS

        /// <summary>
        /// FaultException is caught first because it derives from CommunicationException; in the
        /// other order a server fault would trigger a reconnect and a second apply instead of
        /// surfacing as a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object lobjResultado;
                lobjResultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, so the COM caller receives a Null
                // variant.
                if (lobjResultado == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lobjResultado;
                }
            }
            catch (FaultException ex)
            {
                //Coloca esta excepcion para que se detecte error COM.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Intenta reiniciar el servidor y reejecuta la instrucción
                InicializaServer();
                // Second and last attempt, on the channel InicializaServer just built; if it
                // throws, the exception leaves this catch block directly, because the sibling
                // catch clauses of the same try do not cover it, so it reaches the caller without
                // being turned into a COMException.
                object lobjResultado;
                lobjResultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lobjResultado == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lobjResultado;
                }

            }
            catch (TimeoutException)
            {
                //Intenta reiniciar el servidor y reejecuta la instrucción
                InicializaServer();
                // Timeouts get the same reconnect-and-retry treatment as communication errors
                // here, whereas AS_DataRequest and most other forwarding calls answer a timeout
                // with the inactivity message.
                object lobjResultado;
                lobjResultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lobjResultado == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lobjResultado;
                }
            }
            catch (Exception ex)
            {
                // The type's full name is joined to the message with no separator, e.g.
                // System.InvalidCastException immediately followed by the message text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Null command text is sent as "" and a DBNull Params becomes "", so the wrapping
            // below turns DBNull into a one-element array holding "".
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            object[] lmarrParams;
            // An object[] is sent unchanged; any other value is wrapped, e.g. Params = 5 goes out
            // as { 5 }.
            if (Params is object[])
                lmarrParams = (object[])Params;
            else
            {
                lmarrParams = new object[1];
                lmarrParams[0] = Params;
            }

            try
            {
                object result;
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lmarrParams, ref OwnerData);
                // Params is reset to "" after a successful call, so whatever the service writes
                // back into lmarrParams through its ref argument is not returned to the COM
                // caller; OwnerData, by contrast, is passed back.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                //Coloca esta excepcion para que se detecte error COM.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Intenta reiniciar el servidor y reejecuta la instrucción
                InicializaServer();

                // The retry reuses the same lmarrParams and, as in AS_ApplyUpdates, is attempted
                // only once.
                object result;
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lmarrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                //Intenta reiniciar el servidor y reejecuta la instrucción
                InicializaServer();
                object result;
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lmarrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lmarrData;
            // Only DBNull is replaced (by { "" }); any other Data is cast to object[] before the
            // try, so a value that is not an array raises InvalidCastException that none of the
            // catch clauses below receive.
            if (!(Data is DBNull))
                lmarrData = (object[])Data;
            else
            {
                lmarrData = new object[1];
                lmarrData[0] = "";
            }
            
            try
            {
                return com.AS_DataRequest(ProviderName, lmarrData);
            }
            catch(FaultException ex)
            {
                //Coloca esta excepcion para que se detecte error COM.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Intenta reiniciar el servidor y reejecuta la instrucción
                InicializaServer();
                // A communication error reconnects and retries once, but a timeout below is
                // reported with the inactivity message and no retry.
                return com.AS_DataRequest(ProviderName, lmarrData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                //Coloca esta excepcion para que se detecte error COM.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Intenta reiniciar el servidor y reejecuta la instrucción
                InicializaServer();
                // Same split as AS_DataRequest: one retry after a communication error, the
                // inactivity message after a timeout.
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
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
            catch (FaultException ex)
            {
                //Coloca esta excepcion para que se detecte error COM.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Intenta reiniciar el servidor y reejecuta la instrucción
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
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
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                //Coloca esta excepcion para que se detecte error COM.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Intenta reiniciar el servidor y reejecuta la instrucción
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // No reconnect is attempted for AS_Execute: a communication error becomes a
                // COMException carrying only its own message, and a timeout carries the inactivity
                // message.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                //Coloca esta excepcion para que se detecte error COM.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a login that fails leaves this
                // input as the one InicializaServer replays later.
                g_data_in = p_data_in;
                // p_data_in must be an object[]; any other value raises InvalidCastException
                // inside the try and ends as a COMException from the last catch.
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;

                int result = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;

                return result;
            }
            catch (FaultException ex)
            {
                //Coloca esta excepcion para que se detecte error COM.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport failures do not throw: p_data_out becomes 0, p_txtError carries the
                // exception text and 0 is returned, which InicializaServer does not treat as
                // failure because it only checks for 1, so the caller's retry still goes ahead.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objDataIN;
            // DBNull is sent as { "" }; anything else is cast to object[] outside the try, so a
            // non-array input raises InvalidCastException that the catch clauses below do not turn
            // into a COMException.
            if (pDataIN is DBNull)
            {
                objDataIN = new object[1];
                objDataIN[0] = "";
            }
            else
            {
                objDataIN = (object[])pDataIN;
            }
            try
            {
                object[] objDataOUT;
                int iResultado = com.Generic(objDataIN, out objDataOUT);
                pDataOUT = objDataOUT;
                return iResultado;
            }
            catch (FaultException ex)
            {
                //Coloca esta excepcion para que se detecte error COM.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic never reconnects: both transport errors end the call with the inactivity
                // message, leaving the client to log in again.
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                //Coloca esta excepcion para que se detecte error COM.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Here and in ActualizarSalidas, BuscarPathProgramaArreglo, GenerarRMT and
                // AsignaEmpresa, neither transport error triggers a reconnect, and the type name
                // and text are separated by two spaces.
                throw new COMException(ex.GetType().FullName+"  "+MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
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
            catch (FaultException ex)
            {
                //Coloca esta excepcion para que se detecte error COM.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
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
                 
                // The cast is inside the try, so a non-array pArrPrograma ends as a COMException
                // from the last catch; pDataOUT receives the service's output array as it is.
                object[] objPrograma = (object[])pArrPrograma;
                object[] objDatosOut;
                com.BuscarPathProgramaArreglo(objPrograma, pStParams, pStTipUsua, pStCodUsua, out objDatosOut);
                pDataOUT = objDatosOut;
            }
            catch (FaultException ex)
            {
                //Coloca esta excepcion para que se detecte error COM.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  "+ MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] objDatosIN = (object[])pDataIN;
                return com.GenerarRMT(objDatosIN);
            }
            catch (FaultException ex)
            {
                //Coloca esta excepcion para que se detecte error COM.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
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
                object[] objDatosIN = (object[])pDataIN;
                com.AsignaEmpresa(objDatosIN);
            }
            catch (FaultException ex)
            {
                //Coloca esta excepcion para que se detecte error COM.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public int EjecutarSQL(object pDataIN, out object pDataOUT,out string pStError)
        {
            try
            {
                object[] objDataIN = (object[])pDataIN;
                object[] objDataOUT;
                // pStError is filled straight from the service, while the output array is copied
                // into the object out parameter.
                int iResultado = com.EjecutarSQL(objDataIN, out objDataOUT, out pStError);
                pDataOUT = objDataOUT;
                return iResultado;
            }
            catch (FaultException ex)
            {
                //Coloca esta excepcion para que se detecte error COM.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                //Intenta reiniciar el servidor y reejecuta la instrucción
                InicializaServer();
                // After InicializaServer has rebuilt the channel and logged in again, the input is
                // cast afresh and the call repeated once; as out parameters, pDataOUT and pStError
                // must be assigned on this path too.
                object[] objDataIN = (object[])pDataIN;
                object[] objDataOUT;
                int iResultado = com.EjecutarSQL(objDataIN, out objDataOUT, out pStError);
                pDataOUT = objDataOUT;
                return iResultado;
            }
            catch (TimeoutException)
            {
                //Intenta reiniciar el servidor y reejecuta la instrucción
                InicializaServer();
                object[] objDataIN = (object[])pDataIN;
                object[] objDataOUT;
                int iResultado = com.EjecutarSQL(objDataIN, out objDataOUT, out pStError);
                pDataOUT = objDataOUT;
                return iResultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pStServidor and pStPuerto are passed as they are to ServiceWrapper, and the constructor
        /// arguments are stored for reconnects.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_Servidor = pStServidor;
            g_Puerto = pStPuerto;

            // The previous channel is aborted rather than closed because after a communication
            // error it may be faulted, and Close on a faulted WCF channel throws.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The wrapper's Channel becomes com; Set_Appserver and Dispose cast it to
            // IClientChannel, which WCF channel proxies implement.
            com = new ServiceWrapper<IAppServerService>(pStServidor, pStPuerto).Channel;

        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the channel from g_Servidor and g_Puerto and then logs in again with g_data_in,
        /// since the contract requires a session and the earlier login was made on the old
        /// channel's session; a result of 1 becomes a COMException with the returned error text,
        /// which propagates out of the caller's catch block and cancels its retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) // me logueo
            {
                throw new COMException(g_Txterror);
            }

        }

        /// <summary>
        /// Text appended after the exception type name when a transport error is reported instead
        /// of retried; it tells the user the inactivity time was exceeded and asks them to log in
        /// again.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted since Close would throw on it; any other state is
                // closed normally. com keeps the closed channel afterwards, so later calls through
                // this object go to a channel that is no longer open.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
