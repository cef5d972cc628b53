/*
 * Exposes a COM-callable object that relays the IAppServer and IKGnTmarc calls over a
 * session-bound WCF channel and turns most failures into COMException for the COM caller.
 * Set_Appserver must run first to build the channel from its two values, and ProgramLogin after
 * it. Both keep their inputs in fields, so InicializaServer can rebuild the channel and log in
 * again. Seven methods answer a CommunicationException by calling InicializaServer and repeating
 * the call once, and AS_GetRecords does the same for a TimeoutException; the others only wrap the
 * error. Dispose closes the channel, or aborts it when it is faulted.
 */
namespace KGnTmarcBD
{
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using Midas;
    using KactusDiscovery;
    using KGnTmarcBD.ServiceReference;

    [ClassInterface(ClassInterfaceType.AutoDual), Guid("F682F640-11E7-441D-AE54-92A1466EB35C"), ProgId("KGnTmarcBD.KGnTmarc"), ComVisible(true)]
    public class KGnTmarc : IDisposable, IAppServer, IKGnTmarc
    {
        /// <summary>
        /// Appended to the exception type name when a call times out or the channel fails: in
        /// AS_ApplyUpdates it follows "System.TimeoutException" directly, and in ActualizarSalidas
        /// it comes after two spaces.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Service proxy, null until Set_Appserver runs. A call made before then throws a
        /// NullReferenceException, which the last handler of most methods wraps as a COMException.
        /// </summary>
        private IKGnTmarcWCF com;
        /// <summary>
        /// Login input kept by ProgramLogin, so that InicializaServer can replay the same login on
        /// a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output and error text of the replayed login. InicializaServer reads both, and g_Txterror
        /// becomes the COMException message when that login fails.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Arguments of the last Set_Appserver call, reused by InicializaServer to build a
        /// replacement channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Leaves com null; Set_Appserver and ProgramLogin have to be called before any forwarded
        /// operation.
        /// </summary>
        public KGnTmarc()
        {
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so it has to be caught first: a
            // fault reported by the service is passed on, not retried.
            try
            {
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    // A null reply reaches the COM caller as DBNull.Value.
                    return DBNull.Value;
                }
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel, logs in again and repeats the call once. This runs inside
                // the catch block, so an exception from InicializaServer or from the retry is not
                // caught by the handlers below and reaches the caller as thrown.
                this.InicializaServer();
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (TimeoutException exception2)
            {
                // The server may have applied the delta already, so it is not sent again.
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (Exception exception3)
            {
                // Anything else, such as a NullReferenceException when no channel exists yet, is
                // wrapped with its type name prefixed to the message.
                throw new COMException(exception3.GetType().FullName + exception3.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objArray;
            // DBNull becomes a one-element array holding an empty string, so Data = DBNull gives {
            // "" }. Any other value must be an object[]; because this cast sits outside the try
            // block, a wrong type leaves as an InvalidCastException, not as a COMException.
            if (!(Data is DBNull))
            {
                objArray = (object[])Data;
            }
            else
            {
                objArray = new object[] { "" };
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, objArray);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect and retry as AS_ApplyUpdates, reusing the array built
                // above.
                this.InicializaServer();
                return this.com.AS_DataRequest(ProviderName, objArray);
            }
            catch (TimeoutException exception2)
            {
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (Exception exception3)
            {
                throw new COMException(exception3.GetType().FullName + exception3.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                // Unlike the other AS_ methods, a channel failure here is not retried; the command
                // is only reported with the exception's own message.
                throw new COMException(exception2.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + exception4.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // One reconnect and retry; a failure inside this block leaves unwrapped.
                this.InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exception2)
            {
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (Exception exception3)
            {
                throw new COMException(exception3.GetType().FullName + exception3.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException exception2)
            {
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (Exception exception3)
            {
                throw new COMException(exception3.GetType().FullName + exception3.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull parameters become an empty string, which the next line wraps as { "" }.
            if (Params is DBNull)
            {
                Params = "";
            }
            // An object[] is passed unchanged and any other value is wrapped in a one-element
            // array, so Params = 5 gives { 5 }. The service takes the parameters as ref object[].
            object[] objArray = (Params is object[]) && !(Params is DBNull) ? ((object[])Params) : new object[] { Params };
            try
            {
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData);
                // The caller's Params is reset to an empty string after the call, so the array the
                // service hands back through ref does not reach the COM caller; OwnerData and
                // RecsOut do.
                Params = "";
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Only here does a timeout also trigger a reconnect and one retry, the same as a
                // channel failure.
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // One reconnect and retry, with failures in this block escaping unwrapped.
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exception2)
            {
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (Exception exception3)
            {
                throw new COMException(exception3.GetType().FullName + exception3.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                // No retry here: the failure is reported as the exception type name, two spaces
                // and the fixed message.
                throw new COMException(exception2.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + "  " + exception4.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The cast is inside the try block, so a pDataIN that isn't an object[] surfaces
                // as a COMException from the last handler.
                object[] objArray = (object[])pDataIN;
                this.com.AsignaEmpresa(objArray);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + "  " + exception4.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + "  " + exception4.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] objArray;
                object[] objArray2 = (object[])pArrPrograma;
                // The service fills objArray as an out array, which is handed back boxed as object
                // so COM callers receive it through the object out parameter.
                this.com.BuscarPathProgramaArreglo(objArray2, pStParams, pStTipUsua, pStCodUsua, out objArray);
                pDataOUT = objArray;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + "  " + exception4.Message);
            }
        }

        public void Dispose()
        {
            // Close on a faulted WCF channel throws, so a faulted channel is aborted instead; any
            // other state is closed normally. com is not set back to null.
            if (this.com != null)
            {
                IClientChannel channel = (IClientChannel)this.com;
                if (channel.State != CommunicationState.Faulted)
                {
                    channel.Close();
                }
                else
                {
                    channel.Abort();
                }
            }
        }

        /// <summary>
        /// The retry path casts the input again for the new channel; a failed first cast is
        /// wrapped by the last handler as a COMException.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] objArray;
            int num;
            object[] objArray2;
            try
            {
                objArray = (object[])pDataIN;
                // pStError is filled by the service, and pDataOUT receives the returned array as
                // object.
                num = this.com.EjecutarSQL(objArray, out objArray2, out pStError);
                pDataOUT = objArray2;
                return num;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // The channel is rebuilt with a fresh login and the statement is sent once more;
                // an exception here escapes unwrapped.
                this.InicializaServer();
                objArray = (object[])pDataIN;
                num = this.com.EjecutarSQL(objArray, out objArray2, out pStError);
                pDataOUT = objArray2;
                return num;
            }
            catch (TimeoutException exception2)
            {
                // The server may have run the statement already, so it is not run again.
                throw new COMException(exception2.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objArray;
            // As in AS_DataRequest, DBNull becomes { "" } and any other input must be an object[].
            // This cast is outside the try block, so a wrong type is not wrapped.
            if (pDataIN is DBNull)
            {
                objArray = new object[] { "" };
            }
            else
            {
                objArray = (object[])pDataIN;
            }
            try
            {
                object[] objArray3;
                int num = this.com.Generic(objArray, out objArray3);
                pDataOUT = objArray3;
                return num;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                // Generic has no reconnect: a channel failure is reported with the fixed message,
                // joined to the type name without a separator.
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + exception4.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The cast is inside the try block, so a wrong input type is wrapped by the last
                // handler.
                object[] objArray = (object[])pDataIN;
                return this.com.GenerarRMT(objArray);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + "  " + exception4.Message);
            }
        }

        /// <summary>
        /// Called from catch blocks, after a CommunicationException or, in AS_GetRecords, after a
        /// timeout, to rebuild the channel and repeat the login with the stored arguments before
        /// the caller retries.
        /// </summary>
        private void InicializaServer()
        {
            // Replaces the channel; Set_Appserver aborts the previous one.
            this.Set_Appserver(this.g_valueA, this.g_valueB);
            // A login result of 1, or the boxed 0 that ProgramLogin gives out when the server can't be
            // reached, is taken as failure and surfaces the error text; the retry that follows in
            // the caller never runs in that case.
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1 || this.g_data_out is int)
            {
                // Thrown from within the caller's catch block, so this COMException with the login
                // error text reaches the COM caller directly.
                throw new COMException(this.g_Txterror);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            // Service faults are rethrown as COMException, while channel failures and timeouts are
            // returned as a result instead.
            try
            {
                // Stored before the cast so a later reconnect can replay this login; it is kept
                // even if the cast below fails.
                this.g_data_in = p_data_in;
                object[] objArray = (object[])p_data_in;
                object[] objArray2;
                int num = this.com.ProgramLogin(objArray, out objArray2, out p_txtError);
                p_data_out = objArray2;
                return num;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                // Nothing is thrown here: the method returns 0, gives a boxed int 0 as output and
                // the exception message as error text. InicializaServer recognises this case
                // through its int check.
                p_data_out = 0;
                p_txtError = exception2.Message;
                return 0;
            }
            catch (TimeoutException exception3)
            {
                p_data_out = 0;
                p_txtError = exception3.Message;
                return 0;
            }
            catch (Exception exception4)
            {
                // Other errors, an input that isn't an object[] among them, are wrapped with the
                // message only, without the type name.
                throw new COMException(exception4.Message);
            }
        }

        /// <summary>
        /// Builds the service proxy from the two values and keeps them for InicializaServer. The
        /// contract requires a session, so the new channel starts a new session and the login has
        /// to be repeated on it, as InicializaServer does.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_valueA = valueA;
            this.g_valueB = valueB;
            // A channel from an earlier call is released before it is replaced.
            if (this.com != null)
            {
                ((IClientChannel)this.com).Abort();
            }
            // ServiceWrapper decides what the two values mean; this class passes them on and takes
            // the resulting Channel as its proxy.
            ServiceWrapper<IKGnTmarcWCF> wrapper = new ServiceWrapper<IKGnTmarcWCF>(valueA, valueB);
            this.com = wrapper.Channel;
        }
    }
}
