/*
 * Shows a full round trip through KNmRpyec. Set_Appserver names the server, then ProgramLogin
 * opens the session that every later call needs. EjecutarSQL creates and fills a table and then
 * reads it back. AS_GetRecords reads the same table a second way, by provider name.
 */
using System;
using KNmRpyecBD;

namespace Example
{
    /// <summary>
    /// Does what a desktop COM caller does: connects, logs in, writes a table and reads it back.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            using (var servidor = new KNmRpyec())
            {
                // The first argument, if given, replaces the default host:port; the service name
                // must match the path the server listens on.
                servidor.Set_Appserver(args.Length > 0 ? args[0] : "localhost:8523", "KNmRpyecWCF");

                object salida;
                string error;
                // ProgramLogin returns 0 on success; on failure it returns 1 and puts the reason
                // in error.
                Console.WriteLine("ProgramLogin: " + servidor.ProgramLogin(new object[] { "demo", "clave" }, out salida, out error) + " " + error);

                servidor.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS CIUDADES (CODIGO INTEGER, NOMBRE TEXT)" }, out salida, out error);
                // Index 0 holds the statement, and the values after it bind in order to its ?
                // marks.
                servidor.EjecutarSQL(new object[] { "INSERT INTO CIUDADES VALUES (?, ?)", 1, "Bogotá" }, out salida, out error);
                servidor.EjecutarSQL(new object[] { "INSERT INTO CIUDADES VALUES (?, ?)", 2, "Cali" }, out salida, out error);

                servidor.EjecutarSQL(new object[] { "SELECT * FROM CIUDADES" }, out salida, out error);
                // A query's rows come back as an object[] whose items are each an object[] of
                // column values.
                foreach (object[] fila in (object[])salida)
                    Console.WriteLine("EjecutarSQL: " + string.Join(", ", fila));

                int leidas;
                object parametros = DBNull.Value, propios = null;
                // A null CommandText reads the whole table named as the provider, and Count -1
                // takes every row. DBNull.Value in parametros means no parameters, as in the
                // tests.
                var registros = (object[])servidor.AS_GetRecords("CIUDADES", -1, out leidas, 0, null, ref parametros, ref propios);
                foreach (object[] fila in registros)
                    Console.WriteLine("AS_GetRecords: " + string.Join(", ", fila));
            }
        }
    }
}
