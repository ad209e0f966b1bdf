/*
 * Exposes a COM-registered class that forwards each call of its two interfaces to a session-bound
 * WCF service channel, turning COM arguments into the object arrays the service contract expects.
 * A client must call Set_Appserver first to build the channel and then ProgramLogin, because both
 * keep their arguments in fields that InicializaServer replays to rebuild the session after a lost
 * connection. Service faults always become a COMException carrying the fault text. Communication
 * errors and timeouts are handled per method: some reconnect and retry once, some return 0 with
 * the error text, and the rest throw a COMException built from the exception type name and the
 * inactivity message. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
namespace KBpLiqinBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual), Guid("6B98E2DE-5FAF-4FFD-9739-08E51C3A69B1")]

    [ProgId("KBpLiqinBD.KBpLiqin")]

    public class KBpLiqin : IKBpLiqin, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// WCF channel for the session-bound service contract. It is aborted and replaced on every
        /// Set_Appserver call, so any session state on the server belongs to the latest channel
        /// only.
        /// </summary>
        private KBpLiqinBD.ServiceReference.IKBpLiqinWCF com;
        /// <summary>
        /// Login input saved by ProgramLogin before it reaches the server, so InicializaServer can
        /// log in again with the same data on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login in InicializaServer; nothing else reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text of the replayed login; when that login returns 1 it becomes the text of the
        /// thrown COMException.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused by InicializaServer to rebuild an
        /// identical channel.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Fixed text meaning the inactivity time was exceeded and the user must log in again.
        /// Several methods append it to an exception type name when the connection drops or times
        /// out, instead of the exception's own message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KBpLiqin()
        {
        }
        /// <summary>
        /// Rebuilds the channel and repeats the last login before a retried call, because the new
        /// channel starts a fresh session without the old session's state. Only a login result of 1
        /// raises. Any other value lets the caller go on, including the 0 that ProgramLogin returns
        /// after its own communication or timeout error.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }
        #region IKBpLiqin Members

        /// <summary>
        /// Stores the host (valueA) and port (valueB) so InicializaServer can rebuild the channel
        /// later with the same arguments.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            // The previous channel, dead after a lost connection or not, is released before it is
            // replaced.
            if (com != null)
            {
                ((System.ServiceModel.IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<KBpLiqinBD.ServiceReference.IKBpLiqinWCF>(valueA, valueB).Channel;
        }

        #endregion
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #region IAppServer Members

        /// <summary>
        /// Passes the update delta to the service. A communication error or a timeout triggers one
        /// reconnect and one repeat of the same call.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null service result reaches the COM caller as DBNull.Value, not as null.
                if (obj == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return obj;
                }
            }
            catch (System.ServiceModel.FaultException fex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of the next one. Otherwise a server-side fault would be taken for a lost
                // connection, and the call would be reconnected and repeated.
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The repeat runs once with the same arguments. Anything it throws leaves the
                // method unwrapped, because the sibling catch clauses do not cover code inside a
                // catch block.
                InicializaServer();
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return obj;
                }
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return obj;
                }
            }
            catch (Exception ex)
            {
                // Type name and message are joined with no separator, e.g.
                // "System.InvalidCastException" directly followed by the message text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments into the array shape the service expects, then fetches
        /// records. It retries once after a reconnect on communication errors and on timeouts, like
        /// AS_ApplyUpdates.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                // A null command text is sent as an empty string.
                CommandText = "";
            }
            if (Params is DBNull)
            {
                // A DBNull parameter becomes "". The branch below then wraps it, so the service
                // receives the one-element array [""].
                Params = "";
            }
            object[] par_data_in;
            if (Params is object[] && !(Params is DBNull))
            {
                par_data_in = (object[])Params;
            }
            else
            {
                // Any value that is not already an array is wrapped as the single element; for
                // example Params = 5 is sent as [5].
                par_data_in = new object[1];
                par_data_in[0] = Params;
            }
            try
            {
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref par_data_in, ref OwnerData);
                // The caller's Params always comes back as "". Whatever the service wrote into
                // par_data_in through its ref parameter is not returned.
                Params = "";
                return obj;
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref par_data_in, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref par_data_in, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Sends a data request. It reconnects and retries only on communication errors; a timeout
        /// is reported through the inactivity message.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] par_data_in;
            if (!(Data is DBNull))
            {
                // This cast runs before the try, so a Data value that is neither DBNull nor
                // object[] raises InvalidCastException directly, not as a COMException.
                par_data_in = (object[])Data;
            }
            else
            {
                par_data_in = new object[1];
                // DBNull input is sent as the one-element array [""].
                par_data_in[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, par_data_in);
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, par_data_in);
            }
            catch (System.TimeoutException tex)
            {
                // The timeout is not retried. The caller sees the exception type name immediately
                // followed by Message.
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Lists the service's provider names. It follows AS_DataRequest's pattern: retry after
        /// reconnect on communication errors, inactivity message on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the provider parameter request, with the same error handling as
        /// AS_GetProviderNames.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards a row request unchanged, with the same error handling as AS_GetProviderNames.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Executes a provider command without any reconnect. Every failure becomes a COMException;
        /// a communication error keeps its own message, not the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                throw new COMException(cex.Message);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Logs in on the current channel. Communication errors and timeouts do not throw: it
        /// returns 0, sets p_data_out to 0 and puts the error text in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so it is kept for InicializaServer even if
                // the login fails.
                g_data_in = p_data_in;
                object[] par_p_data_out;
                // The cast is inside the try, so a non-array input ends in the general clause as a
                // COMException holding only the message.
                object[] par_p_data_in = (object[])p_data_in;
                int pIRes = com.ProgramLogin(par_p_data_in, out par_p_data_out, out p_txtError);
                p_data_out = par_p_data_out;
                return pIRes;
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                // Returning 0 here also keeps InicializaServer from throwing, because it only
                // raises on a result of 1.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;
            }
            catch (System.TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        /// <summary>
        /// Runs the service's generic operation. It never reconnects: communication errors and
        /// timeouts become COMExceptions with the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] inParams;
            if (pDataIN is DBNull)
            {
                // DBNull input is sent as [""].
                inParams = new object[1];
                inParams[0] = "";
            }
            else
            {
                // This cast runs outside the try, so a non-array, non-DBNull input raises
                // InvalidCastException unwrapped.
                inParams = (object[])pDataIN;
            }
            try
            {
                object[] pDataOUTWS;
                int pIRes = com.Generic(inParams, out pDataOUTWS);
                pDataOUT = pDataOUTWS;
                return pIRes;
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Returns the server's date and time. In the error texts from here on, two spaces separate
        /// the exception type name from the message text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Forwards a program code to the service. It has no reconnect, and its error texts match
        /// BuscarFechaServidor's.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Sends the program array and user fields and returns the service's output array as an
        /// object. The cast is inside the try, so a bad input type comes back as a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] par_pArrPrograma = (object[])pArrPrograma;
                object[] par_pDataOUT;
                com.BuscarPathProgramaArreglo(par_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out par_pDataOUT);
                pDataOUT = par_pDataOUT;
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        /// <summary>
        /// Sends the input array and returns the service's integer result. It does not reconnect.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] par_pDataIN = (object[])pDataIN;
                return com.GenerarRMT(par_pDataIN);
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Sends the input array with no result and no reconnect. Its errors follow the same
        /// pattern as GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] par_pDataIN = (object[])pDataIN;
                com.AsignaEmpresa(par_pDataIN);
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Runs a SQL request on the service. A communication error or a timeout triggers one
        /// reconnect and a repeat with the same input.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                var par_pDataIN = (object[])pDataIN;
                object[] par_pDataOUT;
                int resultado = com.EjecutarSQL(par_pDataIN, out par_pDataOUT, out pStError);
                pDataOUT = par_pDataOUT;
                return resultado;
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the locals of the try block are out of scope
                // here. The repeated call is not guarded by the sibling catch clauses.
                var par_pDataIN = (object[])pDataIN;
                object[] par_pDataOUT;
                int resultado = com.EjecutarSQL(par_pDataIN, out par_pDataOUT, out pStError);
                pDataOUT = par_pDataOUT;
                return resultado;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                var par_pDataIN = (object[])pDataIN;
                object[] par_pDataOUT;
                int resultado = com.EjecutarSQL(par_pDataIN, out par_pDataOUT, out pStError);
                pDataOUT = par_pDataOUT;
                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Forwards a processing request. Like ProgramLogin, a communication error or a timeout
        /// returns 0, sets pDataOut to 0 and reports the error text through pStError instead of
        /// throwing.
        /// </summary>
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] par_pDataIn = (object[])pDataIn;
                object[] par_pDataOut;
                int resultado = com.Procesar(par_pDataIn, out par_pDataOut, out pStError);
                pDataOut = par_pDataOut;
                return resultado;
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                pDataOut = 0;
                pStError = cex.Message;
                return 0;
            }
            catch (System.TimeoutException tex)
            {
                pDataOut = 0;
                pStError = tex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        /// <summary>
        /// Queries progress from the service. A communication error or a timeout triggers one
        /// reconnect and a single repeat, as in EjecutarSQL.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] par_pDataIn = (object[])pDataIn;
                object[] par_pDataOut;
                int resultado = com.Progreso(par_pDataIn, out par_pDataOut, out pStError);
                pDataOut = par_pDataOut;
                return resultado;
            }
            catch (System.ServiceModel.FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object[] par_pDataIn = (object[])pDataIn;
                object[] par_pDataOut;
                int resultado = com.Progreso(par_pDataIn, out par_pDataOut, out pStError);
                pDataOut = par_pDataOut;
                return resultado;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] par_pDataIn = (object[])pDataIn;
                object[] par_pDataOut;
                int resultado = com.Progreso(par_pDataIn, out par_pDataOut, out pStError);
                pDataOut = par_pDataOut;
                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Releases the channel if one was ever built. A faulted WCF channel throws on Close, so it
        /// is aborted instead; any other state gets a normal Close.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
    }
}
