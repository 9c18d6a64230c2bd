// Stand-in for the application server, not the real one: every answer is computed from the
// call's input or from the SQLite file that Program was given.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KSoPlaemBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerService : IAppServerService
    {
        public static string BaseDatos;
        public static string Carpeta;

        private string usuario;

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Debe indicar el usuario";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            pStError = "";
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], new ArraySegment<object>(pDataIN, 1, pDataIN.Length - 1), -1);
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            object[] filas;
            if (CommandText == "")
                filas = Consultar("select * from " + Tabla(ProviderName), new object[0], Count);
            else
                filas = Consultar(CommandText, Params, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            Consultar(CommandText, Params as object[] ?? new object[] { Params }, -1);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    string marcas = string.Join(", ", Array.ConvertAll(fila, valor => "?"));
                    Consultar("insert into " + Tabla(ProviderName) + " values (" + marcas + ")", fila, -1);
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
            ValidarSesion();
            List<string> tablas = new List<string>();
            foreach (object[] fila in Consultar("select name from sqlite_master where type = 'table' order by name", new object[0], -1))
            {
                tablas.Add((string)fila[0]);
            }
            return string.Join(",", tablas);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            string primera = Tabla((string)Columnas(ProviderName)[0]);
            object[] filas = Consultar("select * from " + Tabla(ProviderName) + " where " + primera + " = ?", new object[] { Row }, 1);
            return filas.Length == 0 ? null : filas[0];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = Array.ConvertAll(pArrPrograma, programa => (object)Path.Combine(Carpeta, programa + ".exe"));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            Console.WriteLine("AsignaEmpresa: " + string.Join(", ", pDataIN));
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Console.WriteLine("ActualizarSalidas: " + pStCodProg);
        }

        private void ValidarSesion()
        {
            if (usuario == null)
            {
                throw new FaultException("No ha iniciado sesión");
            }
        }

        private static string Tabla(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        private static object[] Columnas(string ProviderName)
        {
            using (SqliteConnection conexion = new SqliteConnection(BaseDatos))
            using (SqliteCommand comando = new SqliteCommand("select * from " + Tabla(ProviderName) + " where 0", conexion))
            {
                conexion.Open();
                using (SqliteDataReader lector = comando.ExecuteReader())
                {
                    object[] nombres = new object[lector.FieldCount];
                    for (int i = 0; i < nombres.Length; i++)
                    {
                        nombres[i] = lector.GetName(i);
                    }
                    return nombres;
                }
            }
        }

        /// <summary>
        /// Runs sql with the values bound to its parameters in order and returns at most limite rows
        /// (every row when limite is negative), each an object[] with null for a database NULL.
        /// </summary>
        private static object[] Consultar(string sql, IList<object> valores, int limite)
        {
            using (SqliteConnection conexion = new SqliteConnection(BaseDatos))
            using (SqliteCommand comando = new SqliteCommand(sql, conexion))
            {
                conexion.Open();
                foreach (object valor in valores)
                {
                    comando.Parameters.Add(new SqliteParameter { Value = valor ?? DBNull.Value });
                }
                List<object> filas = new List<object>();
                using (SqliteDataReader lector = comando.ExecuteReader())
                {
                    while ((limite < 0 || filas.Count < limite) && lector.Read())
                    {
                        object[] fila = new object[lector.FieldCount];
                        lector.GetValues(fila);
                        filas.Add(Array.ConvertAll(fila, valor => valor is DBNull ? null : valor));
                    }
                }
                return filas.ToArray();
            }
        }
    }
}
