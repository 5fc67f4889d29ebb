using System;
using System.Runtime.InteropServices;

namespace KNmPlwesBD
{
    /// <summary>
    /// COM clients bind to this Guid. Changing it, or the order or signatures of the members,
    /// breaks clients compiled against it. The AS_ methods of the class are not part of this
    /// interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("4b3d32c7-3324-4ef7-a643-da70ce9cf2ff")]
    public interface IKNmPlwes
    {
        /// <summary>
        /// Establece los parámetros con los que realizará la comunicación con el WCF Kactus.
        /// </summary>
        /// <param name="valueA">Puede ser el DNS del Programa o numero IP al programa en la nube</param>
        /// <param name="valueB">Puede ser el N° Puerto del Programa o codigo S3</param>
        void Set_Appserver(string valueA, string valueB);

        /// <summary>
        /// Funcion que procesa el login y las licencias del Kactus
        /// </summary>
        /// <returns>integer [0 = conexion conrrecta, 1 = error en la conexion]</returns>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// Funcion Comun
        /// </summary>
        /// <param name="pDataIN">Parametros de entrada</param>
        /// <param name="pDataOUT">Parametros de salida</param>
        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// Obtener la hora del servidor SQL con los parámetros de conexión puestos en Set_Appserver
        /// </summary>
        /// <returns>DateTime</returns>
        DateTime BuscarFechaServidor();

        /// <summary>
        /// Funcion para cambiar el estado del programa a false
        /// </summary>
        /// <param name="pStCodProg">Codigo del programa</param>
        void ActualizarSalidas(string pStCodProg);
        /// <summary>
        /// pArrPrograma must hold an object[], because the implementation casts it before calling
        /// the service.
        /// </summary>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        /// <summary>
        /// Generar el RMT de descargas por programa plwes en el momento que el usuario entra y sale del programa
        /// </summary>
        int GenerarRMT(object pDataIN);

        /// <summary>
        /// Enviar [giStEmpresa] para el Log de sistemas
        /// </summary>
        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Funcion poco significativa para esta tarea
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
