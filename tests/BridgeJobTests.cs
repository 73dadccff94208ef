using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using AppServerStub;
using Xunit;

namespace AppServerBridge.Tests
{
    /// <summary>
    /// Each job of the bridge, called as the example calls it, against the stand-in application
    /// server started in-process on a free loopback port.
    /// </summary>
    public class BridgeJobTests : IDisposable
    {
        /// <summary>
        /// Not readonly, because RestartServer replaces it; xUnit makes a new instance for each
        /// test, so each test gets its own port.
        /// </summary>
        StandInServer server = new StandInServer(0);
        readonly ComServerBridge bridge = new ComServerBridge();
        readonly IComServerBridge client;
        readonly Midas.IAppServer midas;

        public BridgeJobTests()
        {
            client = bridge;
            midas = bridge;
            client.Set_Appserver("localhost", server.Port.ToString());
        }

        public void Dispose()
        {
            bridge.Dispose();
            server.Dispose();
        }

        int LogIn(string password = "secret") => client.ProgramLogin(new object[] { "ana", password }, out _, out _);

        /// <summary>Takes the server down, closing every connection, and starts it again on the same port.</summary>
        void RestartServer()
        {
            var port = server.Port;
            server.Dispose();
            server = new StandInServer(port);
        }

        static string Printed(Action call)
        {
            var original = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try { call(); }
            finally { Console.SetOut(original); }
            return printed.ToString();
        }

        [Fact]
        public void ProgramLogin()
        {
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out var dataOut, out var error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void GenericSendsTheArrayAndANullVariantAsOneEmptyString()
        {
            LogIn();
            Assert.Equal(2, client.Generic(new object[] { "a", 1 }, out var dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            LogIn();
            Assert.Contains("ActualizarSalidas: NOM01", Printed(() => client.ActualizarSalidas("NOM01")));
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            LogIn();
            client.BuscarPathProgramaArreglo(new object[] { "nomina", "personal" }, "-x", "U", "ana", out var dataOut);
            Assert.Equal(new object[] { "programs/U/nomina.exe -x", "programs/U/personal.exe -x" }, dataOut);
        }

        [Fact]
        public void GenerarRMT()
        {
            LogIn();
            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa()
        {
            LogIn();
            Assert.Contains("AsignaEmpresa: 01, Norte", Printed(() => client.AsignaEmpresa(new object[] { "01", "Norte" })));
        }

        [Fact]
        public void EjecutarSQL()
        {
            LogIn();
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT name FROM users WHERE login = :login", "ana" }, out var dataOut, out var error));
            Assert.Equal(new object[] { "SELECT name FROM users WHERE login = :login", "ana" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void AS_GetRecordsWrapsAScalarSendsNullTextAsEmptyAndClearsParams()
        {
            LogIn();
            object parameters = 5, owner = null;
            Assert.Equal(new object[] { 5 }, midas.AS_GetRecords("users", -1, out var recsOut, 0, null, ref parameters, ref owner));
            Assert.Equal(1, recsOut);
            Assert.Equal("", owner);
            Assert.Equal("", parameters);

            parameters = DBNull.Value;
            Assert.Equal(new object[] { "" }, midas.AS_GetRecords("users", -1, out recsOut, 0, "SELECT 1", ref parameters, ref owner));
        }

        [Fact]
        public void AS_ApplyUpdatesTurnsANullResultIntoDBNull()
        {
            LogIn();
            object owner = null;
            Assert.Equal(DBNull.Value, midas.AS_ApplyUpdates("users", new object[] { "ana" }, 0, out var errorCount, ref owner));
            Assert.Equal(0, errorCount);
        }

        [Fact]
        public void AS_DataRequestSendsANullVariantAsOneEmptyString()
        {
            LogIn();
            Assert.Equal(new object[] { "ana", 7 }, midas.AS_DataRequest("users", new object[] { "ana", 7 }));
            Assert.Equal(new object[] { "" }, midas.AS_DataRequest("users", DBNull.Value));
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            LogIn();
            object owner = null;
            midas.AS_DataRequest("users", new object[] { 1 });
            midas.AS_GetParams("roles", ref owner);
            // A session records each provider the first time a call names it, in order; LogIn
            // names none, so the fresh session holds just these two.
            Assert.Equal("users,roles", midas.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams()
        {
            LogIn();
            object owner = "mine";
            Assert.Equal(new object[] { "users", "mine" }, midas.AS_GetParams("users", ref owner));
        }

        [Fact]
        public void AS_RowRequest()
        {
            LogIn();
            object owner = null;
            Assert.Equal(new object[] { "row", 2 }, midas.AS_RowRequest("users", "row", 2, ref owner));
        }

        [Fact]
        public void AS_Execute()
        {
            LogIn();
            object parameters = new object[] { "ana" }, owner = null;
            midas.AS_Execute("users", "DELETE FROM users WHERE login = :login", ref parameters, ref owner);
            Assert.Equal("DELETE FROM users WHERE login = :login", owner);
        }

        // Error paths

        [Fact]
        public void AFaultBecomesACOMExceptionWithTheFaultMessageAlone()
        {
            var ex = Assert.Throws<COMException>(() => client.GenerarRMT(new object[] { 1 }));
            Assert.Equal("login needed", ex.Message);
        }

        [Fact]
        public void AfterTheServerComesBackTheCallReconnectsAndReplaysTheLogin()
        {
            LogIn();
            RestartServer();
            // The restart drops the connection and the new session starts logged out, so an answer
            // of 1 means the bridge reconnected and sent the login again first.
            Assert.Equal(1, client.GenerarRMT(new object[] { 1 }));
        }

        [Fact]
        public void AFailedReplayedLoginRaisesTheServerErrorText()
        {
            // The login is refused with code 1, yet the test expects the bridge to replay it after
            // the restart and raise its error text.
            Assert.Equal(1, LogIn(password: ""));
            RestartServer();
            var ex = Assert.Throws<COMException>(() => client.GenerarRMT(new object[] { 1 }));
            Assert.Equal("user and password are both needed", ex.Message);
        }

        [Fact]
        public void ANewChannelReleasesTheOneItReplaces()
        {
            LogIn();
            client.Set_Appserver("localhost", server.Port.ToString());
            LogIn();
            // The server counts a connection until its Serve loop sees it close, so the count is
            // polled for up to five seconds until only the new channel's session is left.
            Assert.True(SpinWait.SpinUntil(() => server.OpenSessions == 1, 5000));
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            LogIn();
            bridge.Dispose();
            var ex = Assert.Throws<COMException>(() => client.GenerarRMT(new object[] { 1 }));
            // The disposed channel's exception must reach the COM caller as a COMException whose
            // message begins with its type name.
            Assert.StartsWith(typeof(ObjectDisposedException).FullName, ex.Message);
        }
    }
}
