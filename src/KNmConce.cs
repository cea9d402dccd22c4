/*
 * Exposes IKNmConce and Midas.IAppServer to COM clients by forwarding each call to an IKNmConceWCF
 * channel built from a host and port. Set_Appserver must run before any call and ProgramLogin
 * before any retry, because the class keeps the endpoint and the last login input to rebuild a
 * lost session through InicializaServer. Every method turns a service FaultException into a
 * COMException carrying the server's message. A CommunicationException is rebuilt and retried once
 * in most IAppServer methods and in EjecutarSQL, while the other methods raise a COMException with
 * the inactivity text instead. Only AS_ApplyUpdates, AS_GetRecords and EjecutarSQL also retry
 * after a timeout.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;
using KNmConceBD.ServiceReference;

namespace KNmConceBD
{
    /// <summary>
    /// AutoDual gives COM clients a dual class interface. The fixed GUID and ProgId let them create
    /// the class by name.
    /// </summary>
    [ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
    [GuidAttribute("05CC333E-B61A-4960-958C-9EC4E08BD49B")]
    [ProgIdAttribute("KNmConceBD.KNmConce")]
    [ComVisibleAttribute(true)]
    public class KNmConce : IKNmConce, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Inactivity text appended after the exception's type name when a lost connection or
        /// timeout is reported instead of retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs. A call made before then fails with a
        /// NullReferenceException, which the general catch wraps as a COMException. The same object
        /// is cast to IClientChannel to close or abort it.
        /// </summary>
        private IKNmConceWCF proxy;
        /// <summary>
        /// Last login input as the caller passed it, replayed by InicializaServer on every
        /// reconnect.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        /// <summary>
        /// Receives the error text of a replayed login so InicializaServer can raise it.
        /// </summary>
        private String g_Txterror;
        /// <summary>
        /// Endpoint kept for reconnection, overwritten by each Set_Appserver call.
        /// </summary>
        private string g_host;
        private string g_port;


        /// <summary>
        /// Does not open a channel. COM creation through the ProgId needs this public parameterless
        /// constructor, and Set_Appserver does the setup.
        /// </summary>
        public KNmConce()
        {

        }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint values and replays the last login input.
        /// The service contract requires a session, so a new channel starts with no login state.
        /// Set_Appserver and ProgramLogin must both have run before this is called. A login result
        /// of 1 is raised as a COM error carrying the login's error text.
        /// </summary>
        private void InicializaServer()
        {

            // Replaces the broken channel. Set_Appserver aborts it if closing throws, so a faulted
            // channel does not stop the rebuild.
            Set_Appserver(g_host, g_port);
            // A login that throws a FaultException or another exception raises a COMException here
            // instead of returning 1.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // Thrown from inside the caller's catch block, so the caller's retry never runs
                // and this error reaches the COM client.
                throw new COMException(g_Txterror);
            }
        }


        /// <summary>
        /// Both values are kept so InicializaServer can build a new channel later. Calling this
        /// again closes the previous channel before replacing it, or aborts it when it is faulted
        /// or its connection is lost.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            if (proxy != null)
            {
                try
                {
                    ((IClientChannel)proxy).Close();
                }
                catch (Exception)
                {
                    ((IClientChannel)proxy).Abort();
                }
            }
            // ServiceWrapper builds the channel from the two strings. Its Channel must also
            // implement IClientChannel for the casts in Set_Appserver and Dispose.
            proxy = new ServiceWrapper<IKNmConceWCF>(host, port).Channel;
           
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        #region IAppServer Members
        /// <summary>
        /// Retries once after a lost connection or a timeout. ErrorCount and OwnerData then come
        /// from the second call.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object rs;
            try
            {
                rs = proxy.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM marshals as a null variant rather
                // than an empty one.
                if (rs == null) { return DBNull.Value; } else { return rs; }
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // This catch must precede CommunicationException because FaultException derives
                // from it. It keeps only the server's message, with no type name.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // If the retried call fails again, that exception is raised from the catch block
                // unwrapped, not as a COMException.
                InicializaServer();
                rs = proxy.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rs == null) { return DBNull.Value; } else { return rs; }
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                rs = proxy.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rs == null) { return DBNull.Value; } else { return rs; }
            }
            catch (Exception ex)
            {
                // Type name and message are joined with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }


        }

        /// <summary>
        /// Normalizes the COM arguments before the call so the service always receives a string
        /// command and an object[] of parameters.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
            {
                Params = "";
            }
            Object[] objParams;
            if (Params is Object[])
                objParams = (Object[])Params;
            else
            {
                objParams = new Object[1];
                objParams[0] = Params;
            }
            object rs;
            try
            {
                // Params is set to "" after the call, so the caller's ref Params receives an empty
                // string rather than the array the service writes back into objParams.
                rs = proxy.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData); Params = "";
                return rs;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                rs = proxy.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData); Params = "";
                return rs;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                rs = proxy.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData); Params = "";
                return rs;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Any Data other than DBNull must be an object[]. The cast runs outside the try, so a
        /// wrong type reaches the caller as a raw InvalidCastException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] objData;
            if (!(Data is DBNull))
            {
                objData = (Object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array {""}.
                objData = new Object[1];
                objData[0] = "";
            }
            try
            {
                return proxy.AS_DataRequest(ProviderName, objData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Only a lost connection is retried here. A timeout is reported with the
                // inactivity text.
                InicializaServer();
                return proxy.AS_DataRequest(ProviderName, objData);
            }
            catch (System.TimeoutException ex)
            {
                // With no separator, the text reads as the type name immediately followed by the
                // inactivity message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Takes no input, so a retry after reconnecting simply repeats the same call.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return proxy.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return proxy.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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
                // OwnerData passes by reference both to the service and back to the COM caller.
                return proxy.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return proxy.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row passes to the service uncast, unlike Data in AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return proxy.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return proxy.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never retries. A lost connection is reported with the exception's own message, and a
        /// timeout with the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                proxy.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region IKNmConce Members

        /// <summary>
        /// g_data_in is stored before the cast, so InicializaServer replays exactly what the caller
        /// last passed here. A communication error or timeout during login does not throw: it
        /// returns 1 with the exception text in p_txtError, which InicializaServer then raises.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // A p_data_in that is not an object[] fails here and is reported through the last
                // catch as a COMException with the message only.
                Object[] objpData_IN = (Object[])p_data_in;
                Object[] objData_OUT;
                int result = proxy.ProgramLogin(objpData_IN, out objData_OUT, out p_txtError);
                p_data_out = objData_OUT;
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // A FaultException during login is thrown rather than returned as 1, so
                // InicializaServer passes it on unchanged.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The boxed 0 is not an array, so callers should check the return value before
                // reading p_data_out.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Never retries, so a lost connection or timeout surfaces as a COMException with the
        /// inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] IN;
            if (pDataIN is DBNull)
            {
                IN = new Object[1];
                IN[0] = "";
            }
            else
            {
                IN = (Object[])pDataIN;
            }
            try
            {
                Object[] OUT;
                int result = proxy.Generic(IN, out OUT);
                pDataOUT = OUT;
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// From this method onward, reported errors put two spaces between the type name and the
        /// text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return proxy.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Reports a lost session as inactivity, even though the connection could be
                // rebuilt.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // A string argument needs no conversion, so only the exception mapping applies.
                proxy.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // The cast runs inside the try, so a non-array argument becomes a COMException
                // from the last catch.
                Object[] IN = (Object[])pArrPrograma;
                Object[] OUT;
                proxy.BuscarPathProgramaArreglo(IN, pStParams, pStTipUsua, pStCodUsua, out OUT);
                pDataOUT = OUT;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // The service's integer result returns to the COM caller unchanged.
                Object[] IN = (Object[])pDataIN;
                return proxy.GenerarRMT(IN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // As in GenerarRMT, a wrong input type is reported as a COMException, not a raw
                // cast error.
                Object[] IN = (Object[])pDataIN;
                proxy.AsignaEmpresa(IN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The only IKNmConce method besides ProgramLogin that reconnects, and it retries after a
        /// timeout as well as after a lost connection.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] IN = (Object[])pDataIN;
                Object[] OUT;
                int result = proxy.EjecutarSQL(IN, out OUT, out pStError);
                pDataOUT = OUT;
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                // The input is cast again because IN and OUT declared in the try block are out of
                // scope in this handler.
                Object[] IN = (Object[])pDataIN;
                Object[] OUT;
                int result = proxy.EjecutarSQL(IN, out OUT, out pStError);
                pDataOUT = OUT;
                return result;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                Object[] IN = (Object[])pDataIN;
                Object[] OUT;
                int result = proxy.EjecutarSQL(IN, out OUT, out pStError);
                pDataOUT = OUT;
                return result;
            }
            catch (Exception ex)
            {
                // A failure in a retried call is not routed here. It is raised from the handler
                // that made the retry.
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            // proxy stays null if Set_Appserver never ran, and then Dispose does nothing.
            if (proxy != null)
            {
                IClientChannel channel = (IClientChannel)proxy;
                // Close on a faulted channel would throw, so a faulted channel is aborted instead.
                // Unlike Set_Appserver, an exception from Close is not caught here.
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
        #endregion
    }
}
