/*
 * Exposes a remote service to COM clients. Each method forwards its arguments over a session
 * channel to the matching service operation, turns variant inputs such as DBNull or single values
 * into object arrays, and reports failures as COMException. Set_Appserver must run first, because
 * it builds the channel held in com and records the host and service. ProgramLogin then stores its
 * input so that InicializaServer can rebuild the channel and log in again. AS_GetRecords,
 * AS_DataRequest, AS_GetProviderNames, AS_GetParams, AS_RowRequest and EjecutarSQL use that to
 * retry once after a lost connection, while the others fail at once, and Dispose closes or aborts
 * the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KBpGapprBD
{
    /// <summary>
    /// AutoDual exposes the class's public members to COM as a dual interface alongside IKBpGappr,
    /// and the ProgId lets late-bound clients create the object by name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("F9CBC615-D3E9-4514-9E06-7D97D51F4E1A")]
    [ProgId("KBpGapprBD.KBpGappr")]
    public class KBpGappr : IKBpGappr, Midas.IAppServer, IDisposable

    {
        /// <summary>
        /// Null until Set_Appserver runs. A call made earlier throws NullReferenceException inside
        /// its try, which reaches the caller as a COMException. It is cast to IClientChannel
        /// whenever the channel has to be aborted or closed.
        /// </summary>
        private KBpGapprBD.ServiceReference.IKBpGapprWCF com;


        /// <summary>
        /// Last login input, kept by ProgramLogin so that InicializaServer can replay the same
        /// login on a new channel.
        /// </summary>
        object g_data_in;

        /// <summary>
        /// Targets for the outputs of a replayed login. Only g_Txterror is read afterwards, as the
        /// message thrown when that login returns 1.
        /// </summary>
        object g_data_out;

        string g_Txterror;

        /// <summary>
        /// Endpoint arguments from the last Set_Appserver call, reused when InicializaServer
        /// rebuilds the channel.
        /// </summary>
        string g_host;

        string g_service;

        /// <summary>
        /// Appended straight after an exception's full type name: with no separator in some methods
        /// and two spaces in others. The COM caller sees the type name followed by this text
        /// instead of the original message.
        /// </summary>
        string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves the channel unset. COM creates the object through this parameterless constructor,
        /// so all setup happens in Set_Appserver.
        /// </summary>
        public KBpGappr()

        {
        }

        /// <summary>
        /// Rebuilds the channel from g_host and g_service and logs in again with g_data_in, so it
        /// depends on Set_Appserver and ProgramLogin having run earlier. The retrying catch blocks
        /// call it just before repeating their request once.
        /// </summary>
        void InicializaServer()
        {
            this.Set_Appserver(g_host,g_service);
            // Passing g_data_out and g_Txterror as out targets means each replay overwrites the
            // results of the previous one.
            int resp = this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            // A result of 1, which ProgramLogin also returns after a communication or timeout
            // failure, is treated as a failed login and surfaced with the error text. Any other
            // value lets the caller go on to retry.
            if (resp == 1) { throw new COMException(g_Txterror); }
        }

        /// <summary>
        /// InicializaServer also calls this with the stored values, which rewrites the same fields
        /// before the channel is replaced.
        /// </summary>
        public void Set_Appserver(string host, string service)
        {
            g_host = host;
            g_service = service;
            // Aborts the previous channel, which may be broken, before replacing it. Every later
            // call, including retries, goes through this field.
            if (com != null) ((IClientChannel)com).Abort();
            // InicializaServer follows this with ProgramLogin, so a fresh channel is logged in
            // again before any retried request uses it.
            com = new KactusDiscovery.ServiceWrapper<KBpGapprBD.ServiceReference.IKBpGapprWCF>(host, service).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region METODOS GENERALES

        /// <summary>
        /// Forwards a delta to the server and returns its reply. No failure here leads to a retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // OwnerData goes to the service by reference, so whatever the service puts into it
                // comes back to the COM caller.
                object response = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply is handed back as DBNull.Value, so the COM caller receives DBNull
                // rather than null.
                return response == null ? DBNull.Value : response;
            }
            catch (FaultException wcfEx)
            {
                // This catch comes before CommunicationException because FaultException derives
                // from it. A fault reported by the server is passed on with only its message and
                // is never retried, and every method below keeps the same order.
                throw new COMException(wcfEx.Message);
            }
            catch (CommunicationException commEx)
            {
                // Not resent: the server may have applied the delta before the connection was lost.
                throw new COMException(commEx.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                // Any other exception is reported as its full type name followed directly by its
                // message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Fetches records for a provider after normalizing the variant arguments, and retries once
        /// after either a communication failure or a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // DBNull becomes an empty string, which the next step wraps, so the server receives an
            // array holding one empty string rather than DBNull.
            if (Params is DBNull) Params = "";

            object[] parametrosAPasar;
            // The contract needs object[]. An array passes through as is and any single value is
            // wrapped, so Params = 7 becomes a one-element array holding 7.
            if (Params is object[])
            {
                parametrosAPasar = (object[])Params;
            }
            else
            {
                parametrosAPasar = new object[1];
                parametrosAPasar[0] = Params;
            }

            try
            {
                object response = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametrosAPasar, ref OwnerData);
                // Params always goes back to the caller as an empty string. Whatever the service
                // wrote into parametrosAPasar is not copied back.
                Params = "";
                return response;
            }
            catch (FaultException wcfEx)
            {
                throw new COMException(wcfEx.Message);
            }
            catch (CommunicationException)
            {
                // The retry reuses the same parametrosAPasar and OwnerData. If InicializaServer or
                // this second call throws, the exception leaves the method as it was thrown,
                // because sibling catch clauses do not cover code inside a catch.
                InicializaServer();
                object response = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametrosAPasar, ref OwnerData);
                Params = "";
                return response;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object response = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametrosAPasar, ref OwnerData);
                Params = "";
                return response;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Sends a data request for a provider. It retries once only after a communication failure,
        /// and a timeout is reported rather than retried.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] p;
            // Any value other than DBNull is cast to object[] before the try, so a non-array value
            // raises InvalidCastException rather than a COMException. DBNull is sent as an array
            // holding one empty string.
            if (Data is DBNull == false) { p = (object[])Data; }
            else { p = new object[1]; p[0] = ""; }

            try
            {
                // The service reply is returned as is, null included, unlike AS_ApplyUpdates.
                return this.com.AS_DataRequest(ProviderName, p);
            }
            catch (FaultException wcfEx)
            {
                throw new COMException(wcfEx.Message);
            }
            catch (CommunicationException)
            {
                // Retried once on a new, logged-in channel. An error during the retry is not
                // wrapped.
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, p);
            }
            catch (TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Lists the provider names, with the same single retry after a communication failure as
        /// AS_DataRequest.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException wcfEx)
            {
                throw new COMException(wcfEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Fetches a provider's parameters. OwnerData travels by reference, and after a
        /// communication failure it is sent again with whatever value it holds at that point.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException wcfEx)
            {
                throw new COMException(wcfEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Requests row data for a provider, with one retry after a communication failure and none
        /// after a timeout.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException wcfEx)
            {
                throw new COMException(wcfEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Runs a provider command with no retry. Params and OwnerData are passed through by
        /// reference without conversion.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException wcfEx)
            {
                throw new COMException(wcfEx.Message);
            }
            catch (CommunicationException commEx)
            {
                // A communication failure here carries its own message, not the type name and
                // inactivity text used by the other methods.
                throw new COMException(commEx.Message);
            }
            catch (TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        #endregion

        #region METODOS ESPECIFICOS


        /// <summary>
        /// Logs in with the given data and returns the server's result code, which InicializaServer
        /// treats as a failure when it is 1.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so InicializaServer will replay exactly this input
                // later, even when the cast below fails.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException inside the try, and the last catch
                // turns it into a COMException carrying only its message.
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int result = this.com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return result;
            }
            catch (FaultException wcfEx)
            {
                throw new COMException(wcfEx.Message);
            }
            catch (CommunicationException commEx)
            {
                // Communication and timeout failures do not throw here. They return 1, a failed
                // login, with the exception text.
                p_data_out = 0;
                p_txtError = commEx.Message;
                return 1;
            }
            catch (TimeoutException timeEx)
            {
                p_data_out = 0;
                p_txtError = timeEx.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // The type name is left out here, unlike in most other methods.
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Runs the general-purpose service call. DBNull input is sent as a one-element array
        /// holding an empty string, and any other value must already be an object[]. Failures are
        /// never retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] param;
            // This conversion happens before the try, so an InvalidCastException from a non-array
            // input is not turned into a COMException.
            if (pDataIN is DBNull) { param = new object[1]; param[0] = ""; }
            else { param = (object[])pDataIN; }

            try
            {
                object[] pResult;
                int result = this.com.Generic(param, out pResult);
                pDataOUT = pResult;
                return result;
            }
            catch (FaultException wcfEx)
            {
                throw new COMException(wcfEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. All failures, lost connections included, are thrown
        /// as COMException without a retry, with two spaces between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException wcfEx)
            {
                throw new COMException(wcfEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
    
        /// <summary>
        /// Sends a program code to the service and gets nothing back. Failures are reported as in
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException wcfEx)
            {
                throw new COMException(wcfEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the program array with the parameter string and user fields, and returns the
        /// service's array through pDataOUT. A non-array pArrPrograma fails inside the try and is
        /// reported as a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pPrograma = (object[])pArrPrograma;

                object[] pathStlArr;
                this.com.BuscarPathProgramaArreglo(pPrograma, pStParams, pStTipUsua, pStCodUsua, out pathStlArr);
                pDataOUT = pathStlArr;
            }
            catch (FaultException wcfEx)
            {
                throw new COMException(wcfEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Casts the input to object[] and returns the service's integer result unchanged, with no
        /// retry.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pStCodTra = (object[])pDataIN;
                return this.com.GenerarRMT(pStCodTra);
            }
            catch (FaultException wcfEx)
            {
                throw new COMException(wcfEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same cast and error handling as GenerarRMT, with no value returned.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pStCodTra = (object[])pDataIN;
                this.com.AsignaEmpresa(pStCodTra);
            }
            catch (FaultException wcfEx)
            {
                throw new COMException(wcfEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Ejecuta una sentencia sql
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // Returns the service's result code together with its output array and error text.
            // After a communication failure or a timeout it logs in again and sends the same input
            // once more.
            try
            {
                object[] pSql = (object[])pDataIN;
                object[] pResult;
                int result = this.com.EjecutarSQL(pSql, out pResult, out pStError);
                pDataOUT = pResult;
                return result;
            }
            catch (FaultException wcfEx)
            {
                throw new COMException(wcfEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again because pSql from the try block is out of scope in this
                // catch.
                object[] pSql = (object[])pDataIN;
                object[] pResult;
                int result = this.com.EjecutarSQL(pSql, out pResult, out pStError);
                pDataOUT = pResult;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pSql = (object[])pDataIN;
                object[] pResult;
                int result = this.com.EjecutarSQL(pSql, out pResult, out pStError);
                pDataOUT = pResult;
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same shape as EjecutarSQL but with no retry: every failure becomes a COMException.
        /// </summary>
        public int DiviPol(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pSql = (object[])pDataIn;
                object[] pResult;
                int result = this.com.DiviPol(pSql, out pResult, out pStError);
                pDataOut = pResult;
                return result;
            }
            catch (FaultException wcfEx)
            {
                throw new COMException(wcfEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Releases the channel, and does nothing when Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                IClientChannel channel = (IClientChannel)this.com;
                // Close on a faulted channel throws, so a faulted channel is aborted instead. A
                // channel in any other state gets a normal close.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
        #endregion
    }
}
