// Stand-in for the application server, a separate host program that is not to be had here: it
// serves IKNmRpyecWCF over net.tcp from one in-memory SQLite database, so that KNmRpyec can run.
using System;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmRpyecBD.ServiceReference;

namespace KNmRpyecWCF
{
    public static class Program
    {
        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            Abrir(puerto);
            Console.WriteLine("KNmRpyecWCF escuchando en net.tcp://localhost:" + puerto + "/KNmRpyecWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service on net.tcp://localhost:puerto/KNmRpyecWCF; the caller closes it.
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            var host = new ServiceHost(typeof(Servicio));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmRpyecWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/KNmRpyecWCF");
            OperationKnownTypesBehavior.Aplicar(endpoint);
            host.Open();
            return host;
        }
    }
}
