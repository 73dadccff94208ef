/*
 * Exposes a session-based WCF app server to COM clients: each public method forwards its arguments
 * to the channel proxy held in com and converts the result back to COM-friendly types. Callers
 * must call Set_Appserver and then ProgramLogin before any other method, because com stays null
 * until Set_Appserver builds it. The endpoint values and the last login input are kept in fields
 * so that InicializaServer can rebuild the channel and log in again when a call fails with
 * CommunicationException; the failed call is then retried once. Server faults, timeouts and any
 * other errors are rethrown as COMException, and Dispose closes or aborts the channel.
 */
using System;

namespace AppServerBridge
{
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using AppServerBridge.ServiceReference;

    /// <summary>
    /// Fixed Guid and ComVisible give COM clients a stable interface identity; these methods are
    /// what a COM client can call by this interface.
    /// </summary>
    [
        Guid("01545E81-6736-4743-9C26-4CEAD0835D8C"),
        ComVisible (true)
    ]

    public interface IComServerBridge
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual builds a class interface from every public member, so COM clients can bind early or
    /// late. The fixed Guid keeps the class identity stable for registration.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("5EE7AD12-471C-461C-BB99-38768C51D147")]
    [ProgId("KBiEnhviBD.KBiEnhvi")]
    public class ComServerBridge : IComServerBridge, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs and replaced on every reconnect. It is cast to
        /// IClientChannel for State, Abort and Close, so it must be a channel object and not just
        /// the contract.
        /// </summary>
        IAppServerWcf com = null;
        private const string SessionExpiredMessage = "Su Sesión ha expirado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer; g_data_out and
        /// g_Txterror only receive the output of that replayed login.
        /// </summary>
        object g_data_in = null;
        object g_data_out = null;
        string g_Txterror = "";
        /// <summary>
        /// Endpoint arguments saved by Set_Appserver so InicializaServer can rebuild an equal
        /// channel.
        /// </summary>
        string g_valueA = "";
        string g_valueB = "";

        #region IAppServer Members

