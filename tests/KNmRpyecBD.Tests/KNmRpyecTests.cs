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
        /// <summary>
        /// Kept so Reiniciar can reopen the server on the same port and the client's address stays
        /// valid.
        /// </summary>
        readonly int puerto;
        ServiceHost servidor;
        readonly KNmRpyec cliente = new KNmRpyec();

        public KNmRpyecTests()
        {
            // Port 0 lets the system choose a free port. The listener is stopped at once so that
            // Abrir can bind that port.
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            servidor = KNmRpyecWCF.Program.Abrir(puerto);
            // The address and service name match the endpoint that Abrir opens.
            cliente.Set_Appserver("localhost:" + puerto, "KNmRpyecWCF");
        }

        public void Dispose()
        {
            // The client closes before the server it talks to.
            cliente.Dispose();
            servidor.Close();
        }

        /// <summary>
        /// The user is an object so a test can pass "" and get the failure path; the password is
        /// always "clave".
        /// </summary>
        int Entrar(KNmRpyec con, object usuario, out object salida, out string error)
        {
            return con.ProgramLogin(new object[] { usuario, "clave" }, out salida, out error);
        }

        void Entrar()
        {
            object salida;
            string error;
            // Logs the shared client in as "ana" and fails the test unless the call returns 0.
            Assert.Equal(0, Entrar(cliente, "ana", out salida, out error));
        }

        object[] Sql(string sql, params object[] valores)
        {
            object salida;
            string error;
            // Puts the statement ahead of its values, as EjecutarSQL expects. Asserting 0 makes
            // any SQL error fail the test.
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

            // A second client gets its own session. An empty user makes the login return 1, with a
            // reason containing "obligatorios".
            using (var otro = new KNmRpyec())
            {
                otro.Set_Appserver("localhost:" + puerto, "KNmRpyecWCF");
                Assert.Equal(1, Entrar(otro, "", out salida, out error));
                Assert.Contains("obligatorios", error);
            }
        }

        /// <summary>
        /// Under Mono a channel that never made a call waits for ever on a server that has gone, so
        /// the server goes after a first login.
        /// </summary>
        [Fact]
        public void ProgramLogin_SinServidor_DevuelveUnoYMensaje()
        {
            Entrar();
            servidor.Close();
            object salida;
            string error;
            // With the server gone, the client does not throw. It returns 1, puts 0 in salida and
            // gives a non-empty message.
            Assert.Equal(1, Entrar(cliente, "ana", out salida, out error));
            Assert.Equal(0, salida);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void EjecutarSQL_EscribeLeeYDevuelveError()
        {
            Entrar();
            Sql("CREATE TABLE CIUDADES (CODIGO INTEGER, NOMBRE TEXT)");
            Sql("INSERT INTO CIUDADES VALUES (?, ?)", 1, "Bogotá");
            Sql("INSERT INTO CIUDADES VALUES (?, ?)", 2, "Cali");
            // SQLite integers come back as long, so the expected rows use 1L and 2L.
            Assert.Equal(new object[] { new object[] { 1L, "Bogotá" }, new object[] { 2L, "Cali" } }, Sql("SELECT * FROM CIUDADES"));

            object salida;
            string error;
            // A bad statement returns 1, with SQLite's own message in error.
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELEC mal" }, out salida, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void AS_GetRecords_ParametrosProveedorYLimite()
        {
            Entrar();
            Sql("CREATE TABLE REGISTROS (ID INTEGER, NOMBRE TEXT)");
            Sql("INSERT INTO REGISTROS VALUES (1, 'a'), (2, 'b'), (3, 'c')");
            int leidas;
            // A single value rather than an array serves as the one parameter. With ID > 1 over
            // rows 1, 2 and 3, two rows come back.
            object parametros = 1, propios = null;
            Assert.Equal(new object[] { new object[] { "b" }, new object[] { "c" } },
                cliente.AS_GetRecords("", -1, out leidas, 0, "SELECT NOMBRE FROM REGISTROS WHERE ID > ?", ref parametros, ref propios));
            Assert.Equal(2, leidas);
            // After the call, the client has written "" back into Params.
            Assert.Equal("", parametros);

            parametros = DBNull.Value;
            // DBNull.Value and a null CommandText read all 3 rows of REGISTROS. In the next call,
            // Count 1 keeps only the first row.
            Assert.Equal(3, ((object[])cliente.AS_GetRecords("REGISTROS", -1, out leidas, 0, null, ref parametros, ref propios)).Length);
            Assert.Equal(new object[] { new object[] { 1L, "a" } },
                cliente.AS_GetRecords("REGISTROS", 1, out leidas, 0, null, ref parametros, ref propios));
            Assert.Equal(1, leidas);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertaYCuentaErrores()
        {
            Entrar();
            Sql("CREATE TABLE CAMBIOS (ID INTEGER, NOMBRE TEXT)");
            int errores;
            object propios = null;
            var filas = new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } };
            // When every row is inserted, the result arrives as DBNull.Value and the error count
            // is 0.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("CAMBIOS", filas, 0, out errores, ref propios));
            Assert.Equal(0, errores);
            Assert.Equal(2, Sql("SELECT * FROM CAMBIOS").Length);

            // A row with one value for a two-column table fails in SQLite. That gives one error
            // and a non-null result.
            Assert.NotNull(cliente.AS_ApplyUpdates("CAMBIOS", new object[] { new object[] { 3 } }, 0, out errores, ref propios));
            Assert.Equal(1, errores);
        }

        [Fact]
        public void AS_GetProviderNamesYGetParams_DescribenLaTabla()
        {
            Entrar();
            Sql("CREATE TABLE METADATOS (CODIGO INTEGER, RUTA TEXT)");
            Assert.Contains("METADATOS", ((string)cliente.AS_GetProviderNames()).Split(','));
            object propios = null;
            // AS_GetParams lists the table's columns in their declared order.
            Assert.Equal(new object[] { "CODIGO", "RUTA" }, cliente.AS_GetParams("METADATOS", ref propios));
        }

        [Fact]
        public void AS_RowRequestYDataRequest_DevuelvenFilas()
        {
            Entrar();
            Sql("CREATE TABLE FILAS (ID INTEGER, NOMBRE TEXT)");
            Sql("INSERT INTO FILAS VALUES (1, 'a'), (2, 'b')");
            object propios = null;
            // Row 2 picks the row whose first column equals 2. Data {1} filters the same way, and
            // DBNull.Value returns both rows.
            Assert.Equal(new object[] { 2L, "b" }, cliente.AS_RowRequest("FILAS", 2, 0, ref propios));
            Assert.Equal(new object[] { new object[] { 1L, "a" } }, cliente.AS_DataRequest("FILAS", new object[] { 1 }));
            Assert.Equal(2, ((object[])cliente.AS_DataRequest("FILAS", DBNull.Value)).Length);
        }

        [Fact]
        public void AS_Execute_DevuelveFilasAfectadas()
        {
            Entrar();
            Sql("CREATE TABLE EJECUTAR (ID INTEGER, NOMBRE TEXT)");
            Sql("INSERT INTO EJECUTAR VALUES (1, 'a'), (2, 'b'), (3, 'c')");
            object parametros = new object[] { "x", 1 }, propios = null;
            // With ID > 1, rows 2 and 3 change, and the count of changed rows comes back in
            // propios.
            cliente.AS_Execute("EJECUTAR", "UPDATE EJECUTAR SET NOMBRE = ? WHERE ID > ?", ref parametros, ref propios);
            Assert.Equal(2, propios);
        }

        [Fact]
        public void Generic_DevuelveUsuarioEmpresaYValores()
        {
            Entrar();
            cliente.AsignaEmpresa(new object[] { "ACME" });
            object salida;
            // The count is the number of values passed. The output puts the user and the company
            // set by AsignaEmpresa ahead of those values.
            Assert.Equal(2, cliente.Generic(new object[] { "a", 5 }, out salida));
            Assert.Equal(new object[] { "ana", "ACME", "a", 5 }, salida);
            // DBNull.Value counts as one value and comes back as "".
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "ana", "ACME", "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaHora()
        {
            Entrar();
            // The server runs in the same process, so its time should fall within a minute of the
            // local clock.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RegistraLaSalida()
        {
            Entrar();
            cliente.ActualizarSalidas("PRG10");
            Assert.Single(Sql("SELECT * FROM SALIDAS WHERE USUARIO = ? AND PROGRAMA = ?", "ana", "PRG10"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveRutas()
        {
            Entrar();
            Sql("INSERT INTO PROGRAMAS VALUES (?, ?)", "P1", "/ruta/p1");
            object salida;
            // "P1" finds its stored path, and the code with no row gives "".
            cliente.BuscarPathProgramaArreglo(new object[] { "P1", "NADA" }, "", "", "", out salida);
            Assert.Equal(new object[] { "/ruta/p1", "" }, salida);
        }

        [Fact]
        public void GenerarRMT_InsertaYCuenta()
        {
            Entrar();
            Assert.Equal(2, cliente.GenerarRMT(new object[] { "r1", "r2" }));
            // Each value becomes one RMT row tied to the logged-in user, so both are found.
            Assert.Equal(2, Sql("SELECT * FROM RMT WHERE USUARIO = ? AND DATO IN ('r1', 'r2')", "ana").Length);
        }

        /// <summary>
        /// Under Mono the first call on a dropped channel throws TimeoutException and a second one an
        /// IOException, so no call is made twice on a dropped channel.
        /// </summary>
        [Fact]
        public void Reconecta_TrasCaidaDelServidor()
        {
            Entrar();
            Reiniciar();
            Assert.Equal(new object[] { new object[] { 1L } }, Sql("SELECT 1"));

            Reiniciar();
            int leidas;
            object parametros = DBNull.Value, propios = null;
            Assert.Equal(new object[] { new object[] { 2L } },
                cliente.AS_GetRecords("", -1, out leidas, 0, "SELECT 2", ref parametros, ref propios));

            Reiniciar();
            // After the third restart, the call fails with a COMException mentioning
            // "inactividad". Set_Appserver and a fresh login then make calls work again.
            Assert.Contains("inactividad", Assert.Throws<COMException>(() => cliente.AS_GetProviderNames()).Message);
            cliente.Set_Appserver("localhost:" + puerto, "KNmRpyecWCF");
            Entrar();
            Assert.NotNull(cliente.AS_GetProviderNames());
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => cliente.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Entrar();
            cliente.Dispose();
            // After Dispose, a call fails with a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => cliente.BuscarFechaServidor()).Message);
        }
    }
}
