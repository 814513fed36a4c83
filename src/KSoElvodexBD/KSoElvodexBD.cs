/*
 * Acts as a COM-visible adapter that takes calls from a COM client and passes them over a WCF
 * channel to a remote service; these are both the data-provider calls of IAppServer and the
 * application calls of IKSoElvodex. Set_Appserver must run first: it stores the host and port and
 * opens the channel held in com, which every method shares. The input of the last ProgramLogin is
 * kept so that InicializaServer can open a new channel and log in again. Several methods do this
 * after a CommunicationException or TimeoutException and then repeat the call once. Most other
 * failures are rethrown as COMException so the COM caller receives readable error text.
 */
using Midas;
using System;
using KactusDiscovery;
using KSoElvodexBD.ServiceReference;
using System.ServiceModel;

namespace KSoElvodexBD
{
    [System.Runtime.InteropServices.ComVisible(true),
    System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual), 
    System.Runtime.InteropServices.Guid("F00D45F0-6A0B-40B4-A2D5-96BCD23494AF"),
    System.Runtime.InteropServices.ProgId("KSoElvodexBD.KSoElvodex")]
    public class KSoElvodex : IKSoElvodex, IAppServer, IDisposable
    {  
        //--
        //AppServer provider
        //--
        IKSoElvodexWCF com = null;
        /// <summary>
        /// Holds the input of the last ProgramLogin call; InicializaServer sends it again to log in
        /// on a new channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// This field and the next receive the output and error text of the repeated login; only
        /// g_Txterror is read, as the message of the COMException raised when that login returns
        /// nonzero.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Host and port are kept from Set_Appserver so InicializaServer can build the channel
        /// again with the same values.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// Added after the exception type name when a method reports a lost connection or a
        /// timeout; it tells the user that the idle time was exceeded and asks them to log in
        /// again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Sends the change packet to the remote provider and returns its result, with DBNull.Value
        /// in place of null. After a lost connection or a timeout it opens a new channel, logs in
        /// again and repeats the call once.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var results = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (results == null)
                {
                    return System.DBNull.Value;
                }

                return results;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // A fault raised by the service already has a message for the user, so that
                // message is passed on without change.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                // InicializaServer runs before the repeat because the old channel cannot be
                // reused. The repeated call is outside any try, so anything it throws reaches the
                // caller as the original WCF or login exception.
                InicializaServer();
                var results = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (results == null)
                {
                    return System.DBNull.Value;
                }

                return results;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                var results = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (results == null)
                {
                    return System.DBNull.Value;
                }

                return results;
            }
            catch (Exception ex)
            {
                // The message is the exception type name followed directly by its message, with no
                // separator.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Prepares the COM inputs before the call because the service contract takes Params by
        /// reference as an object array. An array is sent as it is, a single value such as 5 is
        /// sent as {5}, and DBNull is sent as {""}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";

            // DBNull is turned into empty text first, so the wrapping below sends it as a
            // one-element array that holds empty text.
            if (Params is System.DBNull)
                Params = "";

            object[] parametros;

            if (Params is object[])
                parametros = (object[])Params;
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }


            object registros;

            try
            {
                // Params is set to empty text after each successful call, so the caller never gets
                // back the parameter values that the service may write into parametros.
                registros = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return registros;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                // Uses the same recovery as AS_ApplyUpdates: open a new channel, log in again and
                // repeat the call once, outside any try.
                InicializaServer();
                registros = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return registros;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                registros = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return registros;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object array. DBNull is sent as {""}. The cast is done before
        /// the try, so any other type throws InvalidCastException directly to the caller, not as a
        /// COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametros;

            if (!(Data is System.DBNull))
                parametros = (object[])Data;
            else
            {
                parametros = new object[1];
                parametros[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Only a lost connection leads to the new login and the single repeat; a timeout
                // is reported with the idle-time message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Handles errors as AS_DataRequest does: one repeat after a new login on a lost
        /// connection, and the type name with the idle-time text on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference in both the first call and the repeat, so the caller
        /// sees whatever the service writes back.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is passed through unchanged; only a lost connection is retried once after a new
        /// login.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never repeats the call: a lost connection is reported with the service's own message,
        /// and a timeout with the idle-time text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        //--
        //Métodos remotos
        //--
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call so InicializaServer can send the same login
                // again. The cast below is inside the try, so input that is not an object array
                // becomes a COMException that holds only the cast error text.
                g_data_in = p_data_in;

                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int results = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;

                return results;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Both branches throw the same COMException, and no reconnect is attempted here.
                if (((System.ServiceModel.IClientChannel)com).State != System.ServiceModel.CommunicationState.Opened)
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                else
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
            }
            catch (System.TimeoutException ex)
            {
                // A timeout is returned rather than thrown: the output becomes 0, the error text
                // becomes the exception message, and the result is 0.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parametros;

            // DBNull becomes {""}. This cast is done before the try, so any other input that is
            // not an array throws InvalidCastException directly to the caller.
            if (pDataIN is System.DBNull)
            {
                parametros = new object[1];
                parametros[0] = "";
            }
            else
                parametros = (object[])pDataIN;

            try
            {
                object[] dtOUT;

                int results = com.Generic(parametros, out dtOUT);

                pDataOUT = dtOUT;

                return results;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Nothing is retried here: both a lost connection and a timeout report the type
                // name followed by the idle-time text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // From here on, the type name and the message are separated by two spaces.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                // The program code is passed to the service as it is; nothing is returned.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so input that is not an object array becomes a
                // COMException that begins with the InvalidCastException type name.
                object[] parametros = (object[])pArrPrograma;
                object[] output;

                com.BuscarPathProgramaArreglo(parametros, pStParams, pStTipUsua, pStCodUsua, out output);
                pDataOUT = output;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                // The integer result of the service is returned without change.
                return com.GenerarRMT(parametros);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The same cast rule applies as in GenerarRMT: input that is not an array is
                // reported through the general catch.
                object[] parametros = (object[])pDataIN;
                com.AsignaEmpresa(parametros);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Among the application methods, only this one repeats the call once after a new login on
        /// both a lost connection and a timeout; pStError is set by whichever service call
        /// completes.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] parametros = (object[])pDataIN;
                object[] dtOUT;
                int results = com.EjecutarSQL(parametros, out dtOUT, out pStError);

                pDataOUT = dtOUT;

                return results;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                // The input is cast again because the variables of the try block are out of scope
                // in this catch. This repeat has no try around it, so its exceptions reach the
                // caller without being wrapped.
                object[] parametros = (object[])pDataIN;
                object[] dtOUT;
                int results = com.EjecutarSQL(parametros, out dtOUT, out pStError);

                pDataOUT = dtOUT;

                return results;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                object[] parametros = (object[])pDataIN;
                object[] dtOUT;
                int results = com.EjecutarSQL(parametros, out dtOUT, out pStError);

                pDataOUT = dtOUT;

                return results;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            // Host and port are saved before the channel is built so InicializaServer can call
            // this method again with the same values.
            g_host = host;
            g_port = port;

            // com is replaced with the new channel from ServiceWrapper, and every later call uses
            // it.
            com = new ServiceWrapper<IKSoElvodexWCF>(host, port).Channel;
        }

        /// <summary>
        /// Reconnects by building a new channel and sending the stored login again. It relies on
        /// values stored by an earlier Set_Appserver and ProgramLogin. A nonzero login result is
        /// raised as a COMException with the service's error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws; otherwise
        /// the channel is closed normally. Nothing is done if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)com).Abort();
                else
                    ((System.ServiceModel.IClientChannel)com).Close();
            }
        }
    }


}