        /// <summary>
        /// Every forwarding method below follows this pattern: call the server and retry once after
        /// InicializaServer on CommunicationException. An exception thrown inside a catch clause,
        /// whether from InicializaServer or from the retry, is not handled by the sibling catch
        /// clauses, so it reaches the COM caller as it was raised.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result becomes DBNull.Value, which COM sees as a null variant instead of
                // an empty one.
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result ?? System.DBNull.Value;
            }
            catch (FaultException ex)
            {
                // This clause must stay before the CommunicationException clause: FaultException
                // derives from CommunicationException, so reversing them would turn every
                // server-side fault into a reconnect and retry.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Esta excepción se detona cuando la máquina no es alcanzable o cuando el canal del cliente se aborta.
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result ?? System.DBNull.Value;
            }
            catch (TimeoutException ex)
            {
                // The type name and the text are joined with no separator, for example
                // "System.TimeoutException" followed directly by the session-expired message.
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The server call needs a non-null command text, so null becomes an empty string.
            if (CommandText == null) CommandText = "";
            if (Params is System.DBNull) Params = "";

            Object[] ParamsConv;
            // The server takes an object array, so a single value is wrapped: "abc" becomes
            // {"abc"}, DBNull becomes "" and then {""}, and an existing array is passed unchanged.
            if (Params is object[] && !(Params is System.DBNull))
                ParamsConv = (object[])Params;
            else
            {
                ParamsConv = new object[1];
                ParamsConv[0] = Params;
            }

            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsConv, ref OwnerData);
                // Whatever the server returns through ParamsConv is discarded; after a successful
                // call the caller always sees Params as an empty string.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Esta excepción se detona cuando la máquina no es alcanzable o cuando el canal del cliente se aborta.
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsConv, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] DataConv;
            // This cast runs before the try, so a Data value that is neither DBNull nor an array
            // raises InvalidCastException straight to the caller instead of a COMException. Null
            // passes the cast and reaches the server as null.
            if (!(Data is System.DBNull))
                DataConv = (Object[])Data;
            else
            {
                // DBNull becomes a one-element array holding an empty string, as in AS_GetRecords.
                DataConv = new object[1];
                DataConv[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, DataConv);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Esta excepción se detona cuando la máquina no es alcanzable o cuando el canal del cliente se aborta.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, DataConv);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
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
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Esta excepción se detona cuando la máquina no es alcanzable o cuando el canal del cliente se aborta.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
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
                // OwnerData is passed by reference, so any value the server sends back replaces
                // the caller's value.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Esta excepción se detona cuando la máquina no es alcanzable o cuando el canal del cliente se aborta.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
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
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Esta excepción se detona cuando la máquina no es alcanzable o cuando el canal del cliente se aborta.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// No value is returned; any results come back only through Params and OwnerData, which the
        /// server may replace.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Esta excepción se detona cuando la máquina no es alcanzable o cuando el canal del cliente se aborta.
                InicializaServer();
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// COM activation needs a public parameterless constructor; no channel exists yet, so
        /// Set_Appserver must be called before any server method.
        /// </summary>
        public ComServerBridge() { }

        /// <summary>
        /// Reconnects with the saved state. Set_Appserver must run first so the replayed login goes
        /// over the new channel. A nonzero login result throws with the server's error text, so no
        /// retry happens on a channel that is not logged in. If ProgramLogin was never called,
        /// g_data_in is null and the login is replayed with null input.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0) throw new COMException(g_Txterror);
        }

        #region Miembros de IComServerBridge

        /// <summary>
        /// The values are saved before the channel is built, so a later reconnect reuses the same
        /// endpoint arguments. The channel being replaced is aborted, which releases it and its
        /// server session at once, even when the connection is already gone.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            if (com != null) ((IClientChannel)com).Abort();
            // All later calls go through this proxy until the next Set_Appserver.
            com = new KactusDiscovery.ServiceWrapper<IAppServerWcf>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Unlike the other methods, a CommunicationException here does not reconnect, so
        /// InicializaServer, which calls this method, cannot start a reconnect loop. Every failure
        /// becomes a COMException carrying only the message, without the type name.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call, so it is kept for later reconnects even if
                // this login fails.
                g_data_in = p_data_in;
                object[] pDataOUT;
                // A non-array p_data_in raises InvalidCastException here, and the general clause
                // turns it into a COMException.
                int res = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Esta excepción se detona cuando la máquina no es alcanzable o cuando el canal del cliente se aborta.
                if (((IClientChannel)com).State != CommunicationState.Opened) throw new COMException(ex.Message);
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            // DBNull becomes {""}. This cast runs outside the try, so a non-array, non-DBNull
            // input reaches the caller as InvalidCastException and not as COMException.
            var pDataINConv = pDataIN is System.DBNull ? new object[1] { "" } : (object[])pDataIN;
            object[] pDataOUTTempo;

            try
            {
                var res = com.Generic(pDataINConv, out pDataOUTTempo);
                // The out value must be set on each path that returns; the throwing paths do not
                // need it.
                pDataOUT = pDataOUTTempo;
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Esta excepción se detona cuando la máquina no es alcanzable o cuando el canal del cliente se aborta.
                InicializaServer();
                var res = com.Generic(pDataINConv, out pDataOUTTempo);
                pDataOUT = pDataOUTTempo;
                return res;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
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
                // The DateTime is marshaled to COM as a DATE value.
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Esta excepción se detona cuando la máquina no es alcanzable o cuando el canal del cliente se aborta.
                InicializaServer();
                return com.BuscarFechaServidor();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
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
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Esta excepción se detona cuando la máquina no es alcanzable o cuando el canal del cliente se aborta.
                InicializaServer();
                com.ActualizarSalidas(pStCodProg);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The retry reuses the same arguments; pDataOUT is set only from the server's output
        /// array.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            // Version Array
            object[] pDataOUTTempo;
            try
            {
                // The cast is inside the try, so a non-array pArrPrograma becomes a COMException
                // whose text starts with "System.InvalidCastException".
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTTempo);
                pDataOUT = pDataOUTTempo;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Esta excepción se detona cuando la máquina no es alcanzable o cuando el canal del cliente se aborta.
                InicializaServer();
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTTempo);
                pDataOUT = pDataOUTTempo;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The server's integer is returned unchanged; this layer gives it no meaning.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Esta excepción se detona cuando la máquina no es alcanzable o cuando el canal del cliente se aborta.
                InicializaServer();
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Nothing is returned; success is shown only by the absence of an exception.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Esta excepción se detona cuando la máquina no es alcanzable o cuando el canal del cliente se aborta.
                InicializaServer();
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] arrResult;
            try
            {
                // pStError is set by the server call itself, which satisfies the out rule on the
                // success path and on the retry path.
                var result = com.EjecutarSQL((object[])pDataIN, out arrResult, out pStError);
                pDataOUT = arrResult;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Esta excepción se detona cuando la máquina no es alcanzable o cuando el canal del cliente se aborta.
                InicializaServer();
                var result = com.EjecutarSQL((object[])pDataIN, out arrResult, out pStError);
                pDataOUT = arrResult;
                return result;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region Miembros de IDisposable

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The channel ends here but com keeps its reference, so a later call on this object fails
        /// on a closed channel instead of a null reference.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted and torn down
                // at once; any other state gets a graceful Close that ends the server session.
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

        #endregion
    }
}
