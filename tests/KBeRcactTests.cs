/*
 * Drives KBeRcact against Servidor over net.tcp, checking each call's results, the codes it
 * returns and how server faults reach the caller as COMException. xUnit builds a new instance for
 * every test, so the field initializers open a fresh host each time and Dispose closes both the
 * client and the host. The SQLite database is static and filled only once per process, so rows
 * written by one test stay for later ones; the tests use distinct keys such as SALIDA1, CAIDA1,
 * DELTA% and TARDE% so they don't clash. Caida simulates a server crash, and the last tests check
 * what the client does afterwards.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KBeRcactBD;
using KBeRcactServer;
using Mono.Data.Sqlite;
using Xunit;

namespace KBeRcactBD.Tests
{
    /// <summary>
    ///  Cada prueba usa KBeRcact como el cliente COM, contra el servidor sustituto abierto en el puerto de App.config
    /// </summary>
    public class KBeRcactTests : IDisposable
    {
        /// <summary>
        /// The same appSettings key is read here to host the server and passed to Set_Appserver, so
        /// the host and the client meet at one address.
        /// </summary>
        static readonly String direccion = ConfigurationManager.AppSettings["KBeRcact"];
        ServiceHost host = Servidor.Abrir(direccion);
        KBeRcact kactus = new KBeRcact();
        /// <summary>
        /// Never assigned, so null is always passed as OwnerData.
        /// </summary>
        Object vacio;

        public KBeRcactTests()
        {
            kactus.Set_Appserver("KBeRcact", "KBeRcactTcp");
        }

        public void Dispose()
        {
            kactus.Dispose();
            host.Abort();
        }

        /// <summary>
        /// "kactus" is the key the tests treat as valid for ADMIN; any other key is refused with
        /// result 1.
        /// </summary>
        Int32 Entrar(String clave, out Object datos, out String error)
        {
            return kactus.ProgramLogin(new Object[] { "ADMIN", clave }, out datos, out error);
        }

        void Entrar()
        {
            Object datos;
            String error;
            Assert.Equal(0, Entrar("kactus", out datos, out error));
        }

        Object[] Sql(params Object[] entrada)
        {
            Object datos;
            String error;
            Assert.Equal(0, kactus.EjecutarSQL(entrada, out datos, out error));
            return (Object[])datos;
        }

        // El servidor se cae: su host se cierra y otro se abre en la misma direccion
        void Caida()
        {
            // Aborting drops the open sessions. The new host serves a fresh per-session Servidor
            // whose usuario and empresa are empty until someone logs in again.
            host.Abort();
            host = Servidor.Abrir(direccion);
        }

        [Fact]
        public void ProgramLoginAceptaLaClaveYRechazaOtra()
        {
            Object datos;
            String error;
            Assert.Equal(0, Entrar("kactus", out datos, out error));
            Assert.Equal(new Object[] { "ADMIN" }, datos);
            Assert.Equal("", error);
            Assert.Equal(1, Entrar("mala", out datos, out error));
            Assert.Equal("Usuario o clave no valida", error);
        }

        [Fact]
        public void GenericVeLaEmpresaYEnviaDBNullComoTextoVacio()
        {
            Entrar();
            kactus.AsignaEmpresa(new Object[] { "EMP01" });
            Object datos;
            // A DBNull.Value is passed where an array is expected. The server returns its input
            // length, so 1 means a single element arrived, and that element came through as "".
            Assert.Equal(1, kactus.Generic(DBNull.Value, out datos));
            Assert.Equal(new Object[] { "ADMIN", "EMP01", "" }, datos);
        }

        [Fact]
        public void BuscarFechaServidorDaLaHoraDelServidor()
        {
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasYGenerarRMTGuardanConElUsuario()
        {
            Entrar();
            kactus.ActualizarSalidas("SALIDA1");
            Assert.Equal(new Object[] { "ADMIN" }, Sql("SELECT USUARIO FROM SALIDAS WHERE PROGRAMA = @p1", "SALIDA1"));
            Assert.Equal(2, kactus.GenerarRMT(new Object[] { "RMT1", "RMT2" }));
            // GenerarRMT returns the sum of the rows inserted, one per element, so two inputs give
            // 2.
            Assert.Equal(new Object[] { "RMT1;ADMIN", "RMT2;ADMIN" }, Sql("SELECT * FROM RMT WHERE DATO LIKE 'RMT%' ORDER BY DATO"));
        }

        [Fact]
        public void BuscarPathProgramaArregloDaLaRutaDeCadaPrograma()
        {
            Object datos;
            kactus.BuscarPathProgramaArreglo(new Object[] { "NOMINA", "NINGUNO" }, "/p", "A", "ADMIN", out datos);
            // NINGUNO has no row in PROGRAMAS, so the server maps it to "", while NOMINA gets its
            // RUTA followed by a space and "/p".
            Assert.Equal(new Object[] { @"C:\Kactus\Nomina.exe /p", "" }, datos);
        }

        [Fact]
        public void EjecutarSQLDaLasFilasOElErrorDeLaBase()
        {
            Assert.Equal(new Object[] { "2;LUIS GOMEZ" }, Sql("SELECT * FROM EMPLEADOS WHERE CODIGO = @p1", "2"));
            Object datos;
            String error;
            Assert.Equal(1, kactus.EjecutarSQL(new Object[] { "SELECT * FROM NINGUNA" }, out datos, out error));
            Assert.Empty((Object[])datos);
            Assert.Contains("NINGUNA", error);
        }

        [Fact]
        public void AS_GetProviderNamesDaLasTablas()
        {
            // The table names come from sqlite_master ordered by name and joined with '\n'.
            Assert.Equal("EMPLEADOS\nPROGRAMAS\nRMT\nSALIDAS\nUSUARIOS", kactus.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecordsLimitaLasFilasYUsaCommandText()
        {
            Int32 cuantas;
            Object parametros = DBNull.Value;
            // Count 2 keeps only the first two rows, and RecsOut reports 2.
            Assert.Equal("1;ANA TORRES\n2;LUIS GOMEZ", kactus.AS_GetRecords("EMPLEADOS", 2, out cuantas, 0, null, ref parametros, ref vacio));
            Assert.Equal(2, cuantas);
            Assert.Equal("", parametros);
            parametros = "3";
            // "3" binds as @p0 for the given CommandText; Count -1 leaves every matching row.
            Assert.Equal("MARTA DIAZ", kactus.AS_GetRecords("EMPLEADOS", -1, out cuantas, 0, "SELECT NOMBRE FROM EMPLEADOS WHERE CODIGO = @p0", ref parametros, ref vacio));
            Assert.Equal(1, cuantas);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_GetParamsYAS_RowRequestLeenElProveedor()
        {
            Assert.Equal("CODIGO;RUTA", kactus.AS_GetParams("PROGRAMAS", ref vacio));
            Assert.Equal(@"CONTABLE;C:\Kactus\Contable.exe", kactus.AS_RowRequest("PROGRAMAS", "CONTABLE", 0, ref vacio));
        }

        [Fact]
        public void AS_DataRequestConDBNullCuentaTodasLasFilas()
        {
            // With DBNull the key compared is empty, so the server counts every row of PROGRAMAS:
            // NOMINA and CONTABLE give 2.
            Assert.Equal(2, kactus.AS_DataRequest("PROGRAMAS", DBNull.Value));
        }

        [Fact]
        public void AS_ApplyUpdatesDevuelveDBNullOLasLineasFallidas()
        {
            Int32 errores;
            // When every line inserts, the server returns null, and the client is expected to hand
            // back DBNull.Value.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("RMT", "DELTA1;ADMIN", 0, out errores, ref vacio));
            Assert.Equal(0, errores);
            Assert.Equal("MALA", kactus.AS_ApplyUpdates("RMT", "DELTA2;ADMIN\nMALA", 0, out errores, ref vacio));
            Assert.Equal(1, errores);
            Assert.Equal(new Object[] { "DELTA1", "DELTA2" }, Sql("SELECT DATO FROM RMT WHERE DATO LIKE 'DELTA%' ORDER BY DATO"));
        }

        [Fact]
        public void UnaEscrituraQueTardaNoSeEnviaDeNuevo()
        {
            // El servidor hace cada escritura pero responde a los 3 s; el cliente KBeRcactTcpCorto espera 2 s
            var db = (SqliteConnection)typeof(Servidor).GetField("db", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The Update handler runs for each changed row while the server holds the database
            // lock. The write is therefore done, but the reply arrives about 3 s later.
            SQLiteUpdateEventHandler lento = (s, e) => Thread.Sleep(3000);
            db.Update += lento;
            try
            {
                Object datos;
                String error;
                Int32 errores;
                kactus.Set_Appserver("KBeRcact", "KBeRcactTcpCorto");
                Entrar();
                Assert.Throws<COMException>(() => kactus.EjecutarSQL(new Object[] { "INSERT INTO RMT VALUES ('TARDE1', 'ADMIN')" }, out datos, out error));
                // After a timeout, the test sets up the connection again and logs in before the
                // next call.
                kactus.Set_Appserver("KBeRcact", "KBeRcactTcpCorto");
                Entrar();
                Assert.Throws<COMException>(() => kactus.AS_ApplyUpdates("RMT", "TARDE2;ADMIN", 0, out errores, ref vacio));
                kactus.Set_Appserver("KBeRcact", "KBeRcactTcp");
                // Each row is present exactly once: both slow writes ran a single time and were
                // not sent again after the timeout.
                Assert.Equal(new Object[] { "TARDE1", "TARDE2" }, Sql("SELECT DATO FROM RMT WHERE DATO LIKE 'TARDE%' ORDER BY DATO"));
            }
            finally
            {
                // Si falla, las demas pruebas no deben heredar el servidor lento
                db.Update -= lento;
            }
        }

        [Fact]
        public void AS_ExecuteDevuelveLasFilasCambiadas()
        {
            Object parametros = "1";
            kactus.AS_Execute("EMPLEADOS", "UPDATE EMPLEADOS SET NOMBRE = NOMBRE WHERE CODIGO = @p0", ref parametros, ref vacio);
            // The UPDATE matches code 1 even though the name does not change, so the count of
            // changed rows comes back as Int32 1.
            Assert.Equal(1, parametros);
        }

        [Fact]
        public void UnProveedorDesconocidoLlegaComoCOMException()
        {
            // The server's FaultException text, which names the provider, is expected inside the
            // COMException message.
            var ex = Assert.Throws<COMException>(() => kactus.AS_GetParams("NINGUNO", ref vacio));
            Assert.Contains("NINGUNO", ex.Message);
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            kactus.Dispose();
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }

        [Fact]
        public void TrasUnaCaidaAS_GetRecordsReconectaYEntraDeNuevo()
        {
            Entrar();
            Caida();
            Int32 cuantas;
            Object parametros = DBNull.Value;
            // This call is expected to succeed after the crash. The next write records ADMIN,
            // which shows the new session was logged in again; otherwise the server-side usuario
            // would be empty.
            Assert.Equal("NOMINA;C:\\Kactus\\Nomina.exe", kactus.AS_GetRecords("PROGRAMAS", 1, out cuantas, 0, "", ref parametros, ref vacio));
            kactus.ActualizarSalidas("CAIDA1");
            Assert.Equal(new Object[] { "ADMIN" }, Sql("SELECT USUARIO FROM SALIDAS WHERE PROGRAMA = @p1", "CAIDA1"));
        }

        [Fact]
        public void TrasUnaCaidaGenericDaElMensajeDeInactividad()
        {
            Entrar();
            Caida();
            Object datos;
            var ex = Assert.Throws<COMException>(() => kactus.Generic(new Object[] { "A" }, out datos));
            // The expected message is the exception type name followed directly by the text, with
            // no separator.
            Assert.Equal("System.TimeoutException" + "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
        }

        [Fact]
        public void TrasUnaCaidaAS_ExecuteNoRepiteElComando()
        {
            Entrar();
            Caida();
            Object parametros = "EXEC1";
            Assert.Throws<COMException>(() => kactus.AS_Execute("SALIDAS", "INSERT INTO SALIDAS VALUES (@p0, 'X')", ref parametros, ref vacio));
            // The connection is set up again so that Sql can check that the INSERT did not run
            // after the failed call.
            kactus.Set_Appserver("KBeRcact", "KBeRcactTcp");
            Assert.Empty(Sql("SELECT * FROM SALIDAS WHERE PROGRAMA = 'EXEC1'"));
        }

        [Fact]
        public void TrasUnaCaidaProgramLoginDevuelveCeroConElError()
        {
            Entrar();
            Caida();
            Object datos;
            String error;
            // After a crash, login returns 0 but reports a non-empty error, and datos holds the
            // integer 0 instead of an array.
            Assert.Equal(0, Entrar("kactus", out datos, out error));
            Assert.Equal(0, datos);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void TrasUnaCaidaElIngresoRechazadoLlegaComoCOMException()
        {
            Object datos;
            String error;
            Assert.Equal(1, Entrar("mala", out datos, out error));
            Caida();
            Int32 cuantas;
            Object parametros = DBNull.Value;
            // The client repeats the last login, which used the wrong key, so the rejection
            // message comes back as the exception text.
            var ex = Assert.Throws<COMException>(() => kactus.AS_GetRecords("PROGRAMAS", -1, out cuantas, 0, "", ref parametros, ref vacio));
            Assert.Equal("Usuario o clave no valida", ex.Message);
        }

        [Fact]
        public void TrasUnaCaidaDisposeNoFalla()
        {
            // A first call opens the channel before the host aborts; the test passes as long as
            // Dispose does not throw.
            kactus.BuscarFechaServidor();
            Caida();
            kactus.Dispose();
        }
    }
}
