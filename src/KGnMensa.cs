/*
 * Exposes a COM object that forwards COM calls to a sessionful WCF service through the single
 * channel held in com, turning results and errors into forms COM clients can take. Set_Appserver
 * must run first to build the channel. ProgramLogin should come next, since it records the login
 * input that later reconnects replay. Some operations catch CommunicationException, rebuild the
 * channel through InicializaServer (Set_Appserver with the stored values plus a repeated login)
 * and send the call once more. The others turn each failure straight into a COMException. Dispose
 * closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KGnMensaBD.ServiceReference;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting;
 
namespace KGnMensaBD
{
    /// <summary>
    /// Registered for COM under a fixed ProgID and GUID with an AutoDual class interface, so both
    /// late-bound and early-bound clients see its public methods. It implements IKGnMensa and
    /// Midas.IAppServer by delegating each operation to the WCF proxy.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KGnMensaBD.KGnMensa")]
    [Guid("53DF3101-F93B-4E37-A952-4C267EA3452D")]
    public class KGnMensa : IKGnMensa, Midas.IAppServer, System.IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, and replaced on every Set_Appserver call, including
        /// reconnects. Any other method called first hits a NullReferenceException, which most
        /// methods wrap in a COMException.
        /// </summary>
        private KGnMensaBD.ServiceReference.IKGnMensaWCF com;
        /// <summary>
        /// g_data_in holds the input ProgramLogin last received. g_data_out and g_Txterror only
        /// receive the outputs of the login that InicializaServer replays, and g_Txterror becomes
        /// the COMException text if that login returns 1.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
		/// <summary>
		/// Arguments of the last Set_Appserver call, kept so InicializaServer can rebuild an
		/// equivalent channel.
		/// </summary>
		private string g_valueA;
        private string g_valueB;
       
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            // FaultException derives from CommunicationException, so its handler must come before
            // the reconnect handler. Otherwise a fault raised by the service itself would trigger
            // a reconnect and a resend instead of reaching the caller as a COMException.
            try
            {
                object dato = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result reaches the COM caller as DBNull.Value, which marshals as a null
                // variant.
                if (dato == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return dato;
                }
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                // The channel is rebuilt, the login replayed and the update sent once more. An
                // exception from this second attempt is thrown inside the catch block, so it skips
                // the handlers below and reaches the caller unwrapped.
                InicializaServer();
                object dato = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (dato == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return dato;
                }
            }
            catch (TimeoutException e)
            {
                // Not retried: the server may already have applied the delta.
                throw (new COMException(e.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                // The COMException text is the full type name followed directly by the message,
                // with no separator, so a null channel gives "System.NullReferenceException" run
                // together with the runtime's message.
                throw (new COMException(e.GetType().FullName + e.Message));
            }

        }

        /// <summary>
        /// Fixed text appended after the exception type name for timeouts, and in some methods for
        /// communication failures, in place of the exception's own message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // Params is normalised to an array: a DBNull becomes an empty string and is then
            // wrapped. Example: DBNull gives pParams = { "" }, 5 gives { 5 }, and an object[]
            // passes through as is.
            if ((Params is DBNull))
            {
                Params = "";
            }

            object[] pParams;
            if ((Params is object[]) && !(Params is DBNull))
            {
                pParams = (object[])Params;
            }
            else
            {
                pParams = new object[] { Params };
            }

            try
            {
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                // The caller's Params is reset to an empty string, so values the service wrote
                // back into pParams are not returned to the COM caller.
                Params = "";
                return res;
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                Params = "";
                return res;
			}
            catch (TimeoutException)
            {
                // Unlike most methods here, AS_GetRecords also treats a timeout as recoverable: it
                // rebuilds the channel, replays the login and repeats the read once.
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pStrDat;
            // The cast runs before the try block. A Data value that is neither DBNull nor an array
            // therefore throws InvalidCastException straight to the caller rather than a
            // COMException.
            if (!(Data is DBNull))
            {
                pStrDat = (object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                pStrDat = new object[] { "" };
            }
            try
            {
                return com.AS_DataRequest(ProviderName, pStrDat);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                // The call is sent once more after reconnecting, and a failure on that retry
                // escapes unwrapped, as in AS_ApplyUpdates.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pStrDat);
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                // The same single reconnect-and-retry applies to the read-only provider calls
                // below.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }

        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                // AS_Execute does not reconnect: a communication failure is reported at once as a
                // COMException carrying the exception's own message.
                throw (new COMException(e.Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }

        /// <summary>
        /// The contract requires a session and a fresh channel starts without one, so the stored
        /// login is replayed after the channel is rebuilt. Only a login result of 1 raises an
        /// error. ProgramLogin reports communication failures as 0, so in that case the retry still
        /// goes ahead on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw (new COMException(g_Txterror));
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // The previous channel may be faulted, which only allows Abort.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // ServiceWrapper builds the proxy from valueA and valueB, and its Channel becomes the
            // one channel every later call uses.
            com = new ServiceWrapper<KGnMensaBD.ServiceReference.IKGnMensaWCF>(valueA, valueB).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in; //Usada para reconectar
                // g_data_in is stored before this cast, so even input that is not an object[] is
                // kept for replays. The cast failure is caught below and reported as a
                // COMException carrying only its message.
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int value = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return value;
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                // Communication and timeout failures are not thrown. The method returns 0, sets
                // p_data_out to the boxed integer 0 rather than an array, and passes the exception
                // message back in p_txtError, so callers must check p_txtError as well as the
                // return value.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                // Other failures carry only the message, without the type name that most other
                // methods prefix.
                throw (new COMException(e.Message));
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pStrDat;
            // A DBNull input becomes { "" }. Any other value is cast outside the try, so a
            // non-array throws InvalidCastException directly rather than a COMException.
            if ((pDataIN is DBNull))
            {
                pStrDat = new object[] { "" };
            }
            else
            {
                pStrDat = (object[])pDataIN;
            }
            try
            {
                object[] pDat;

                int value = com.Generic(pStrDat, out pDat);

                pDataOUT = pDat;

                return value;
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                // Generic does not reconnect, and a communication failure gives the type name
                // followed by the fixed text, the same as a timeout.
                throw (new COMException(e.GetType().FullName + Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                // From here on the text puts two spaces between the type name and the message,
                // e.g. "System.TimeoutException" + "  " + Message.
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDat;
                // The cast happens inside the try, so a non-array pArrPrograma surfaces as a
                // COMException prefixed with System.InvalidCastException.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDat);
                pDataOUT = pDat;

            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // GenerarRMT and AsignaEmpresa do not reconnect either, and every failure surfaces
                // as a COMException.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDat;
                int value = com.EjecutarSQL((object[])pDataIN, out pDat, out pStError);
                pDataOUT = pDat;
                return value;
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
				// Only communication failures are retried: the channel is rebuilt, the login
				// replayed and the same input sent again, so pDataOUT and pStError come from the
				// second call.
				InicializaServer();
                object[] pDat;
                int value = com.EjecutarSQL((object[])pDataIN, out pDat, out pStError);
                pDataOUT = pDat;
                return value;
			}
            catch (TimeoutException e)
            {
                // Not retried: the server may already have executed the statement.
                throw (new COMException(e.GetType().FullName + "  " + Message));
			}
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        //**** Liberar los WCF al liberar este objeto ****
        public void Dispose()
        {
            if (com!= null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted, and any
                // other state gets an orderly Close that ends the session.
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
