/*
 * Exposes a remote service to COM clients: AppServerProxy implements the COM interfaces and
 * forwards each call over a WCF channel held in com. Along the way it turns arguments such as
 * DBNull or single values into the object arrays the service contract expects. Set_Appserver must
 * run first to create the channel, and ProgramLogin should follow, because its input is kept and
 * replayed whenever the proxy reconnects. Several methods react to a lost connection or timeout by
 * calling InicializaServer, which rebuilds the channel from the stored host and port, logs in
 * again, and then repeats the original call once. Most other failures are rethrown as COMException
 * so COM callers receive the error text.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using AppServerBridge.ServiceReference;
using KactusDiscovery;
using System.ServiceModel;

namespace AppServerBridge
{
    /// <summary>
    /// COM callers bind to this interface through its fixed Guid; every method except Set_Appserver
    /// is implemented by forwarding to the remote channel.
    /// </summary>
    [ComVisible(true)]
    [Guid("4D4B1709-D28C-4154-AF80-201C4E83ED84")]
    public interface IAppServerProxy
    {
         /// <summary>
         /// Has to be called before any other member, since it creates the channel all the others
         /// use.
         /// </summary>
         void Set_Appserver(string host, string port);
         /// <summary>
         /// Returns 0 with the error text instead of throwing when the connection is lost or times
         /// out.
         /// </summary>
         int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);

         int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, System.String pStParams, System.String pStTipUsua, System.String pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }


    /// <summary>
    /// AutoDual exposes the class's own public members to COM as well as its interfaces, so the
    /// public AS_ methods are reachable from COM too.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("F6FA5ACF-FA28-4503-ABED-B571259EDFEA")]
    [ProgId("KNmJDECeBD.KNmJDECe")]
    public class AppServerProxy : IAppServer, IDisposable, IAppServerProxy

    {
        /// <summary>
        /// Appended directly after an exception's type name when a timeout or lost connection is
        /// reported without a retry.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Created by Set_Appserver and replaced on every reconnect; it is null until the first
        /// Set_Appserver, so calls made earlier end in the catch-all handlers as a COMException.
        /// </summary>
        IAppServerService com;

        /// <summary>
        /// Last ProgramLogin input, replayed by InicializaServer; the out values of that replay
        /// land in g_data_out and g_Txterror, and only the error text is read.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Host and port from the last Set_Appserver, reused by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        private string g_host;
        private string g_port;

        public AppServerProxy()
        {}

        /// <summary>
        /// A null reply is mapped to DBNull.Value so the COM caller gets a null variant. On a lost
        /// connection or timeout the proxy reconnects, logs in again and repeats the call once; an
        /// exception thrown by that repeat leaves this method unchanged.
        /// </summary>
        public Object AS_ApplyUpdates(String ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref  Object OwnerData)
        {
            try
            {
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (System.ServiceModel.FaultException e)
            {
                // This handler comes before the CommunicationException one because FaultException
                // derives from it, so a fault reported by the service is passed on without
                // reconnecting.
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                this.InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (System.TimeoutException timeOutException)
            {
                this.InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (System.Exception e)
            {
                // The message is the exception's full type name joined to its text with no
                // separator, e.g. System.InvalidCastException followed directly by the message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Normalizes arguments for the contract, which takes Params as an object array: a null
        /// CommandText becomes an empty string, and a value that is not an array is wrapped alone,
        /// so Params = 5 is sent as [5]. A lost connection or timeout leads to one reconnect and
        /// retry.
        /// </summary>
        public Object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull is replaced first so the wrap below sends [""] instead of [DBNull].
            if (Params is DBNull)
            {
                Params = "";
            }
            Object[] objParams;
            if (Params is Object[] && !(Params is DBNull))
            {
                objParams = (Object[])Params;
            }
            else
            {
                objParams = new Object[1];
                objParams[0] = Params;
            }

            try
            {
                Object objReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                // The caller's ref Params is reset to an empty string; the array passed by ref to
                // the service is not handed back.
                Params = "";
                return objReturn;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                this.InicializaServer();
                Object objReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return objReturn;
            }
            catch (System.TimeoutException timeOutException)
            {
                this.InicializaServer();
                Object objReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return objReturn;
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Data that is not DBNull must already be an object array, and DBNull is sent as [""].
        /// Only a lost connection triggers a reconnect and a single retry; a timeout is reported
        /// with Message.
        /// </summary>
        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            Object[] objParams;
            if (!(Data is DBNull))
            {
                objParams = (Object[])Data;
            }
            else
            {
                objParams = new Object[1];
                objParams[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, objParams);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, objParams);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Same pattern as AS_DataRequest: one reconnect and retry after a lost connection, while a
        /// timeout becomes a COMException made of the type name and Message.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Reconnects and retries once only for a lost connection; ref OwnerData is passed straight
        /// through to the service.
        /// </summary>
        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Reconnects and retries once only for a lost connection; a timeout is reported with
        /// Message and not retried.
        /// </summary>
        public Object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Never reconnects: a lost connection is rethrown as a COMException carrying the original
        /// message.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                throw new COMException(communicationException.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #region IAppServerProxy Members


        /// <summary>
        /// The input must be an object array. Connection and timeout failures do not throw: the
        /// method returns 0, sets p_data_out to the boxed integer 0 and puts the exception text in
        /// p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so even a failed attempt becomes the login that a later
                // reconnect replays.
                g_data_in = p_data_in;

                Object[] objParams;


                objParams = (Object[])p_data_in;

                Object[] pDataOut;

                int func_return = com.ProgramLogin(objParams, out pDataOut, out p_txtError);

                p_data_out = pDataOut;

                return func_return;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                p_data_out = 0;
                p_txtError = communicationException.Message;

                // InicializaServer treats only a result of 1 as a failed login, so a lost
                // connection during a reconnect's login returns 0 here and the caller goes on to
                // repeat its original call.
                return 0;
            }
            catch (System.TimeoutException timeOutException)
            {
                p_data_out = 0;
                p_txtError = timeOutException.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        #endregion

        /// <summary>
        /// DBNull input is sent as [""]; anything else must be an object array. No reconnect is
        /// attempted: every channel failure becomes a COMException.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] objParams;

            if (pDataIN is DBNull)
            {
                objParams = new Object[1];
                objParams[0] = "";
            }
            else
            {
                objParams = (Object[])pDataIN;
            }


            try
            {
                Object[] pDataOut;

                int func_return = com.Generic(objParams, out pDataOut);
                pDataOUT = pDataOut;
                return func_return;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                throw new COMException(communicationException.GetType().FullName + Message);
            }
            catch (System.TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// No reconnect; each failure becomes a COMException whose text is the type name, two
        /// spaces, then Message or the exception's own text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                throw new COMException(communicationException.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same error handling as BuscarFechaServidor, with no reconnect.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                throw new COMException(communicationException.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The program array is cast inside the try, so an argument that is not an array becomes a
        /// COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                Object[] arrPrograma = (Object[])pArrPrograma;
                Object[] pDataOut;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOut);

                pDataOUT = pDataOut;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                throw new COMException(communicationException.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// The input must be an object array; the integer result is passed back unchanged from the
        /// service.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                Object[] objParams = (Object[])pDataIN;
                return com.GenerarRMT(objParams);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                throw new COMException(communicationException.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// The input must be an object array; failures follow the same two-space message format
        /// with no reconnect.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                Object[] objParams = (Object[])pDataIN;
                com.AsignaEmpresa(objParams);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                throw new COMException(communicationException.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException timeoutException)
            {
                throw new COMException(timeoutException.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }



        /// <summary>
        /// The only IAppServerProxy method that reconnects: after a lost connection or timeout it
        /// rebuilds the channel, logs in again and repeats the query once.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] objParams = (Object[])pDataIN;
                Object[] pDataOut;
                int func_return = com.EjecutarSQL(objParams, out pDataOut, out pStError);

                pDataOUT = pDataOut;

                return func_return;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                this.InicializaServer();
                // The cast is repeated because objParams from the try block is out of scope inside
                // the catch.
                Object[] objParams = (Object[])pDataIN;
                Object[] pDataOut;
                int func_return = com.EjecutarSQL(objParams, out pDataOut, out pStError);

                pDataOUT = pDataOut;

                return func_return;
            }
            catch (System.TimeoutException timeoutException)
            {
                InicializaServer();
                Object[] objParams = (Object[])pDataIN;
                Object[] pDataOut;
                int func_return = com.EjecutarSQL(objParams, out pDataOut, out pStError);

                pDataOUT = pDataOut;

                return func_return;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #region privates
        /// <summary>
        /// Rebuilds the channel from g_host and g_port and replays the stored login. Only a login
        /// result of 1 is raised, as a COMException with the returned error text; any other value
        /// lets the caller go on to its retry. The stored values are meaningful only after
        /// Set_Appserver and ProgramLogin have both run.
        /// </summary>
        private void InicializaServer() 
        {
            // Set_Appserver disposes the current channel first, so the retry runs on a fresh one.
            this.Set_Appserver(this.g_host, this.g_port);
         
            if (ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1) {
                throw new COMException(this.g_Txterror);            
            }
        }

        #endregion
        #region IAppServerProxy Members
        /// <summary>
        /// The arguments are passed unchanged to ServiceWrapper and stored for reconnects. The
        /// earlier channel, if any, is released through Dispose before it is replaced.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            this.g_host = host;
            this.g_port = port;
            this.Dispose();
            this.com = new ServiceWrapper<IAppServerService>(host, port).Channel;
        }
        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        { }

        /// <summary>
        /// A faulted channel must be aborted because Close on it would throw. Any other state is
        /// closed normally, and aborted when Close fails on a lost connection. The cast assumes the
        /// channel object also implements IClientChannel.
        /// </summary>
        public void Dispose()
        {
            // Nothing to release before the first Set_Appserver has created a channel.
            if (com == null)
                return;

            if (((IClientChannel)com).State == CommunicationState.Faulted)
            {
                ((IClientChannel)com).Abort();
            }
            else
            {
                try
                {
                    ((IClientChannel)com).Close();
                }
                catch (CommunicationException)
                {
                    ((IClientChannel)com).Abort();
                }
            }
        }
    }

}
