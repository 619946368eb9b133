using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KBiNorlazoBD;
using KBiNorlazoServer;
using Xunit;

namespace KBiNorlazoBD.Tests
{
    /// <summary>
    /// Each test creates KBiNorlazo as a host does, against the stand-in server on a free port.
    /// </summary>
    public class KBiNorlazoTests : IDisposable
    {
        private readonly int puerto = PuertoLibre();
        private Servidor host;
        private readonly KBiNorlazo cliente = new KBiNorlazo();
        private object datos;
        private string error;

        public KBiNorlazoTests()
        {
            host = Iniciar("clave");
            cliente.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            cliente.Dispose();
            host.Close();
        }

        /// <summary>
        /// Binding to port 0 makes the OS pick an unused port, and stopping the listener frees it
        /// for the server; Connect also uses such a port, with nothing bound to it, as one that
        /// refuses connections.
        /// </summary>
        private static int PuertoLibre()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        private Servidor Iniciar(string clave)
        {
            Servidor h = new Servidor(puerto, "usuario", clave);
            h.Open();
            return h;
        }

        /// <summary>Drops every session, as a restart of the application server does.</summary>
        private void Reiniciar(string clave = "clave")
        {
            // Each new Servidor opens its own in-memory SQLite database, so tables made before the
            // restart are gone; passing another clave makes later logins with "clave" fail.
            host.Close();
            host = Iniciar(clave);
        }

        private int Login(string clave = "clave")
        {
            return cliente.ProgramLogin(new object[] { "usuario", clave }, out datos, out error);
        }

