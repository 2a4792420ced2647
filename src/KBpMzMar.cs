/*
 * Exposes a remote WCF service to COM clients. Each public method turns COM-style object arguments
 * into object[], forwards them over the channel held in com, and rethrows faults and failures as
 * COMException. Set_Appserver must run before any other call, because it creates the channel. The
 * server names it stores and the payload ProgramLogin stores are what InicializaServer replays to
 * reconnect. Some methods reconnect and retry once after a failure, while the others only
 * translate the exception. Dispose closes or aborts whatever channel is current.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KBpMzMarBD
{
    /// <summary>
    /// AutoDual makes COM generate a class interface covering the public members, so one ProgId
    /// serves both the Midas.IAppServer methods and the IServerBridge methods.
    /// </summary>
    [ComVisible(true)]
    [Guid("7EE1DC5D-E7F8-4E76-8AC6-50E5F2414C16")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KBpMzMarBD.KBpMzMar")]
    public class KBpMzMar : IServerBridge, Midas.IAppServer,IDisposable
    {
        /// <summary>
        /// Every forwarding method reads this field fresh, so a reconnect inside a catch block
        /// takes effect for the retry that follows it.
        /// </summary>
        private KBpMzMarBD.ServiceReference.IKBpMzMarWCF com;
        /// <summary>
        /// Set by ProgramLogin before the remote call, so it holds the last payload even when that
        /// login failed.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Receive the output and error text of a reconnect login. g_Txterror becomes the
        /// COMException message when that login returns 1.
        /// </summary>
        private Object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and service names from the last Set_Appserver call, which InicializaServer passes
        /// back to build a new channel.
        /// </summary>
        private string g_servidor;
        private string g_servicio;

        /// <summary>
        /// The Spanish inactivity message appended to an exception's type name in place of the
        /// exception's own text. The Midas methods join the two with no separator, and most
        /// Generales methods put two spaces between them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves com null, so Set_Appserver has to run before any forwarding method.
        /// </summary>
        public KBpMzMar() { }

        /// <summary>
        /// Rebuilds the channel from the stored values, then logs in again with the stored payload.
        /// A login result of 1 is raised as a COMException carrying its error text.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver replaces com here, and the caller's retry then runs on the new
            // channel.
            Set_Appserver(g_servidor, g_servicio);
            // ProgramLogin returns 1 on a communication or timeout failure too, so a failed
            // reconnect throws here with the exception's text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Calling this again aborts the previous channel, which is often faulted, before replacing
        /// it.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            g_servidor = pStServidor;
            g_servicio = pStServicio;
            // On the first call com is null and nothing is aborted. Abort is used rather than
            // Close because Close throws on a faulted channel.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The channel comes from a new ServiceWrapper built from the two names. The wrapper
            // object itself is not kept, only its Channel.
            com = new KactusDiscovery.ServiceWrapper<KBpMzMarBD.ServiceReference.IKBpMzMarWCF>(pStServidor, pStServicio).Channel;
        }

        #region Midas

        /// <summary>
        /// If the call fails with a communication error, it reconnects and tries exactly once more.
        /// An exception from that second attempt is not wrapped and reaches COM as it is. A timeout
        /// is not retried, because the server may already have applied the changes.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object Resultado;

            try
            {
                Resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, which COM interop marshals as a null
                // variant rather than an empty one.
                if (Resultado == null) { return System.DBNull.Value; } else { return Resultado; }
            }
            catch (FaultException Ex)
            {
                // Fault messages pass through unchanged, while the other catches prefix the
                // exception's type name.
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                // ErrorCount and OwnerData now come from this second call.
                Resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Resultado == null) { return System.DBNull.Value; } else { return Resultado; }
            }
            catch (TimeoutException Ex)
            {
                // The timeout's own message is dropped, so the text reads as
                // "System.TimeoutException" directly followed by Message.
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] g_params;
            object Resultado;

            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull becomes "", which the next check wraps, so DBNull is sent as [""].
            if (Params is System.DBNull)
            {
                Params = "";
            }
            // The contract takes object[]. An array passes through as it is, and a scalar such as
            // 5 is sent as [5].
            if (Params is object[])
            {
                g_params = (object[])Params;
            }
            else
            {
                g_params = new object[1]; g_params[0] = Params;
            }
            try
            {
                Resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref g_params, ref OwnerData);
                // Params is reset to an empty string after the call, so anything the server writes
                // back into g_params is not handed to the COM caller.
                Params = "";
                return Resultado;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                Resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref g_params, ref OwnerData);
                Params = "";
                return Resultado;
            }
            catch (TimeoutException )
            {
                InicializaServer();
                Resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref g_params, ref OwnerData);
                Params = "";
                return Resultado;
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }


        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] g_data;

            // DBNull Data is sent as [""]. Any other value is cast straight to object[].
            if (!(Data is System.DBNull))
            {
                g_data = (object[])Data;
            }
            else
            {
                g_data = new object[1]; g_data[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, g_data);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once, as the other Midas reads do. An exception from the
                // retry reaches COM unwrapped.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, g_data);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException )
            {
                // Same single reconnect-and-retry as AS_DataRequest.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException )
            {
                // OwnerData is passed by ref again to the retry.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException )
            {
                // Row, RequestType and OwnerData are resent as they stand after the first attempt.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        #endregion

        #region Generales
        /// <summary>
        /// Stores the raw input before casting, so InicializaServer can replay it later. A
        /// communication error or timeout returns 1 with the exception text in p_txtError instead
        /// of throwing.
        /// </summary>
        public int ProgramLogin(object p_data_in, out Object p_data_out, out string p_txtError)
        {
            object[] g_data_in;
            object[] g_data_out;

            try
            {
                this.g_data_in = p_data_in;
                // A non-array payload fails this cast, and the general catch turns it into a
                // COMException carrying only the message.
                g_data_in = (Object[])p_data_in;
                int resultado = com.ProgramLogin(g_data_in, out g_data_out, out p_txtError);
                p_data_out = g_data_out;
                return resultado;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // p_data_out is set to 0, not an array, so callers must check for the return value
                // 1 before reading it. InicializaServer relies on that 1 to detect a failed
                // reconnect.
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 1;
            }
            catch (TimeoutException Ex)
            {
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 1;
            }
            catch (Exception Ex)
            {
                // Unlike most other methods, no type name is prefixed here.
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] g_pDataIn;

            // DBNull input is sent as [""], the same as in AS_DataRequest.
            if (pDataIN is System.DBNull)
            {
                g_pDataIn = new object[1];
                g_pDataIn[0] = "";
            }
            else
            {
                g_pDataIn = (object[])pDataIN;
            }

            try
            {
                object[] g_data;
                int resultado = com.Generic(g_pDataIn, out g_data);
                pDataOUT = g_data;
                return resultado;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // Nothing is retried here: a communication error gets the same inactivity message
                // as a timeout.
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public DateTime BuscarFechaServidor() {
            try {
                // Returns the server's DateTime as the service gives it.
                return com.BuscarFechaServidor();
            } catch (FaultException Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            } catch (CommunicationException Ex) {
                // From here on the type name and the text are joined with two spaces.
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            } catch (TimeoutException Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            } catch (Exception Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg) {
            try {
                // Every failure becomes a COMException, and no path reconnects.
                com.ActualizarSalidas(pStCodProg);
            } catch (FaultException Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            } catch (CommunicationException Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            } catch (TimeoutException Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            } catch (Exception Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT) {
            object[] g_ArrPrograma;
            try {
                // The cast sits inside the try, so a non-array pArrPrograma surfaces as a
                // COMException prefixed with System.InvalidCastException.
                g_ArrPrograma = (Object[])pArrPrograma;
                object[] g_data;
                com.BuscarPathProgramaArreglo(g_ArrPrograma, pStParams, pStTipUsua, pStCodUsua, out g_data);
                // pDataOUT is set only on success, because every catch throws.
                pDataOUT = g_data;
            } catch (FaultException Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            } catch (CommunicationException Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            } catch (TimeoutException Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            } catch (Exception Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public int GenerarRMT(Object pDataIN) {
            Object[] g_data;
            try {
                g_data = (Object[])pDataIN;
                // Returns the service's integer result unchanged.
                return com.GenerarRMT(g_data);
            } catch (FaultException Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            } catch (CommunicationException Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            } catch (TimeoutException Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            } catch (Exception Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN) {
            object[] g_data;
            try {
                // As in GenerarRMT, a cast failure becomes a COMException through the general
                // catch.
                g_data = (object[])pDataIN;
                com.AsignaEmpresa(g_data);
            } catch (FaultException Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            } catch (CommunicationException Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            } catch (TimeoutException Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            } catch (Exception Ex) {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

            /// <summary>
            /// Retries once after a communication error, recasting pDataIN. As in the Midas methods,
            /// an exception from the retry is not wrapped. A timeout is not retried, because the
            /// server may already have run the statement.
            /// </summary>
            public int EjecutarSQL(System.Object pDataIN, out System.Object pDataOUT,out string pStError)
        {
            object[] g_data;

            try
            {
                // The cast is inside the try, so an InvalidCastException reaches the general catch
                // and is not retried.
                g_data = (object[])pDataIN;
                object[] g_data_out;
                int resultado = com.EjecutarSQL(g_data , out g_data_out, out pStError);
                pDataOUT = g_data_out;
                return resultado;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The cast is repeated because g_data from the try block is not definitely
                // assigned inside the catch.
                g_data = (object[])pDataIN;
                object[] g_data_out;
                // pDataOUT and pStError come from this second call. If the reconnect login returns
                // 1, InicializaServer has already thrown and this line is not reached.
                int resultado = com.EjecutarSQL(g_data, out g_data_out, out pStError);
                pDataOUT = g_data_out;
                return resultado;
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }

         #endregion

        #region IDisposable Members

    public void Dispose()
        {
            // Before Set_Appserver runs com is null, and there is nothing to release.
            if (com != null)
            {

                // Close throws on a faulted channel, so a faulted channel is aborted, and any
                // other channel is closed normally. com is not cleared afterwards.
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

        private void OnChannelFaulted(object sender, EventArgs e) {
        }

        #endregion
    }
}
