// Stand-in for the application server's service: each operation computes its answer from its input
// and one in-memory SQLite database shared by the whole process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KNmRpyecBD.ServiceReference;

namespace KNmRpyecWCF
{
    /// <summary>
    /// One instance per session, holding the user that logged in on it and its company. Mono sends
    /// the reason of a FaultException to the client only with IncludeExceptionDetailInFaults.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKNmRpyecWCF
    {
        static readonly SqliteConnection db = CrearBase();

        string usuario;
        object empresa = "";

        static SqliteConnection CrearBase()
        {
            var conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            using (var comando = new SqliteCommand("CREATE TABLE SALIDAS (USUARIO, PROGRAMA, FECHA); " +
                "CREATE TABLE PROGRAMAS (CODIGO, RUTA); CREATE TABLE RMT (USUARIO, DATO)", conexion))
            {
                comando.ExecuteNonQuery();
            }
            return conexion;
        }

        /// <summary>
        /// Runs sql with the values bound in order to its ? parameters; rows come back as object[]
        /// of object[], and afectados is the number of rows the statement changed.
        /// </summary>
        static object[] Correr(string sql, object[] valores, out int afectados)
        {
            lock (db)
            {
                using (var comando = new SqliteCommand(sql, db))
                {
                    foreach (var valor in valores ?? new object[0])
                        comando.Parameters.Add(new SqliteParameter { Value = valor });

                    var filas = new List<object>();
                    using (var lector = comando.ExecuteReader())
                    {
                        while (lector.Read())
                        {
                            var fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                        }
                        afectados = lector.RecordsAffected;
                    }
                    return filas.ToArray();
                }
            }
        }

        static object[] Correr(string sql, params object[] valores)
        {
            return Correr(sql, valores, out _);
        }

        static object[] Columnas(string tabla)
        {
            return Correr("PRAGMA table_info(" + tabla + ")").Select(f => ((object[])f)[1]).ToArray();
        }

        /// <summary>
        /// The rows of tabla whose first column equals valor.
        /// </summary>
        static object[] Filtrar(string tabla, object valor)
        {
            return Correr("SELECT * FROM " + tabla + " WHERE " + Columnas(tabla)[0] + " = ?", valor);
        }

        void Verificar()
        {
            if (usuario == null)
                throw new FaultException("La sesión no ha iniciado: falta ProgramLogin");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var user = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            var clave = pDataIN != null && pDataIN.Length > 1 ? pDataIN[1] as string : null;
            pDataOUT = null;
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(clave))
            {
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Verificar();
            pStError = "";
            try
            {
                pDataOUT = Correr((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Verificar();
            var filas = Correr(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ProviderName : CommandText, Params);
            if (Count >= 0)
                filas = filas.Take(Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Verificar();
            var errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Correr("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", fila.Select(v => "?")) + ")", fila);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetProviderNames()
        {
            Verificar();
            return string.Join(",", Correr("SELECT name FROM sqlite_master WHERE type = 'table'").Select(f => ((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Verificar();
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Verificar();
            return Filtrar(ProviderName, Row).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Verificar();
            return "".Equals(Data[0]) ? Correr("SELECT * FROM " + ProviderName) : Filtrar(ProviderName, Data[0]);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Verificar();
            int afectados;
            Correr(CommandText, Params as object[] ?? new[] { Params }, out afectados);
            OwnerData = afectados;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = new[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Verificar();
            empresa = pDataIN[0];
        }

        public DateTime BuscarFechaServidor()
        {
            Verificar();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Verificar();
            Correr("INSERT INTO SALIDAS VALUES (?, ?, ?)", usuario, pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = pArrPrograma.Select(codigo => Correr("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", codigo)
                .Select(f => ((object[])f)[0]).DefaultIfEmpty("").First()).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Verificar();
            foreach (var dato in pDataIN)
                Correr("INSERT INTO RMT VALUES (?, ?)", usuario, dato);
            return pDataIN.Length;
        }
    }
}
