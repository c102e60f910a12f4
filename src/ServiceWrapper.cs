using System.ServiceModel;

namespace KactusDiscovery
   {
   /// <summary>
   /// Canal WCF net.tcp sin seguridad hacia net.tcp://{host}/{endpoint}. Cada instancia crea un
   /// canal nuevo y por tanto una sesión nueva en el servidor.
   /// </summary>
   public class ServiceWrapper<T>
      {
      public T Channel { get; private set; }

      public ServiceWrapper(string host, string endpoint)
          {
          ChannelFactory<T> fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + host + "/" + endpoint));
          Channel = fabrica.CreateChannel();
          }
      }
   }