        private object[] Sql(string sql)
        {
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { sql }, out datos, out error));
            return (object[])datos;
        }

        /// <summary>
        /// SQLite gives these rows rowids 1 to 3, which RowRequest relies on; the third row has a
        /// null b.
        /// </summary>
        private void Tabla()
        {
            Login();
            Sql("create table t(a, b)");
            Sql("insert into t values (1, 'x'), (2, 'y'), (3, null)");
        }

        [Fact]
        public void Connect()
        {
            // Set_Appserver is expected to connect at once, throwing SocketException when nothing
            // listens, not on a later call.
            Assert.Throws<SocketException>(() => new KBiNorlazo().Set_Appserver("localhost", PuertoLibre().ToString()));
            Assert.Equal(0, Login());
        }

        [Fact]
        public void LogIn()
        {
            Assert.Equal(0, Login());
            Assert.Equal(new object[] { "usuario" }, datos);
            Assert.Equal("", error);
            Assert.Equal(1, Login("mala"));
            Assert.Equal("Usuario o clave incorrectos", error);
        }

        [Fact]
        public void LogInOnDroppedSession()
        {
            Login();
            Reiniciar();
            // The server's own success reply sets error to "", so the non-empty error expected
            // here must come from the client.
            Assert.Equal(0, Login());
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ServerDate()
        {
            Login();
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void RunSql()
        {
            Tabla();
            Assert.Empty(Sql("create table u(c)"));
            // SQLite returns integers as Int64, hence 1L, and the server turns DBNull into null,
            // so row 3 reads { 3L, null }.
            Assert.Equal(new object[] { new object[] { 1L, "x" }, new object[] { 3L, null } }, Sql("select * from t where a <> 2"));
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "select * from nada" }, out datos, out error));
            Assert.Contains("no such table: nada", error);
        }

        [Fact]
        public void ProviderNames()
        {
            Tabla();
            Sql("create table u(c)");
            Assert.Equal(new object[] { "t", "u" }, cliente.AS_GetProviderNames());
        }

        [Fact]
        public void FetchRecords()
        {
            Tabla();
            // The query has two ? marks, so the server binds 1 and "y" and drops "sobra"; rows 2
            // and 3 both match a > 1, and Count 1 keeps only the first, giving recs 1.
            object parametros = new object[] { 1, "y", "sobra" };
            object owner = null;
            int recs;
            object filas = cliente.AS_GetRecords("t", 1, out recs, 0, "select a from t where a > ? or b = ?", ref parametros, ref owner);
            Assert.Equal(1, recs);
            Assert.Equal(new object[] { new object[] { 2L } }, filas);
            // The client is expected to hand Params back as an empty string, not the array it was
            // given.
            Assert.Equal("", parametros);
        }

        [Fact]
        public void FetchRecordsNormalizesWhatItSends()
        {
            Tabla();
            object parametros = DBNull.Value;
            object owner = null;
            int recs;
            // The server lists the whole table only when CommandText is "", so getting all three
            // rows shows the client sends null as "".
            cliente.AS_GetRecords("t", -1, out recs, 0, null, ref parametros, ref owner);
            Assert.Equal(3, recs);
            Assert.Equal("", parametros);
            parametros = 3;
            // The scalar 3 must reach the server as a one-element array to bind the single ? mark;
            // it selects row 3, whose b is null.
            object filas = cliente.AS_GetRecords("t", -1, out recs, 0, "select b from t where a = ?", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { null } }, filas);
        }

        [Fact]
        public void ApplyUpdates()
        {
            Tabla();
            object owner = null;
            int errores;
            object delta = new object[] { new object[] { 4, "z" }, new object[] { 5, "w" } };
            // The server returns null when no row fails; the client is expected to pass that on as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("t", delta, 0, out errores, ref owner));
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { new object[] { 4L, "z" }, new object[] { 5L, "w" } }, Sql("select * from t where a > 3"));
            // Each row is inserted separately: { 6 } gives SQLite a column-count error for the
            // two-column t, while { 7, "v" } is still inserted, so exactly one error comes back.
            delta = new object[] { new object[] { 6 }, new object[] { 7, "v" } };
            object fallos = cliente.AS_ApplyUpdates("t", delta, 0, out errores, ref owner);
            Assert.Equal(1, errores);
            Assert.Contains("2 columns", (string)Assert.Single((object[])fallos));
        }

        [Fact]
        public void ExecuteCommand()
        {
            Tabla();
            object parametros = new object[] { 9, "n" };
            object owner = null;
            cliente.AS_Execute("t", "insert into t values (?, ?)", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { "n" } }, Sql("select b from t where a = 9"));
            // The server lets this SqliteException out as a fault with its detail, and the client
            // is expected to raise it as a COMException carrying the SQLite message.
            COMException e = Assert.Throws<COMException>(() => cliente.AS_Execute("t", "delete from nada", ref parametros, ref owner));
            Assert.Contains("no such table: nada", e.Message);
        }

        [Fact]
        public void ProviderParams()
        {
            Tabla();
            object owner = null;
            Assert.Equal(new object[] { "a", "b" }, cliente.AS_GetParams("t", ref owner));
        }

        [Fact]
        public void RowRequest()
        {
            Tabla();
            object owner = null;
            Assert.Equal(new object[] { 2L, "y" }, cliente.AS_RowRequest("t", 2, 0, ref owner));
            // No row has rowid 99, so the server's FirstOrDefault yields null, which the client
            // passes on as null, unlike AS_ApplyUpdates.
            Assert.Null(cliente.AS_RowRequest("t", 99, 0, ref owner));
        }

        [Fact]
        public void DataRequest()
        {
            Login();
            Assert.Equal(new object[] { 1, "x" }, cliente.AS_DataRequest("t", new object[] { 1, "x" }));
            // DBNull.Value is expected to travel as a one-element array holding "", which the
            // server echoes back; Generic counts it as one element.
            Assert.Equal(new object[] { "" }, cliente.AS_DataRequest("t", DBNull.Value));
        }

        [Fact]
        public void GenericCall()
        {
            Login();
            Assert.Equal(2, cliente.Generic(new object[] { 1, "a" }, out datos));
            Assert.Equal(new object[] { 1, "a" }, datos);
            Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void ProgramPaths()
        {
            Login();
            cliente.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "A", "7", out datos);
            Assert.Equal(new object[] { "P1", "P2" }, datos);
        }

        [Fact]
        public void GenerateRmt()
        {
            Login();
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AssignCompanyAndRecordExit()
        {
            Login();
            // The server writes to Console in this same process, so swapping Console.Out captures
            // its output; finally restores it even if a call throws.
            TextWriter consola = Console.Out;
            StringWriter salida = new StringWriter();
            Console.SetOut(salida);
            try
            {
                cliente.AsignaEmpresa(new object[] { "E1", 2 });
                cliente.ActualizarSalidas("PRG01");
            }
            finally
            {
                Console.SetOut(consola);
            }
            Assert.Equal("AsignaEmpresa: E1, 2" + Environment.NewLine + "ActualizarSalidas: PRG01" + Environment.NewLine, salida.ToString());
        }

        [Fact]
        public void ReconnectReplaysLogin()
        {
            Login();
            object owner = null;
            int n;
            // No Login follows a restart, so each call succeeds only if the client logs in again
            // with the stored credentials; the commands avoid t because the new database is empty.
            Reiniciar();
            Assert.Equal(new object[] { new object[] { 1L } }, Sql("select 1"));
            Reiniciar();
            object parametros = DBNull.Value;
            Assert.Equal(new object[] { new object[] { 2L } }, cliente.AS_GetRecords("t", -1, out n, 0, "select 2", ref parametros, ref owner));
            Reiniciar();
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("t", new object[0], 0, out n, ref owner));
        }

        [Fact]
        public void ReconnectWithRefusedLogin()
        {
            Login();
            // The restarted server expects "otra", so the client's repeated login with "clave" is
            // refused, and that refusal is expected as the COMException message.
            Reiniciar("otra");
            COMException e = Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "select 1" }, out datos, out error));
            Assert.Equal("Usuario o clave incorrectos", e.Message);
        }

        [Fact]
        public void ErrorsForCom()
        {
            COMException e = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.Equal("Debe ingresar con ProgramLogin antes de esta llamada", e.Message);
            Login();
            // Passing a string where an object[] is expected should fail with a message that
            // starts with the exception type name and two spaces.
            e = Assert.Throws<COMException>(() => cliente.GenerarRMT("no es arreglo"));
            Assert.StartsWith("System.InvalidCastException  ", e.Message);
            Reiniciar();
            // Unlike the calls after restarts in ReconnectReplaysLogin, this Generic call on a
            // dropped session is expected to fail, with its message ending in that notice.
            e = Assert.Throws<COMException>(() => cliente.Generic(new object[] { 1 }, out datos));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
        }

        [Fact]
        public void Release()
        {
            Login();
            // After Dispose, the client is expected to raise COMException rather than reach the
            // server.
            cliente.Dispose();
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
