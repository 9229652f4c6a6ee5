using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmRpyecBD;
using Xunit;

namespace KNmRpyecBD.Tests
{
    /// <summary>
    /// Each job through KNmRpyec as a COM caller makes it, against the stand-in server opened on a
    /// free port; the stand-in's database is shared by the process, so each test uses its own tables.
    /// </summary>
    public class KNmRpyecTests : IDisposable
    {
        readonly int puerto;
        ServiceHost servidor;
        readonly KNmRpyec cliente = new KNmRpyec();

        public KNmRpyecTests()
        {
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            servidor = KNmRpyecWCF.Program.Abrir(puerto);
            cliente.Set_Appserver("localhost:" + puerto, "KNmRpyecWCF");
        }

        public void Dispose()
        {
            cliente.Dispose();
            servidor.Close();
        }

        int Entrar(KNmRpyec con, object usuario, out object salida, out string error)
        {
            return con.ProgramLogin(new object[] { usuario, "clave" }, out salida, out error);
        }

        void Entrar()
        {
            object salida;
            string error;
            Assert.Equal(0, Entrar(cliente, "ana", out salida, out error));
        }

        object[] Sql(string sql, params object[] valores)
        {
            object salida;
            string error;
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { sql }.Concat(valores).ToArray(), out salida, out error));
            return (object[])salida;
        }

        void Reiniciar()
        {
            servidor.Close();
            servidor = KNmRpyecWCF.Program.Abrir(puerto);
        }

        [Fact]
        public void ProgramLogin_DevuelveUsuarioORazon()
        {
            object salida;
            string error;
            Assert.Equal(0, Entrar(cliente, "ana", out salida, out error));
            Assert.Equal(new object[] { "ana" }, salida);

            using (var otro = new KNmRpyec())
            {
                otro.Set_Appserver("localhost:" + puerto, "KNmRpyecWCF");
                Assert.Equal(1, Entrar(otro, "", out salida, out error));
                Assert.Contains("obligatorios", error);
            }
        }
    }
}
