/*
 * Exercises KNmPlwes end to end against the stub Kactus server that the ServidorKactus fixture
 * starts once for the whole class. Each test opens its own KNmPlwes with Conectar. The stub keeps
 * a single in-memory SQLite database for the life of its process, so all these tests share it, and
 * each one creates a table under its own name, because a repeated CREATE TABLE would fail.
 * Ejecutar and Leer wrap AS_Execute and AS_GetRecords. The last two tests start their own server
 * or connect to none.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmPlwesBD.Tests
{
    public class KNmPlwesTests : IClassFixture<ServidorKactus>
    {
        private readonly ServidorKactus servidor;
        /// <summary>
        /// Passed by ref to every call; xUnit builds a new instance for each test, so it starts as
        /// an empty string in each one.
        /// </summary>
        private object owner = "";

        public KNmPlwesTests(ServidorKactus servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// param is a local copy, so whatever AS_Execute does to it through ref never reaches the
        /// caller.
        /// </summary>
        private void Ejecutar(KNmPlwes server, string sql, object param = null)
        {
            server.AS_Execute(null, sql, ref param, ref owner);
        }

        /// <summary>
        /// A count of -1 means no limit in the stub's Rows. Besides returning the rows, Leer checks
        /// that RecsOut equals the number of rows and that the client hands Params back as an empty
        /// string.
        /// </summary>
        private object[] Leer(KNmPlwes server, string sql, object param, int count = -1)
        {
            int recsOut;
            object[] rows = (object[])server.AS_GetRecords(null, count, out recsOut, 0, sql, ref param, ref owner);
            Assert.Equal(rows.Length, recsOut);
            Assert.Equal("", param);
            return rows;
        }

        /// <summary>
        /// The first call shows the channel worked; after Dispose the same object is expected to
        /// raise a COMException whose message names ObjectDisposedException.
        /// </summary>
        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmPlwes server = servidor.Conectar();
            server.BuscarFechaServidor();
            server.Dispose();
            COMException ex = Assert.Throws<COMException>(() => server.BuscarFechaServidor());
            Assert.Contains("ObjectDisposedException", ex.Message);
        }

        /// <summary>
        /// The stub's ProgramLogin always returns 1, a null output and a text containing
        /// "Licencia"; this checks that all three reach the caller unchanged.
        /// </summary>
        [Fact]
        public void ProgramLogin_LicenciaRechazada()
        {
            using (KNmPlwes server = servidor.Conectar())
            {
                object dataOut;
                string txtError;
                Assert.Equal(1, server.ProgramLogin(new object[] { "USUARIO", "CLAVE" }, out dataOut, out txtError));
                Assert.Null(dataOut);
                Assert.Contains("Licencia", txtError);
            }
        }

        /// <summary>
        /// Three rows go in. A count of 2 stops the stub's reader after two rows. COD &gt; 2
        /// matches only (3, NULL): SQLite returns the integer as a long (3L) and NULL as null. A
        /// single scalar parameter and an array of two parameters are both accepted.
        /// </summary>
        [Fact]
        public void AS_GetRecords_ParametrosYCount()
        {
            using (KNmPlwes server = servidor.Conectar())
            {
                Ejecutar(server, "CREATE TABLE LEER (COD INTEGER, NOM TEXT)");
                Ejecutar(server, "INSERT INTO LEER VALUES (1, 'A'), (2, 'B'), (3, NULL)");
                Assert.Equal(3, Leer(server, "SELECT * FROM LEER", DBNull.Value).Length);
                Assert.Equal(2, Leer(server, "SELECT * FROM LEER", DBNull.Value, 2).Length);
                Assert.Equal(new object[] { 3L, null }, Leer(server, "SELECT * FROM LEER WHERE COD > ?", 2)[0]);
                Assert.Equal(new object[] { 2L, "B" }, Leer(server, "SELECT * FROM LEER WHERE COD = ? AND NOM = ?", new object[] { 2, "B" })[0]);
            }
        }

        /// <summary>
        /// Parameters bind by position, so in the UPDATE "Z" goes to NOM and 1 to COD, turning row
        /// (1, "A") into (1, "Z").
        /// </summary>
        [Fact]
        public void AS_Execute_InsertaYModifica()
        {
            using (KNmPlwes server = servidor.Conectar())
            {
                Ejecutar(server, "CREATE TABLE MODIFICAR (COD INTEGER, NOM TEXT)");
                Ejecutar(server, "INSERT INTO MODIFICAR VALUES (?, ?)", new object[] { 1, "A" });
                Ejecutar(server, "UPDATE MODIFICAR SET NOM = ? WHERE COD = ?", new object[] { "Z", 1 });
                Assert.Equal(new object[] { 1L, "Z" }, Leer(server, "SELECT * FROM MODIFICAR", DBNull.Value)[0]);
            }
        }

        /// <summary>
        /// The middle statement of the delta fails. MaxErrors -1 means no limit, so the third
        /// statement still runs, giving errorCount 1 and one SQLite message that names NO_EXISTE.
        /// In the clean second call the stub returns null, which the test expects to arrive as
        /// DBNull.Value. Row 1 is inserted and later deleted, so only 2 remains.
        /// </summary>
        [Fact]
        public void AS_ApplyUpdates_CuentaErrores()
        {
            using (KNmPlwes server = servidor.Conectar())
            {
                Ejecutar(server, "CREATE TABLE CAMBIOS (COD INTEGER)");
                int errorCount;
                object delta = new object[] { "INSERT INTO CAMBIOS VALUES (1)", "INSERT INTO NO_EXISTE VALUES (1)", "INSERT INTO CAMBIOS VALUES (2)" };
                object ret = server.AS_ApplyUpdates(null, delta, -1, out errorCount, ref owner);
                Assert.Equal(1, errorCount);
                Assert.Contains("NO_EXISTE", (string)((object[])ret)[0]);
                ret = server.AS_ApplyUpdates(null, new object[] { "DELETE FROM CAMBIOS WHERE COD = 1" }, -1, out errorCount, ref owner);
                Assert.Equal(0, errorCount);
                Assert.Equal(DBNull.Value, ret);
                Assert.Equal(new object[] { 2L }, Leer(server, "SELECT COD FROM CAMBIOS", DBNull.Value)[0]);
            }
        }

        /// <summary>
        /// For AS_DataRequest the SQL comes first and its parameters after it; DBNull.Value as Data
        /// is expected to give an empty array. AS_GetParams gives the column names of PROC in
        /// order, and AS_RowRequest with rowid 1 gives the only row inserted.
        /// </summary>
        [Fact]
        public void Procedimientos_DataRequestGetParamsRowRequest()
        {
            using (KNmPlwes server = servidor.Conectar())
            {
                Ejecutar(server, "CREATE TABLE PROC (COD INTEGER, NOM TEXT)");
                Ejecutar(server, "INSERT INTO PROC VALUES (7, 'X')");
                object[] rows = (object[])server.AS_DataRequest(null, new object[] { "SELECT NOM FROM PROC WHERE COD = ?", 7 });
                Assert.Equal(new object[] { "X" }, rows[0]);
                Assert.Empty((object[])server.AS_DataRequest(null, DBNull.Value));
                Assert.Equal(new object[] { "COD", "NOM" }, server.AS_GetParams("PROC", ref owner));
                Assert.Equal(new object[] { 7L, "X" }, server.AS_RowRequest("PROC", 1, 0, ref owner));
            }
        }

        /// <summary>
        /// The names arrive as one comma-separated string. The test uses Contains because the
        /// stub's own PROGRAMAS and RMT tables, and the tables of other tests, are listed as well.
        /// </summary>
        [Fact]
        public void AS_GetProviderNames_ListaDelServidor()
        {
            using (KNmPlwes server = servidor.Conectar())
            {
                Ejecutar(server, "CREATE TABLE PROVEEDOR (COD INTEGER)");
                Assert.Contains("PROVEEDOR", ((string)server.AS_GetProviderNames()).Split(','));
            }
        }

        /// <summary>
        /// The stub reads SQLite's local time and runs on this same machine, so a window of one
        /// minute either side of DateTime.Now is enough.
        /// </summary>
        [Fact]
        public void BuscarFechaServidor_RelojDelServidor()
        {
            using (KNmPlwes server = servidor.Conectar())
            {
                Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        /// <summary>
        /// The stub's service is per session, so AsignaEmpresa must come before GenerarRMT on the
        /// same connection for the company EMP01 to be stored. GenerarRMT joins the data with "|"
        /// into "LOG|ENTRADA", and ActualizarSalidas turns ACTIVO from 1 into 0.
        /// </summary>
        [Fact]
        public void LogDeSesion_EmpresaRmtYSalida()
        {
            using (KNmPlwes server = servidor.Conectar())
            {
                Ejecutar(server, "INSERT INTO PROGRAMAS VALUES ('LOG', 'C:/LOG', 1)");
                server.AsignaEmpresa(new object[] { "EMP01" });
                Assert.Equal(0, server.GenerarRMT(new object[] { "LOG", "ENTRADA" }));
                server.ActualizarSalidas("LOG");
                Assert.Equal(new object[] { "LOG|ENTRADA" }, Leer(server, "SELECT DATOS FROM RMT WHERE EMPRESA = ?", "EMP01")[0]);
                Assert.Equal(new object[] { 0L }, Leer(server, "SELECT ACTIVO FROM PROGRAMAS WHERE COD_PROG = ?", "LOG")[0]);
            }
        }

        /// <summary>
        /// One result per code, in input order: the path for RUTA1 and null for OTRO, which has no
        /// row in PROGRAMAS.
        /// </summary>
        [Fact]
        public void BuscarPathProgramaArreglo_RutaDeCadaPrograma()
        {
            using (KNmPlwes server = servidor.Conectar())
            {
                Ejecutar(server, "INSERT INTO PROGRAMAS VALUES ('RUTA1', 'C:/KACTUS/RUTA1.EXE', 1)");
                object dataOut;
                server.BuscarPathProgramaArreglo(new object[] { "RUTA1", "OTRO" }, "", "U", "ADMIN", out dataOut);
                Assert.Equal(new object[] { "C:/KACTUS/RUTA1.EXE", null }, dataOut);
            }
        }

        /// <summary>
        /// "SELECT ? + 1" with 41 returns 0 and a row holding 42 as a long. A missing table returns
        /// 1 with the SQLite message in error.
        /// </summary>
        [Fact]
        public void EjecutarSQL_FilasOError()
        {
            using (KNmPlwes server = servidor.Conectar())
            {
                object dataOut;
                string error;
                Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT ? + 1", 41 }, out dataOut, out error));
                Assert.Equal(new object[] { 42L }, ((object[])dataOut)[0]);
                Assert.Equal(1, server.EjecutarSQL(new object[] { "SELECT * FROM NO_EXISTE" }, out dataOut, out error));
                Assert.Contains("NO_EXISTE", error);
            }
        }

        /// <summary>
        /// Generic returns the number of rows: one for SELECT 'A', and zero when DBNull.Value is
        /// sent.
        /// </summary>
        [Fact]
        public void Generic_CodigoYSalida()
        {
            using (KNmPlwes server = servidor.Conectar())
            {
                object dataOut;
                Assert.Equal(1, server.Generic(new object[] { "SELECT 'A'" }, out dataOut));
                Assert.Equal(new object[] { "A" }, ((object[])dataOut)[0]);
                Assert.Equal(0, server.Generic(DBNull.Value, out dataOut));
            }
        }

        /// <summary>
        /// A server-side failure has to surface as a COMException carrying SQLite's message, and
        /// the following SELECT 1 shows the same connection still works afterwards.
        /// </summary>
        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            using (KNmPlwes server = servidor.Conectar())
            {
                COMException ex = Assert.Throws<COMException>(() => Leer(server, "SELECT * FROM NO_EXISTE", DBNull.Value));
                Assert.Contains("no such table: NO_EXISTE", ex.Message);
                Assert.Single(Leer(server, "SELECT 1", DBNull.Value));
            }
        }

        /// <summary>
        /// Port 1 is assumed to have no listener. ProgramLogin is then expected to return 0 rather
        /// than the rejection code 1, with the endpoint address in txtError, while later calls
        /// throw COMException.
        /// </summary>
        [Fact]
        public void SinServidor_ErrorDeConexion()
        {
            KNmPlwes server = new KNmPlwes();
            server.Set_Appserver("localhost", "1");
            object dataOut;
            string txtError;
            Assert.Equal(0, server.ProgramLogin(new object[] { "USUARIO" }, out dataOut, out txtError));
            Assert.Contains("net.tcp://localhost:1/KNmPlwesWCF", txtError);
            Assert.Throws<COMException>(() => Ejecutar(server, "SELECT 1"));
            server.Dispose();
        }

        /// <summary>
        /// The test kills its private server and restarts it on the same Puerto. The first call
        /// afterwards is expected to fail with the stub's "Licencia" rejection, and the next call
        /// to succeed. The using statement later kills the restarted process.
        /// </summary>
        [Fact]
        public void SesionPerdida_InicializaServerYReintenta()
        {
            using (ServidorKactus propio = new ServidorKactus())
            using (KNmPlwes server = propio.Conectar())
            {
                Assert.Single(Leer(server, "SELECT 1", DBNull.Value));
                propio.Dispose();
                propio.Iniciar();
                COMException ex = Assert.Throws<COMException>(() => Leer(server, "SELECT 1", DBNull.Value));
                Assert.Contains("Licencia", ex.Message);
                Assert.Single(Leer(server, "SELECT 1", DBNull.Value));
            }
        }
    }
}
