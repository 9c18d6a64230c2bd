using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace KSoPlaemBD.Tests
{
    public class KSoPlaemTests : IClassFixture<ServidorFixture>
    {
        private readonly ServidorFixture servidor;

        public KSoPlaemTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Runs a setup statement through EjecutarSQL and fails the test unless the server answers
        /// 0; the rows and error text are not looked at.
        /// </summary>
        private static void Ejecutar(KSoPlaem cliente, string sql)
        {
            object datos;
            string error;
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { sql }, out datos, out error));
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElError()
        {
            using KSoPlaem cliente = new KSoPlaem();
            cliente.Set_Appserver("localhost", servidor.Puerto);
            object datos;
            string error;
            // An empty first element, the user name, is rejected with code 1 and this message.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
            Assert.Equal("Debe indicar el usuario", error);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            // On success the reply holds just the user name.
            Assert.Equal(new object[] { "ana" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            using KSoPlaem cliente = servidor.Conectar();
            // Client and server run on the same machine, so one minute either way is enough slack.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL_GuardaYLeeFilas_OInformaElError()
        {
            using KSoPlaem cliente = servidor.Conectar();
            object datos;
            string error;
            Ejecutar(cliente, "create table personas (id integer, nombre text)");
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "insert into personas values (1, ?)", "Ana" }, out datos, out error));
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "select nombre from personas where id = 1" }, out datos, out error));
            // Each row comes back as its own object[], so one row of one column is an array inside
            // an array.
            Assert.Equal(new object[] { new object[] { "Ana" } }, datos);
            // A misspelt statement makes SQLite throw; the server answers 1 with SQLite's message
            // instead of a fault.
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "selec 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void AS_GetRecords_EnvuelveLosParametrosYLosLimpia()
        {
            using KSoPlaem cliente = servidor.Conectar();
            Ejecutar(cliente, "create table registros (id integer, nombre text); insert into registros values (1, 'uno'), (2, 'dos')");
            // A single value rather than an array is passed as Params; the test expects it bound
            // to the one ?, so only id 2 matches.
            object parametros = 2, duenio = null;
            int registros;
            object filas = cliente.AS_GetRecords("registros", -1, out registros, 0, "select nombre from registros where id = ?", ref parametros, ref duenio);
            Assert.Equal(new object[] { new object[] { "dos" } }, filas);
            Assert.Equal(1, registros);
            // After the call the test expects Params to read back as an empty string.
            Assert.Equal("", parametros);
            // With DBNull as Params and no ? in the query both rows come back, and SQLite integer
            // columns arrive as long, hence 1L and 2L.
            parametros = DBNull.Value;
            filas = cliente.AS_GetRecords("registros", -1, out registros, 0, "select id from registros", ref parametros, ref duenio);
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, filas);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertaLasFilasYCuentaLosErrores()
        {
            using KSoPlaem cliente = servidor.Conectar();
            Ejecutar(cliente, "create table cambios (id integer, nombre text)");
            object duenio = null;
            int errores;
            // With no errors the server replies null, and the test expects the client to hand back
            // DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("cambios", new object[] { new object[] { 1, "uno" } }, 0, out errores, ref duenio));
            Assert.Equal(0, errores);
            // One value for a two-column table fails in SQLite; the error is counted and its
            // message, naming the 2 columns, is the first element of the result.
            object resultado = cliente.AS_ApplyUpdates("cambios", new object[] { new object[] { 2 } }, 0, out errores, ref duenio);
            Assert.Equal(1, errores);
            Assert.Contains("2 columns", (string)((object[])resultado)[0]);
            object parametros = DBNull.Value;
            int registros;
            // An empty CommandText reads the whole table, which holds only the first row because
            // the failed insert added nothing.
            Assert.Equal(new object[] { new object[] { 1L, "uno" } }, cliente.AS_GetRecords("cambios", -1, out registros, 0, "", ref parametros, ref duenio));
        }

        [Fact]
        public void AS_Execute_YLosDatosDelProveedor()
        {
            using KSoPlaem cliente = servidor.Conectar();
            Ejecutar(cliente, "create table productos (codigo text, existencias integer)");
            // An array Params binds its elements to the ? marks in order.
            object parametros = new object[] { "A1", 7 }, duenio = null;
            cliente.AS_Execute("productos", "insert into productos values (?, ?)", ref parametros, ref duenio);
            // Provider names come as one comma-separated string of every table in the shared file,
            // so the test only checks that productos is among them.
            Assert.Contains("productos", ((string)cliente.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "codigo", "existencias" }, cliente.AS_GetParams("productos", ref duenio));
            // RowRequest matches on the first column, codigo; a code with no row gives null.
            Assert.Equal(new object[] { "A1", 7L }, cliente.AS_RowRequest("productos", "A1", 0, ref duenio));
            Assert.Null(cliente.AS_RowRequest("productos", "B2", 0, ref duenio));
        }

        [Fact]
        public void LlamadasDeDatos_EnvianDBNullComoUnTextoVacio()
        {
            using KSoPlaem cliente = servidor.Conectar();
            object datos;
            // Data is echoed back; DBNull is expected to arrive as a one-element array holding an
            // empty string.
            Assert.Equal(new object[] { "x", 1 }, cliente.AS_DataRequest("productos", new object[] { "x", 1 }));
            Assert.Equal(new object[] { "" }, cliente.AS_DataRequest("productos", DBNull.Value));
            Assert.Equal(2, cliente.Generic(new object[] { "a", 1 }, out datos));
            Assert.Equal(new object[] { "a", 1 }, datos);
            // Generic answers with the length of what it got, so DBNull counts as one element.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
            cliente.BuscarPathProgramaArreglo(new object[] { "nomina" }, "", "", "", out datos);
            // The server joins each program name with its working directory, which the fixture
            // sets to Carpeta.
            Assert.Equal(new object[] { Path.Combine(servidor.Carpeta, "nomina.exe") }, datos);
        }

        [Fact]
        public void AsignaEmpresa_YActualizarSalidas_LleganAlServidor()
        {
            using KSoPlaem cliente = servidor.Conectar();
            cliente.AsignaEmpresa(new object[] { "01", "Principal" });
            cliente.ActualizarSalidas("NOM01");
            // These calls only print to the server's output; Esperar polls the captured lines for
            // up to 30 seconds, 300 tries 100 ms apart.
            servidor.Esperar("AsignaEmpresa: 01, Principal");
            servidor.Esperar("ActualizarSalidas: NOM01");
        }

        [Fact]
        public void UnaFallaDelServidor_LlegaComoCOMException()
        {
            using KSoPlaem cliente = new KSoPlaem();
            // Set_Appserver without ProgramLogin leaves the session with no user, so the server
            // throws a fault with this text, expected here as the COMException's message.
            cliente.Set_Appserver("localhost", servidor.Puerto);
            COMException ex = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.Equal("No ha iniciado sesión", ex.Message);
        }

        [Fact]
        public void TrasPerderLaConexion_IniciaSesionDeNuevoYRepite()
        {
            using KSoPlaem cliente = servidor.Conectar();
            Ejecutar(cliente, "create table ciudades (nombre text); insert into ciudades values ('Cali')");
            object datos;
            string error;
            // Restarting the server process loses the logged-in session, but the SQLite file stays
            // in Carpeta, so the table survives; the test expects the client to log in again and
            // repeat the call instead of failing.
            servidor.Detener();
            servidor.Iniciar();
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "select nombre from ciudades" }, out datos, out error));
            Assert.Equal(new object[] { new object[] { "Cali" } }, datos);
            // A second restart checks the same recovery on AS_GetRecords, which must return the
            // rows EjecutarSQL returned.
            servidor.Detener();
            servidor.Iniciar();
            object parametros = DBNull.Value, duenio = null;
            int registros;
            Assert.Equal(datos, cliente.AS_GetRecords("ciudades", -1, out registros, 0, "select nombre from ciudades", ref parametros, ref duenio));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            // Not in a using block because the test disposes it itself; any call afterwards must
            // fail as COMException.
            KSoPlaem cliente = servidor.Conectar();
            cliente.Dispose();
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
