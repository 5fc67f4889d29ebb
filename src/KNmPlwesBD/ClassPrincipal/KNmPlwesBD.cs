/*
 * Exposes a WCF application-server channel to COM clients by forwarding each call to the
 * IAppServerService proxy held in com. On the way in, each method reshapes COM-style arguments
 * (DBNull, single values) into the object arrays the contract expects. On the way out, it turns
 * WCF failures into COMException. Set_Appserver must run first because it builds the channel and
 * keeps the endpoint values, and ProgramLogin keeps its input. With both saved, InicializaServer
 * can rebuild the channel and replay the login, which some methods do once after a communication
 * or timeout failure before retrying their own call. Dispose closes the channel, or aborts it if
 * it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using KNmPlwesBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmPlwesBD
{
    /// <summary>
    /// AutoDual makes COM generate a class interface from every public member, for both early and
    /// late binding; the Guid and ProgId form the identity clients register and activate by, so
    /// changing them breaks existing registrations.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("9922f3fa-c534-4c3f-9625-9f6780741d6d")]
    [ProgId("KNmPlwesBD.KNmPlwes")]
    public class KNmPlwes : IKNmPlwes, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy used by every forwarding method; it stays null until Set_Appserver runs, so an
        /// earlier call fails with a NullReferenceException that most methods report as a
        /// COMException.
        /// </summary>
        IAppServerService com;
        /// <summary>
        /// Fixed text that replaces the WCF message when a communication or timeout failure is
        /// reported, appended after the exception type name.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM activation needs a public parameterless constructor; the channel is not created here
        /// but in Set_Appserver.
        /// </summary>
        public KNmPlwes()
        { }

        /// <summary>
        /// Login input saved by ProgramLogin so InicializaServer can send the same data again after
        /// a reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login; nothing in this class reads it afterwards.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from a replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Endpoint values kept by Set_Appserver so the channel can be rebuilt with the same
        /// settings.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        #region Funciones del WCF      

        /// <summary>
        /// Reconnects after a channel failure: builds a fresh channel from the saved endpoint
        /// values, then logs in again with the saved input so the new session can serve the retried
        /// call.
        /// </summary>
        private void InicializaServer()
        {
            // Replaces com, so the retry that follows in the caller runs on the new channel.
            this.Set_Appserver(g_valueA, g_valueB);
            // ProgramLogin turns its own communication and timeout failures into a return of 0, so
            // those do not throw here; only a service result of 1 does.
            switch (ProgramLogin(g_data_in, out g_data_out, out g_Txterror))
            {
                // Any result other than 1 lets the reconnect continue.
                case 1:
                    //error
                    throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }


        /// <summary>
        /// Establece los parámetros con los que realizará la comunicación con el WCF Kactus.
        /// </summary>
        /// <param name="valueA">Puede ser el DNS del Programa o numero IP al programa en la nube</param>
        /// <param name="valueB">Puede ser el N° Puerto del Programa o codigo S3</param>
        public void Set_Appserver(string valueA, string valueB)
        {
            // The values are stored before the channel is built so InicializaServer can rebuild it
            // later.
            g_valueA = valueA;
            g_valueB = valueB;
            // The proxy comes from a ServiceWrapper built with the two values; an earlier channel
            // in com is overwritten.
            com = new ServiceWrapper<IAppServerService>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

       

        #endregion

        #region IAppServerService Members

        /// <summary>
        /// Funcion para actualizar los cambios del objeto al servidor del Kactus
        /// </summary>
        /// <param name="ProviderName">Nombre del proveedor (null)</param>
        /// <param name="Delta">Arreglo de objetos a actualizar</param>
        /// <param name="MaxErrors">Máximos errores que se generaran en ésta operación</param>
        /// <param name="ErrorCount">Contador de errores generados</param>
        /// <param name="OwnerData">Dato String para recibir o enviar información extra</param>
        /// <returns>object[]</returns>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // Service faults are passed through, while communication and timeout failures get one
            // reconnect and one retry.
            try
            {
                // ErrorCount and OwnerData come back by reference from the service.
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which reaches the COM client as a Null
                // variant instead of an empty one.
                if (ret == null)
                    return DBNull.Value;
                else
                    return ret;
            }
            catch (FaultException errfault)
            {
                // FaultException derives from CommunicationException, so this clause must come
                // first; it keeps service-side faults from triggering a reconnect and passes their
                // message through unchanged.
                throw new COMException(errfault.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and retry once; an exception thrown inside this catch block is not
                // handled by the later clauses, so it reaches the caller as the raw WCF exception.
                InicializaServer();
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                    return DBNull.Value;
                else
                    return ret;
            }
            catch (TimeoutException)
            {
                // Timeouts get the same single reconnect and retry as communication failures.
                InicializaServer();
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                    return DBNull.Value;
                else
                    return ret;
            }
            catch (Exception ex)
            {
                // The type name and message are joined with no separator, giving for example
                // "System.InvalidCastException" immediately followed by the message text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Funcion para obtener los datos del servidor del Kactus
        /// </summary>
        /// <param name="ProviderName">Nombre del proveedor (null)</param>
        /// <param name="Count">Número máximo de registro a recibir</param>
        /// <param name="RecsOut">Número de registros obtenidos por la ejecución del comando</param>
        /// <param name="Options">Número máximo de líneas a obtener [Recordar Inicio de índice 0]</param>
        /// <param name="CommandText">Comando SQL a ejecutar</param>
        /// <param name="Params">Arreglo de parámetros (si tiene parámetros)</param>
        /// <param name="OwnerData">Dato String para recibir o enviar información extra</param>
        /// <returns>object[]</returns>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // A DBNull Params becomes an empty string, so the next step wraps it as { "" }.
            if (Params is DBNull) Params = "";
            object[] arrP;
            // An array is passed as is, and any other value is wrapped in a one-element array; for
            // example Params = 5 is sent as { 5 }.
            if (Params is object[] && !(Params is DBNull))
                arrP = (object[])Params;
            else
            {
                arrP = new object[1] { Params };
            }
            try
            {
                // The service may change arrP by reference, but that array is never copied back to
                // Params.
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrP, ref  OwnerData);
                // The caller's Params variable always comes back as an empty string after a
                // successful call.
                Params = "";
                return ret;
            }
            catch (FaultException errfault)
            {
                throw new COMException(errfault.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and retry once with the same prepared arrP; a failure here escapes
                // unwrapped.
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrP, ref  OwnerData);
                Params = "";
                return ret;
            }
            catch (TimeoutException)
            {
                // Timeouts are retried here too, unlike in AS_DataRequest.
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrP, ref  OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception ex)
            {
                // Any other error is reported with its type name joined directly to its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Esta funcion se podra utilizar con un procedimiento almacenado
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Any non-DBNull Data is cast to object[]; the cast runs outside the try, so an
            // InvalidCastException reaches the COM client unwrapped.
            object[] ArrDatos;
            if (!(Data is DBNull))
                ArrDatos = (object[])Data;
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                ArrDatos = new object[1] { "" };
            }
            try
            {
                // Communication failures get one reconnect and retry; timeouts do not.
                return com.AS_DataRequest(ProviderName, ArrDatos);
            }
            catch (FaultException errfault)
            {
                throw new COMException(errfault.Message);
            }
            catch (CommunicationException)
            {
                // A second failure in the retry is not caught by the clauses below.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, ArrDatos);
            }
            catch (TimeoutException errtimeout)
            {
                // Timeouts are not retried here; the caller gets the type name followed by the
                // inactivity text.
                throw new COMException(errtimeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Other errors carry the type name joined directly to the message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Funcion no significativa para este proyecto
        /// </summary>
        /// <returns>object[]</returns>
        public object AS_GetProviderNames()
        {
            try
            {
                // Same policy as AS_DataRequest: reconnect and retry on communication failures,
                // report timeouts without a retry.
                return com.AS_GetProviderNames();
            }
            catch (FaultException errfault)
            {
                throw new COMException(errfault.Message);
            }
            catch (CommunicationException)
            {
                // The retry's own exceptions propagate as thrown.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException errtimeout)
            {
                // Timeout reported with the fixed inactivity text and no separator after the type
                // name.
                throw new COMException(errtimeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Esta funcion se usa para procedimientos que no hacen DataInput como deleinsupd
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData travels by reference both ways.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException errfault)
            {
                throw new COMException(errfault.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect replays the saved login before the single retry.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException errtimeout)
            {
                // Timeouts are reported, not retried.
                throw new COMException(errtimeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Esta funcio no es indispensable para este proyecto
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row and RequestType are forwarded unchanged.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException errfault)
            {
                throw new COMException(errfault.Message);
            }
            catch (CommunicationException)
            {
                // One reconnect and retry, as in AS_GetParams.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException errtimeout)
            {
                // Timeouts are reported, not retried.
                throw new COMException(errtimeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Funcion para hacer sentencias de modificación y inserción
        /// </summary>
        /// <param name="ProviderName">Nombre del proveedor (null)</param>
        /// <param name="CommandText">Comando SQL a ejecutar</param>
        /// <param name="Params">Arreglo de parámetros (si tiene parámetros)</param>
        /// <param name="OwnerData">Dato String para recibir o enviar información extra</param>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // This call never reconnects or retries, so Params and OwnerData are only updated
                // when the first attempt succeeds.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException errfault)
            {
                throw new COMException(errfault.Message);
            }
            catch (CommunicationException errcom)
            {
                // Unlike the other AS_ methods, a communication failure is reported with the WCF
                // message instead of reconnecting.
                throw new COMException(errcom.Message);
            }
            catch (TimeoutException errtimeout)
            {
                // Timeouts are reported with the type name and the fixed inactivity text.
                throw new COMException(errtimeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        #region IKNmPlwes Members

        /// <summary>
        /// Funcion que procesa el login y las licencias del Kactus
        /// </summary>
        /// <param name="p_data_in">Matriz de entrada [giStLoginUsuario,giStPasswUsuario,giDtFechaLogin,giStHoraLogin,gstCodProgram,gcmdCadenaConexion,PStMac,PStHostName,PStIp,gstRutaReportes,gintnroaccesoempresa,False,gstCierreSistema]</param>
        /// <param name="p_data_out">Matriz de salida [Parametros plwes y licencia]</param>
        /// <param name="p_txtError">Error generado con datos de conexion incorrectos</param>
        /// <returns>integer [0 = conexion conrrecta, 1 = error en la conexion]</returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so later reconnects replay this input even if this login
                // fails.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException, which the last clause reports
                // without the type name.
                object[] objInput = (object[])p_data_in;
                object[] objOutput;
                // The service result is returned as is: 0 for a correct connection and 1 for an
                // error.
                int intRet = com.ProgramLogin(objInput, out objOutput, out  p_txtError);
                p_data_out = objOutput;
                return intRet;
            }
            catch (FaultException errfault)
            {
                throw new COMException(errfault.Message);
            }
            catch (CommunicationException errorcom)
            {
                // Communication and timeout failures do not throw; they return 0 with p_data_out
                // set to the integer 0 and the failure text in p_txtError.
                p_data_out = 0;
                p_txtError = errorcom.Message;
                return 0;
            }
            catch (TimeoutException errtimeout)
            {
                // Same mapping for timeouts, so a 0 return alone does not prove the login reached
                // the service.
                p_data_out = 0;
                p_txtError = errtimeout.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Only the message is kept here, without the type name the other methods add.
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Obtener la hora del servidor SQL con los parámetros de conexión puestos en Set_Appserver
        /// </summary>
        /// <returns>DateTime</returns>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // None of the methods from here on reconnects; every failure becomes a
                // COMException.
                return com.BuscarFechaServidor();
            }
            catch (FaultException errfault)
            {
                throw new COMException(errfault.Message);
            }
            catch (CommunicationException errori)
            {
                // The type name and the inactivity text are joined with two spaces.
                throw new COMException(errori.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException errtimeout)
            {
                throw new COMException(errtimeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Funcion para cambiar el estado del programa a false
        /// </summary>
        /// <param name="pStCodProg">Codigo del programa</param>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The program code is forwarded unchanged.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException errfault)
            {
                throw new COMException(errfault.Message);
            }
            catch (CommunicationException errori)
            {
                // Reported with the type name, two spaces, then the inactivity text.
                throw new COMException(errori.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException errtimeout)
            {
                throw new COMException(errtimeout.GetType().FullName + "  " + Message);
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
                object[] pData;
                // The cast runs inside the try, so a non-array pArrPrograma is reported as a
                // COMException carrying the InvalidCastException type name.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pData);
                // The service's array is handed back through the object out parameter.
                pDataOUT = pData;
            }
            catch (FaultException errfault)
            {
                throw new COMException(errfault.Message);
            }
            catch (CommunicationException errori)
            {
                // No reconnect for this call.
                throw new COMException(errori.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException errtimeout)
            {
                throw new COMException(errtimeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Generar el RMT de descargas por programa plwes en el momento que el usuario entra y sale del programa
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A non-array pDataIN fails the cast and is reported through the last clause with
                // its type name.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException errfault)
            {
                throw new COMException(errfault.Message);
            }
            catch (CommunicationException errori)
            {
                // Communication failures are reported, not retried.
                throw new COMException(errori.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException errtimeout)
            {
                throw new COMException(errtimeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Enviar [giStEmpresa] para el Log de sistemas
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Nothing is returned; only failures reach the caller.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException errfault)
            {
                throw new COMException(errfault.Message);
            }
            catch (CommunicationException errori)
            {
                // Communication failures are reported, not retried.
                throw new COMException(errori.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException errtimeout)
            {
                throw new COMException(errtimeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Funcion poco significativa para esta tarea
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pData;
                // pStError is filled by the service; its integer result is returned unchanged.
                int intRet = com.EjecutarSQL((object[])pDataIN, out pData, out pStError);
                pDataOUT = pData;
                return intRet;
            }
            catch (FaultException errfault)
            {
                throw new COMException(errfault.Message);
            }
            catch (CommunicationException)
            {
                // One reconnect and retry; pDataIN is cast again for the retry.
                InicializaServer();
                object[] pData;
                int intRet = com.EjecutarSQL((object[])pDataIN, out pData, out pStError);
                pDataOUT = pData;
                return intRet;
            }
            catch (TimeoutException)
            {
                // Timeouts also get a single reconnect and retry here.
                InicializaServer();
                object[] pData;
                int intRet = com.EjecutarSQL((object[])pDataIN, out pData, out pStError);
                pDataOUT = pData;
                return intRet;
            }
            catch (Exception ex)
            {
                // Other errors carry the type name, two spaces, then the message.
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
            
        }

        /// <summary>
        /// Funcion Comun
        /// </summary>
        /// <param name="pDataIN">Parametros de entrada</param>
        /// <param name="pDataOUT">Parametros de salida</param>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pData_IN;
            // A DBNull input is sent as { "" }; any other value must be an object[], and the cast
            // runs outside the try.
            if (pDataIN is DBNull)
                pData_IN = new object[1] { "" };
            else
                pData_IN = (object[])pDataIN;
            try
            {
                object[] pData;
                // The integer result and output array come straight from the service.
                int intRet = com.Generic(pData_IN, out pData);
                pDataOUT = pData;
                return intRet;
            }
            catch (FaultException errfault)
            {
                throw new COMException(errfault.Message);
            }
            catch (CommunicationException errori)
            {
                // No reconnect; the type name is joined directly to the inactivity text.
                throw new COMException(errori.GetType().FullName + Message);
            }
            catch (TimeoutException errtimeout)
            {
                throw new COMException(errtimeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        public void Dispose()
        {
            // com is null when Set_Appserver never ran, and then there is nothing to release.
            if (this.com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
            }
        }
    }
}
