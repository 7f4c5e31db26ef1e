using System;
using System.Configuration;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    ///  Abre el canal con el servicio tal como lo describe el archivo App.config
    /// </summary>
    public class ServiceWrapper<T>
    {
        T canal;

        /// <param name="nombreDireccion"> Clave de appSettings que guarda la direccion del servidor</param>
        /// <param name="nombreConfiguracion"> Nombre del endpoint cliente de system.serviceModel (binding, configuracion y contrato)</param>
        public ServiceWrapper(String nombreDireccion, String nombreConfiguracion)
        {
            var fabrica = new ChannelFactory<T>(nombreConfiguracion, new EndpointAddress(ConfigurationManager.AppSettings[nombreDireccion]));
            canal = fabrica.CreateChannel();
        }

        public T Channel
        {
            get { return canal; }
        }
    }
}
