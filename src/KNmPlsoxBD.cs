/*
 * Exposes a COM-visible object that forwards each call to a sessionful WCF service channel held in
 * com. Incoming COM values (DBNull, untyped objects) are turned into the object arrays the service
 * contract expects, and service exceptions are turned into COMException for the COM caller. A
 * caller must call Set_Appserver first to build the channel, then ProgramLogin, whose input is
 * kept so InicializaServer can rebuild the channel and log in again after a communication failure
 * or timeout. Some calls retry once after such a rebuild, some rebuild and rethrow without
 * retrying, and the rest only rethrow. Dispose closes or aborts whichever channel is current.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.InteropServices;

namespace KNmPlsoxBD
{
    /// <summary>
    /// Parameters are typed object so COM callers can pass variants; the class casts them to
    /// object[] before calling the service.
    /// </summary>
    [ComVisible(true), Guid("0D90F814-B01E-4A0B-9D8D-3A6F3D8C08EC")]
    public interface IKNmPlsox
    {
        /// <summary>
        /// Must be called before any other member, since every call goes through the channel this
        /// creates.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// InicializaServer treats a result of 1 from this method as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}

namespace KNmPlsoxBD
{ 
    /// <summary>
    /// AutoDual gives COM clients a dual class interface, and the ProgId lets them create the
    /// object by name.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("8D858FF0-F1ED-4EFF-A580-10244D603D95"), ProgId("KNmPlsoxBD.KNmPlsox")]
    public class KNmPlsox : IKNmPlsox, Midas.IAppServer, System.IDisposable
    {
        /// <summary>
        /// Starts null; it is replaced by every Set_Appserver call, including the one inside each
        /// reconnect.
        /// </summary>
        private ServiceReference.IAppServerWcf com;

        /// <summary>
        /// Login input from the last ProgramLogin call, replayed by InicializaServer after the
        /// channel is rebuilt.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the login output and error text from the replayed login; InicializaServer
        /// throws g_Txterror when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused to rebuild the channel.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Appended to the exception type name when the connection fails or times out.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;

            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return System.DBNull.Value;
                return result;
            }
            catch (FaultException faultEx)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // first: a fault reported by the service passes its message through unchanged and
                // never triggers a reconnect.
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (CommunicationException ioEx)
            {
                // The channel is rebuilt for the next call, but the update is not repeated: it may
                // have been applied before the connection dropped.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ioEx.GetType().FullName + Message);
            }
            catch (TimeoutException timeEx)
            {
                InicializaServer();
                // The text is the exception type name followed directly by Message with no
                // separator, e.g. "System.TimeoutException" then the inactivity sentence.
                throw new System.Runtime.InteropServices.COMException(timeEx.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {                
                // Also covers calls made before Set_Appserver, where com is null and the
                // NullReferenceException type name heads the text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Normalises COM inputs, fetches records, and on a connection failure or timeout rebuilds
        /// the channel and repeats the read once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // A null command text is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // DBNull is first replaced by "", so the next test wraps it: DBNull becomes the
            // one-element array [""].
            if (Params is System.DBNull) Params = "";
            object[] arrParams;
            // An object[] is passed as is; any other single value such as "x" is wrapped as ["x"].
            if ((Params is object[]) && (!(Params is System.DBNull))) 
                arrParams = (object[])Params;
            else {                
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            object result;
            try
            {
                // The service may rewrite arrParams through ref, but that array is not handed back
                // to the caller.
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // The caller's Params always comes back as "" after a successful read.
                Params = "";
                return result;
            }
            catch (FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (CommunicationException ioEx)
            {
                InicializaServer();
                // The repeated read runs inside the catch, so a second failure leaves this method
                // as its own exception type instead of a COMException.
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException timeEx)
            {
                InicializaServer();
                // A timeout is handled like a dropped connection: reconnect, log in again, and
                // read once more.
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Sends a data request, retrying once after a reconnect on a connection failure but not on
        /// a timeout.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrData;

            // This cast is outside the try, so a non-array Data reaches the caller as an
            // InvalidCastException, not a COMException; DBNull is sent as [""].
            if (!(Data is System.DBNull))
                arrData = (object[])Data;
            else {
                arrData = new object[1];
                arrData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException faultEx)
            {                
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }            
            catch (CommunicationException ioEx)
            {
                InicializaServer();
                // A failure in this retry is not converted to COMException.
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException timeEx)
            {                
                // A timeout does not rebuild the channel; the next call uses the same one.
                throw new System.Runtime.InteropServices.COMException(timeEx.GetType().FullName + Message);
            }            
            catch (System.Exception ex)
            {                
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Takes no arguments; the reconnect-and-retry-once rule matches AS_DataRequest.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException faultEx)
            {                
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }            
            catch (CommunicationException ioEx)
            {
                InicializaServer();
                // Runs once more on the rebuilt, logged-in channel.
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException timeEx)
            {                
                throw new System.Runtime.InteropServices.COMException(timeEx.GetType().FullName + Message);
            }            
            catch (System.Exception ex)
            {                
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference so values the service writes into it reach the caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException faultEx)
            {                
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }            
            catch (CommunicationException ioEx)
            {
                InicializaServer();
                // The retry sends OwnerData as it stands after the failed attempt.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeEx)
            {                
                throw new System.Runtime.InteropServices.COMException(timeEx.GetType().FullName + Message);
            }            
            catch (System.Exception ex)
            {                
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is sent untyped; the contract lists object[] as a known type so array rows can be
        /// serialised.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException faultEx)
            {                
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (CommunicationException ioEx)
            {
                InicializaServer();
                // Retried once after the reconnect, like the other read-style calls.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeEx)
            {                
                throw new System.Runtime.InteropServices.COMException(timeEx.GetType().FullName + Message);
            }            
            catch (System.Exception ex)
            {                
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Runs a provider command; no failure here rebuilds the channel or repeats the command.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException faultEx)
            {                
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (CommunicationException ioEx)
            {                
                // Only the message is passed on here, without the type name or the inactivity
                // text.
                throw new System.Runtime.InteropServices.COMException(ioEx.Message);
            }
            catch (TimeoutException timeEx)
            {                
                throw new System.Runtime.InteropServices.COMException(timeEx.GetType().FullName + Message);
            }            
            catch (System.Exception ex)
            {                
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Logs in on the current channel and records the input for later relogins.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a login that fails here is the one
                // InicializaServer will replay.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException, which the last catch turns into a
                // COMException carrying only the message.
                object[] p_dataIN = (object[])p_data_in;
                object[] p_dataOUT;
                int result = com.ProgramLogin(p_dataIN, out p_dataOUT, out p_txtError);
                p_data_out = p_dataOUT;
                return result;
            }
            catch (FaultException faultEx)
            {                
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }            
            catch (CommunicationException ioEx)
            {
                // A dropped connection is returned, not thrown: result 0, output set to the boxed
                // integer 0, error text in p_txtError. Because InicializaServer only throws on 1,
                // a relogin that cannot connect does not make it throw.
                p_data_out = 0;
                p_txtError = ioEx.Message;
                return 0;
            }            
            catch (TimeoutException timeEx)
            {
                p_data_out = 0;                
                // A timeout is reported the same way, with result 0 and the timeout message.
                p_txtError = timeEx.Message;
                return 0;                
            }            
            catch (System.Exception ex)
            {                
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// Forwards a generic request; a connection failure or timeout is reported to the caller
        /// without rebuilding the channel.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrData;
            // DBNull becomes [""]; any other non-array value throws InvalidCastException outside
            // the try, so it is not converted to COMException.
            if (pDataIN is System.DBNull)
            {
                arrData = new object[1];
                arrData[0] = "";
            } else
                arrData = (object[])pDataIN;
       
            try
            {
                object[] p_dataOUT;
                int result = com.Generic(arrData, out p_dataOUT);
                pDataOUT = p_dataOUT;
                return result;
            }
            catch (FaultException faultEx)
            {                
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (CommunicationException ioEx)
            {                
                // Unlike EjecutarSQL, the channel is left as it is, so the next call may fail the
                // same way.
                throw new System.Runtime.InteropServices.COMException(ioEx.GetType().FullName + Message);
            }
            catch (TimeoutException timeEx)
            {                
                throw new System.Runtime.InteropServices.COMException(timeEx.GetType().FullName + Message);
            }            
            catch (System.Exception ex)
            {                
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time as reported by the service.
        /// </summary>
        public System.DateTime BuscarFechaServidor() 
        {
            try
            {
                return com.BuscarFechaServidor();                
            }
            catch (FaultException faultEx)
            {                
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }            
            catch (CommunicationException ioEx)
            {                
                // From here on the messages put two spaces between the type name and the text,
                // e.g. "System.ServiceModel.CommunicationException  " followed by the inactivity
                // sentence.
                throw new System.Runtime.InteropServices.COMException(ioEx.GetType().FullName + "  " + Message);
            }            
            catch (TimeoutException timeEx)
            {                
                throw new System.Runtime.InteropServices.COMException(timeEx.GetType().FullName + "  " + Message);
            }            
            catch (System.Exception ex)
            {                
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards a program code to the service; it returns nothing and never reconnects.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException faultEx)
            {                
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }            
            catch (CommunicationException ioEx)
            {                
                throw new System.Runtime.InteropServices.COMException(ioEx.GetType().FullName + "  " + Message);
            }            
            catch (TimeoutException timeEx)
            {                
                throw new System.Runtime.InteropServices.COMException(timeEx.GetType().FullName + "  " + Message);
            }            
            catch (System.Exception ex)
            {                
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the program array with parameter, user type and user code strings and returns the
        /// service's output array.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array input comes back as a COMException
                // headed "System.InvalidCastException  ".
                object[] arrPrograma = (object[])pArrPrograma;                
                object[] p_dataOUT;                
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out p_dataOUT);                
                pDataOUT = p_dataOUT;
            }
            catch (FaultException faultEx)
            {
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (CommunicationException ioEx)
            {                
                throw new System.Runtime.InteropServices.COMException(ioEx.GetType().FullName + "  " + Message);                
            }   
            catch (TimeoutException timeEx)
            {                
                throw new System.Runtime.InteropServices.COMException(timeEx.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {                
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the integer the service reports for the request; failures are only converted,
        /// never retried.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {         
            try
            {
                // A DBNull input fails this cast and is reported as a COMException.
                object[] arrData = (object[])pDataIN;
                return com.GenerarRMT(arrData);
            }
            catch (FaultException faultEx)
            {                
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (CommunicationException ioEx)
            {                
                throw new System.Runtime.InteropServices.COMException(ioEx.GetType().FullName + "  " + Message);                
            }            
            catch (TimeoutException timeEx)
            {                
                throw new System.Runtime.InteropServices.COMException(timeEx.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {                
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the input array to the service with no result; failures are converted to
        /// COMException without a reconnect.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrData = (object[])pDataIN;
                com.AsignaEmpresa(arrData);
            }
            catch (FaultException faultEx)
            {                
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }            
            catch (CommunicationException ioEx)
            {                
                throw new System.Runtime.InteropServices.COMException(ioEx.GetType().FullName + "  " + Message);                
            }            
            catch (TimeoutException timeEx)
            {                
                throw new System.Runtime.InteropServices.COMException(timeEx.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {                
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs a SQL request on the service and returns its result, output array and error text.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {            
            try
            {
                object[] arrData = (object[])pDataIN;
                object[] p_dataOUT;
                int result = com.EjecutarSQL(arrData, out p_dataOUT, out pStError);
                pDataOUT = p_dataOUT;
                return result;
            }
            catch (FaultException faultEx)
            {                
                throw new System.Runtime.InteropServices.COMException(faultEx.Message);
            }
            catch (CommunicationException ioEx)
            {
                // The channel is rebuilt for the next call, but the SQL is not run again: a
                // statement that reached the server before the failure would run twice.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ioEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeEx)
            {                
                // A timeout also rebuilds the channel and logs in again before reporting, without
                // running the statement a second time.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(timeEx.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {                
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }        

        /// <summary>
        /// COM creation needs this parameterless constructor; com stays null until Set_Appserver is
        /// called.
        /// </summary>
        public KNmPlsox()
	    {
	    }     

        /// <summary>
        /// Rebuilds the channel from the stored host and port, then replays the stored login on it.
        /// </summary>
        private void InicializaServer()
        {
            // Aborts the old channel and creates a new one, which starts a new session.
            Set_Appserver(g_host, g_port);
            // The login goes through ProgramLogin, so g_data_in is stored again with the same
            // value; any exception it throws leaves this method and replaces the caller's original
            // error.
            if(ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {                      
               // Only a result of exactly 1 is treated as a failed relogin; 0, which ProgramLogin
               // returns on a connection failure or timeout, lets the caller continue.
               throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }    
        }

        /// <summary>
        /// Records host and port for later reconnects, then swaps in a fresh channel.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // The old channel is aborted, not closed, as it may be down, so its session and
            // connection do not stay open.
            if (com != null) ((IClientChannel)com).Abort();
            // The wrapper builds the channel from host and port; the cast to IClientChannel works
            // because WCF channel proxies implement it.
            this.com = new KactusDiscovery.ServiceWrapper<KNmPlsoxBD.ServiceReference.IAppServerWcf>(host, port).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only the current channel is released. Channels replaced by earlier reconnects were
        /// aborted by Set_Appserver.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted and any other
                // is closed.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();            
            }
        
        }
    }    

}
