using System;
using System.Runtime.InteropServices;
using Xunit;

namespace AppServerBridge.Tests
{
    public class AppServerProxyTests : IClassFixture<StandIn>
    {
        readonly StandIn server;
        /// <summary>
        /// Each inner array is one row; the same array serves as the Delta sent and as the expected
        /// result.
        /// </summary>
        readonly object[] twoRows = { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };

        public AppServerProxyTests(StandIn server) => this.server = server;

        [Fact]
        public void ProgramLogin_AnswersZeroOneOrTheNetworkError()
        {
            // Connect(false) gives a proxy that has not logged in yet; correct credentials should
            // give 0 and a dataOut holding only the user name.
            Assert.Equal(0, server.Connect(false).ProgramLogin(new object[] { StandIn.User, StandIn.Password }, out object dataOut, out string error));
            Assert.Equal(new object[] { StandIn.User }, dataOut);
            Assert.Equal(1, server.Connect(false).ProgramLogin(new object[] { StandIn.User, "wrong" }, out _, out error));
            Assert.Equal("Invalid user or password", error);

            var unreachable = new AppServerProxy();
            // FreePort's listener is already stopped, so normally nothing answers on this port.
            string port = StandIn.FreePort();
            unreachable.Set_Appserver("localhost", port);
            // Against an unreachable server the expected result is still 0, with dataOut 0 and the
            // error text naming the port, so the failure shows up in the error and is not thrown.
            Assert.Equal(0, unreachable.ProgramLogin(new object[] { StandIn.User, StandIn.Password }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.Contains(port, error);
        }

        [Fact]
        public void CallBeforeSet_Appserver_IsComException()
        {
            Assert.Throws<COMException>(() => new AppServerProxy().BuscarFechaServidor());
        }

        [Fact]
        public void ServerFault_ReachesClientAsComExceptionWithItsText()
        {
            // Without a login the server's CheckLogin throws; the fault text is expected verbatim
            // in the COMException, for a call that returns a value and for two void calls.
            var proxy = server.Connect(false);
            Assert.Equal("The session has not logged in", Assert.Throws<COMException>(() => proxy.AS_GetProviderNames()).Message);
            Assert.Equal("The session has not logged in", Assert.Throws<COMException>(() => proxy.ActualizarSalidas("NOM001")).Message);
            Assert.Equal("The session has not logged in", Assert.Throws<COMException>(() => proxy.AsignaEmpresa(new object[] { "01" })).Message);
        }

        [Fact]
        public void ApplyUpdatesAndGetRecords_RoundTripRows()
        {
            var proxy = server.Connect();
            // A fresh Guid keeps this test's rows apart from those of other tests sharing the
            // fixture server.
            string provider = Guid.NewGuid().ToString();
            object ownerData = "";
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates(provider, twoRows, 0, out int errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            object parameters = DBNull.Value;
            // A null CommandText is accepted, Count -1 returns both rows, and the DBNull.Value
            // passed in comes back as "".
            Assert.Equal(twoRows, proxy.AS_GetRecords(provider, -1, out int recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);
            // A scalar here and an array at the next assignment are also expected to come back as
            // "".
            parameters = 5;
            // Count 1 takes only the first row, so RecsOut is 1.
            Assert.Equal(new object[] { twoRows[0] }, proxy.AS_GetRecords(provider, 1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
            parameters = new object[] { 5 };
            proxy.AS_GetRecords(provider, 1, out recsOut, 0, "", ref parameters, ref ownerData);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ProviderNamesParamsRowRequestAndExecute_ReachTheProvider()
        {
            var proxy = server.Connect();
            string provider = Guid.NewGuid().ToString();
            object ownerData = "", parameters = "";
            proxy.AS_ApplyUpdates(provider, twoRows, 0, out _, ref ownerData);
            // Provider names arrive as one comma-joined string that also holds names left by other
            // tests, so the test only checks that this provider is among them.
            Assert.Contains(provider, ((string)proxy.AS_GetProviderNames()).Split(','));
            Assert.Equal(2, proxy.AS_GetParams(provider, ref ownerData));
            // Row is used as an index, so 1 selects the second row.
            Assert.Equal(twoRows[1], proxy.AS_RowRequest(provider, 1, 0, ref ownerData));
            proxy.AS_Execute(provider, "UPDATE", ref parameters, ref ownerData);
            Assert.Equal("UPDATE", ownerData);
        }

        [Fact]
        public void DataRequestAndGeneric_SendDBNullAsEmptyString()
        {
            var proxy = server.Connect();
            Assert.Equal(new object[] { "" }, proxy.AS_DataRequest("p", DBNull.Value));
            Assert.Equal(new object[] { 1, "a" }, proxy.AS_DataRequest("p", new object[] { 1, "a" }));
            // A scalar other than DBNull.Value is expected to fail in the proxy with
            // InvalidCastException, not with a COMException.
            Assert.Throws<InvalidCastException>(() => proxy.AS_DataRequest("p", 5));

            // Generic returns the length of what it received, so the DBNull.Value sent as {""}
            // gives 1.
            Assert.Equal(1, proxy.Generic(DBNull.Value, out object dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Equal(2, proxy.Generic(new object[] { 1, "a" }, out dataOut));
            Assert.Equal(new object[] { 1, "a" }, dataOut);
        }

        [Fact]
        public void ProgramCalls_ReachTheServer()
        {
            var proxy = server.Connect();
            // Both processes run on the same machine, so the server clock should fall within one
            // minute of the local one.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            proxy.ActualizarSalidas("NOM001");
            proxy.AsignaEmpresa(new object[] { "01" });
            proxy.BuscarPathProgramaArreglo(new object[] { "NOM001" }, "", "U", StandIn.User, out object paths);
            Assert.Equal(new object[] { "/programas/NOM001" }, paths);
            Assert.Equal(3, proxy.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_AnswersDataOrTheError()
        {
            var proxy = server.Connect();
            // A non-empty first element gives 0 and an echo; an empty one gives 1 and the error
            // text.
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "SELECT 1" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "" }, out _, out error));
            Assert.Equal("The SQL statement is empty", error);
        }

        [Fact]
        public void Dispose_ClosesTheChannel_AndAbortsAFaultedOne()
        {
            var proxy = server.Connect();
            proxy.Dispose();
            // Once disposed, the proxy's channel is closed, so any call is expected to throw a
            // COMException.
            Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());

            var unreachable = new AppServerProxy();
            unreachable.Set_Appserver("localhost", StandIn.FreePort());
            unreachable.ProgramLogin(new object[] { StandIn.User, StandIn.Password }, out _, out _);
            // After a login that could not connect, Dispose must return without throwing for the
            // test to pass.
            unreachable.Dispose();
        }
    }

    public class ReconnectTests
    {
        [Fact]
        public void Set_AppserverAgain_ClosesTheEarlierSession()
        {
            // This test owns its server, which the using declaration kills at the end.
            using var server = new StandIn();
            var proxy = new AppServerProxy();
            // Each round repoints the same proxy and logs in again, and each round must get the
            // user back.
            for (int i = 0; i < 11; i++)
            {
                proxy.Set_Appserver("localhost", server.Port);
                proxy.ProgramLogin(new object[] { StandIn.User, StandIn.Password }, out object dataOut, out _);
                Assert.Equal(new object[] { StandIn.User }, dataOut);
            }
        }

        [Fact]
        public void LostConnection_RebuildsChannelLogsInAgainAndRetries()
        {
            using var server = new StandIn();
            var proxy = server.Connect();
            object ownerData = "", parameters = DBNull.Value;
            object[] rows = { new object[] { 1, "Ana" } };

            // Start kills the server and starts a fresh one whose sessions have not logged in, so
            // a 0 here means the proxy rebuilt its channel, logged in again and retried the call.
            server.Start(StandIn.Password);
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _));
            server.Start(StandIn.Password);
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("p", rows, 0, out _, ref ownerData));
            server.Start(StandIn.Password);
            // The rows applied before this restart died with the old process, so only this second
            // proxy's single row is expected back.
            server.Connect().AS_ApplyUpdates("p", rows, 0, out _, ref ownerData);
            Assert.Equal(rows, proxy.AS_GetRecords("p", -1, out _, 0, "", ref parameters, ref ownerData));

            // The server now expects a different password, so the proxy's automatic re-login fails
            // and its error text is expected as the COMException message.
            server.Start("other");
            Assert.Equal("Invalid user or password", Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _)).Message);
        }
    }
}
