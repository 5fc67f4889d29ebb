using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal WCF (net.tcp) hacia el servidor de aplicaciones Kactus.
    /// </summary>
    /// <typeparam name="T">Contrato del servicio</typeparam>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Canal hacia net.tcp://valueA:valueB/KNmPlwesWCF
        /// </summary>
        public T Channel { get; private set; }

        /// <summary>
        /// Prepara el canal con los parámetros de Set_Appserver.
        /// </summary>
        /// <param name="valueA">DNS del Programa o numero IP del servidor</param>
        /// <param name="valueB">N° Puerto del Programa</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            // The security mode must match the binding the server listens with; the stub server
            // also uses SecurityMode.None.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KNmPlwesWCF");
            // Creating the channel does not connect; a wrong host or port only shows up on the
            // first call.
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
