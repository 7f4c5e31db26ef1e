/*
 * Exposes a WCF service to COM clients. KBeRcact implements the COM interface IKBeRcact and the
 * IAppServer provider interface by forwarding each call to an IKBeRcactWCF channel and turning WCF
 * failures into COMException. Set_Appserver must run before any other call: it builds the channel
 * from configuration names and stores those names, and ProgramLogin stores its input. Some methods
 * answer a CommunicationException with InicializaServer, which rebuilds the channel from the
 * stored names, replays the stored login and then repeats the call once. COM values such as DBNull
 * are reshaped into the object arrays the contract expects before they are forwarded.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KBeRcactBD.ServiceReference;
using KactusDiscovery;

namespace KBeRcactBD
{
    /// <summary>
    ///  Esta interface esta creada en COM, es usada para poder comunicarnos
    ///  con las funciones que se retornan mediante el servidor de aplicacion
    /// </summary>
    /// 
    [ComVisible(true)]
    [Guid("4F03643D-FFBD-483E-BE99-9F71394FA052")]
    public interface IKBeRcact
    {
        void Set_Appserver(String valueA, String valueB);

        /// <summary>
        /// On a connection or timeout failure the implementation returns 0 and puts the error text
        /// in p_txtError instead of raising a COM error.
        /// </summary>
        Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);

        Int32 Generic(Object pDataIN, out Object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(String pStCodProg);

        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);

        Int32 GenerarRMT(Object pDataIN);

        void AsignaEmpresa(Object pDataIN);

        Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);

    }


    /// <summary>
    /// AutoDual builds a dual class interface from the public members, so COM clients see the
    /// IKBeRcact methods and the IAppServer methods on one object. The ProgId is the name COM
    /// clients use to create it.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KBeRcactBD.KBeRcact")]
    [Guid("5F3B2370-219D-4193-BC6E-931551E3A41B")]

    /// <summary>
    ///  Esta clase esta creada para poder permitir la interac entre el manejo de los servicios
    ///  por medio de una clase creada en COM, esto con el fin de que la interface del cliente pueda 
    ///  comunicarse con los servicios
    /// </summary>
    /// 
    public class KBeRcact : IKBeRcact, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The channel stays null until Set_Appserver runs, and every forwarding method
        /// dereferences it. Set_Appserver and InicializaServer replace it.
        /// </summary>
        IKBeRcactWCF com;
        /// <summary>
        /// The last input passed to ProgramLogin. InicializaServer replays it to log in again on a
        /// new channel.
        /// </summary>
        Object g_data_in;
        Object g_data_out;
        /// <summary>
        /// Error text from the replayed login. InicializaServer raises it as the COM error message
        /// when it is not empty.
        /// </summary>
        String g_Txterror;
        /// <summary>
        /// The configuration names from the last Set_Appserver call, kept so that InicializaServer
        /// can rebuild the same channel.
        /// </summary>
        String g_nombreDireccion;
        String g_nombreConfiguracion;
        /// <summary>
        /// Appended to the exception type's full name when a call times out or loses its
        /// connection. Depending on the method, the two are joined with no separator or with two
        /// spaces.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Forwards the update to the server. A lost connection is retried once after reconnecting,
        /// while other failures become COMException.
        /// </summary>
        public Object AS_ApplyUpdates(String ProviderName, Object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref Object OwnerData)
        {
            Object resultado;
            try
            {
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // This repeated call is outside the try, so a second failure leaves the method
                // with its own exception and is not wrapped here.
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                // A timeout is not retried: the server may already have applied the updates.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

            // A null result is returned as DBNull.Value, which COM interop hands to the client as
            // a null variant rather than an empty one.
            if (resultado == null)
            {
                return DBNull.Value;
            }
            return resultado;
        }

        /// <summary>
        /// Normalizes the COM arguments, forwards the read, and reconnects and repeats once on
        /// either a lost connection or a timeout.
        /// </summary>
        public Object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, String CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // Params can arrive from COM as DBNull. It becomes "" so that the wrapping step below
            // still produces a one-element array.
            if (Params is DBNull)
            {
                Params = "";
            }

            // The contract takes an object array. For example, an array passes through unchanged,
            // 5 becomes { 5 }, and DBNull becomes { "" }.
            Object[] parametros = Params as Object[];
            if (parametros == null)
            {
                parametros = new Object[] { Params };
            }

            Object resultado;
            try
            {
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
            }
            catch (TimeoutException)
            {
                // Unlike the update paths, a timeout here also reconnects and repeats the read
                // once.
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

            // Whatever the server wrote back into parametros is discarded, and the caller's Params
            // always comes back as "".
            Params = "";
            return resultado;
        }

        /// <summary>
        /// DBNull becomes { "" }. Any other value is cast to an object array.
        /// </summary>
        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            Object[] datos;
            if (Data is DBNull)
            {
                datos = new Object[] { "" };
            }
            else
            {
                // The cast is outside the try, so input that is not an array throws
                // InvalidCastException without conversion to COMException.
                datos = (Object[])Data;
            }

            try
            {
                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest: a lost connection reconnects and repeats once, and a
        /// timeout is raised with the inactivity text.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference both times, so after a retry it holds what the second
        /// server call wrote.
        /// </summary>
        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_RowRequest(String ProviderName, Object Row, Int32 RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A lost connection is not retried here; it is raised with the exception's own message.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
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
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Stores the input for later reconnection before forwarding. p_data_in must be an object
        /// array or null, or the cast fails and is raised as a COMException.
        /// </summary>
        public Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                // Stored before the call, so even a login that then fails becomes the input
                // InicializaServer replays.
                g_data_in = p_data_in;
                Object[] datosSalida;
                Int32 resultado = com.ProgramLogin((Object[])p_data_in, out datosSalida, out p_txtError);
                p_data_out = datosSalida;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection and timeout failures do not raise. The caller gets 0, an output of 0
                // and the message, and InicializaServer detects this case through the non-empty
                // error text.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull becomes { "" } before the call. Connection and timeout failures are raised with
        /// the inactivity text and are not retried.
        /// </summary>
        public Int32 Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] datosEntrada;
            if (pDataIN is DBNull)
            {
                datosEntrada = new Object[] { "" };
            }
            else
            {
                // This cast sits outside the try, so a value that is not an array fails before any
                // exception conversion.
                datosEntrada = (Object[])pDataIN;
            }

            try
            {
                Object[] datosSalida;
                Int32 resultado = com.Generic(datosEntrada, out datosSalida);
                pDataOUT = datosSalida;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's DateTime. Every failure is raised, with two spaces between the
        /// exception type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the code unchanged; nothing is retried.
        /// </summary>
        public void ActualizarSalidas(String pStCodProg)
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
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object array. A failed cast is caught by the general handler and
        /// raised with its type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                Object[] datosSalida;
                com.BuscarPathProgramaArreglo((Object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out datosSalida);
                pDataOUT = datosSalida;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Casts and forwards the array and returns the server's integer. Failures are raised and
        /// not retried.
        /// </summary>
        public Int32 GenerarRMT(Object pDataIN)
        {
            try
            {
                return com.GenerarRMT((Object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same conversion and error handling as GenerarRMT, with no result.
        /// </summary>
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((Object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A lost connection reconnects and repeats the statement once, while a timeout is raised
        /// and not repeated.
        /// </summary>
        public Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            Object[] datosSalida;
            Int32 resultado;
            try
            {
                resultado = com.EjecutarSQL((Object[])pDataIN, out datosSalida, out pStError);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Both casts read the same pDataIN. An exception from this repeated call leaves
                // the method unwrapped.
                resultado = com.EjecutarSQL((Object[])pDataIN, out datosSalida, out pStError);
            }
            catch (TimeoutException ex)
            {
                // A timeout is not retried: the server may already have run the statement.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

            // Assigned after the try so that either the first call or the retry supplies the
            // output.
            pDataOUT = datosSalida;
            return resultado;
        }

        /// <summary>
        /// The contract requires a session, so a new channel starts without the server-side login.
        /// The stored login is repeated before the caller retries.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_nombreDireccion, g_nombreConfiguracion);
            // Reconnect logs in again with the last ProgramLogin input, so a retry before any
            // login passes null to the cast in ProgramLogin. A server result of 1, or the error
            // text of a connection or timeout failure, is raised as a COM error.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || !String.IsNullOrEmpty(g_Txterror))
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        ///  Esta funcion permite abrir el canal con el servicio mediante la clase de kactus discovery
        /// </summary>
        /// <param name="valueA"> Nombre de la direccion tal cual se encuentra en el archivo App.Config</param>
        /// <param name="valueB"> Nombre de la configuracion a usar tal cual se encuentra en el archivo App.Config</param>
        public void Set_Appserver(String valueA, String valueB)
        {
            g_nombreDireccion = valueA;
            g_nombreConfiguracion = valueB;
            // The wrapper reads the endpoint and binding by name from App.config. The previous
            // channel is aborted before it is replaced.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The wrapper reads the endpoint and binding by name from App.config, as the Spanish
            // summary above says, and only its Channel is kept.
            com = new ServiceWrapper<IKBeRcactWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Destructor de la clase
        /// </summary>
        public void Dispose()
        {
            // Nothing is closed if Set_Appserver never ran.
            if (com != null)
            {
               
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                // The field is not cleared afterwards.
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
