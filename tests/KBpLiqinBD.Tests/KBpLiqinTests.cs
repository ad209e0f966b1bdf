using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using AppServer;
using Xunit;
namespace KBpLiqinBD.Tests
{
    /// <summary>
    /// Drives KBpLiqin as the legacy caller does, against the stand-in application server started
    /// in this process. Each test uses tables of its own names, as the database is shared.
    /// </summary>
    public class KBpLiqinTests
    {
        /// <summary>
        /// Static, so the listener starts once for the whole class; port 0 takes any free port, and
        /// 600 seconds keeps idle closes out of ordinary tests.
        /// </summary>
        private static readonly int port = Listener.Start(0, 600);
        /// <summary>
        /// A 2-second idle time, so the idle test's 3-second sleep makes the server drop its
        /// connections.
        /// </summary>
        private static readonly int idlePort = Listener.Start(0, 2);
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with "owner";
        /// ProviderIsRead checks that the ref round-trips leave it unchanged.
        /// </summary>
        private object ownerData = "owner";

        private static KBpLiqin Connect(int serverPort)
        {
            KBpLiqin liqin = new KBpLiqin();
            liqin.Set_Appserver("localhost", serverPort.ToString());
            return liqin;
        }

        private static KBpLiqin Login()
        {
            return Login(port);
        }

        private static KBpLiqin Login(int serverPort)
        {
            KBpLiqin liqin = Connect(serverPort);
            Assert.Equal(0, liqin.ProgramLogin(new object[] { "ana" }, out object data, out string error));
            return liqin;
        }

        private static object[] Sql(KBpLiqin liqin, params object[] data)
        {
            // Asserting 0 makes any SQL error fail the calling test; the rows come back as an
            // object[] of object[].
            Assert.Equal(0, liqin.EjecutarSQL(data, out object rows, out string error));
            return (object[])rows;
        }

        [Fact]
        public void ProgramLoginReturnsTheUserAndSession()
        {
            // A listener of its own, so connections left by other tests don't count in the check
            // below.
            int own = Listener.Start(0, 600);
            KBpLiqin liqin = Connect(own);
            Assert.Equal(0, liqin.ProgramLogin(new object[] { "ana" }, out object data, out string error));
            object[] session = (object[])data;
            Assert.Equal("ana", session[0]);
            Assert.IsType<int>(session[1]);
            // Connecting again leaves one connection to the server open, not two.
            liqin.Set_Appserver("localhost", own.ToString());
            Assert.Equal(0, liqin.ProgramLogin(new object[] { "ana" }, out data, out error));
            // Counts client-side ends only, since those have the server's port as their remote
            // port; a second live connection would make Single fail.
            Assert.Single(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(), c => c.RemoteEndPoint.Port == own && c.State == TcpState.Established);
        }

        [Fact]
        public void EjecutarSQLCreatesFillsAndReadsATable()
        {
            KBpLiqin liqin = Login();
            Sql(liqin, "create table sql_t (a integer, b text)");
            Sql(liqin, "insert into sql_t values (@p1, @p2)", 7, "siete");
            // The int 7 is bound as @p1 and read back as SQLite's integer type, long, hence 7L.
            Assert.Equal(new object[] { new object[] { 7L, "siete" } }, Sql(liqin, "select * from sql_t"));
        }

        [Fact]
        public void ProviderIsRead()
        {
            KBpLiqin liqin = Login();
            Sql(liqin, "create table prov_t (a integer, b text); insert into prov_t values (1, 'x'), (2, 'y'), (3, 'z')");
            Assert.Contains("prov_t", (object[])liqin.AS_GetProviderNames());
            Assert.Equal(new object[] { "a", "b" }, liqin.AS_GetParams("prov_t", ref ownerData));
            object parameters = new object[0];
            // Count 2 caps the reply at two rows though the table holds three, and RecsOut reports
            // 2.
            object rows = liqin.AS_GetRecords("prov_t", 2, out int count, 0, null, ref parameters, ref ownerData);
            Assert.Equal(2, count);
            Assert.Equal(new object[] { new object[] { 1L, "x" }, new object[] { 2L, "y" } }, rows);
            // The table has no integer primary key, so rowid follows insert order and rowid 2 is
            // the row (2, 'y').
            Assert.Equal(new object[] { 2L, "y" }, liqin.AS_RowRequest("prov_t", 2, 0, ref ownerData));
            // The first element is the SQL and the rest are bound from @p1, so 3 selects 'z'.
            Assert.Equal(new object[] { new object[] { "z" } }, liqin.AS_DataRequest("prov_t", new object[] { "select b from prov_t where a = @p1", 3 }));
            Assert.Equal("owner", ownerData);
        }

        [Fact]
        public void ProviderIsWritten()
        {
            KBpLiqin liqin = Login();
            Sql(liqin, "create table upd_t (a integer primary key, b text)");
            object delta = new object[] { new object[] { 1, "x" }, new object[] { 2, "y" } };
            Assert.Equal(DBNull.Value, liqin.AS_ApplyUpdates("upd_t", delta, 0, out int errors, ref ownerData));
            Assert.Equal(0, errors);
            object parameters = new object[] { 1 };
            liqin.AS_Execute("upd_t", "delete from upd_t where a = @p1", ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { 2L, "y" } }, Sql(liqin, "select * from upd_t"));
        }

        [Fact]
        public void GenericHandsTheDataOn()
        {
            Assert.Equal(2, Login().Generic(new object[] { 1, "a" }, out object data));
            Assert.Equal(new object[] { 1, "a" }, data);
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServerDate()
        {
            Assert.InRange(Login().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void BuscarPathProgramaArregloUsesTheCompany()
        {
            KBpLiqin liqin = Login();
            // The company is kept in this connection's session, so the path call must go through
            // the same instance to see it.
            liqin.AsignaEmpresa(new object[] { "EMP" });
            liqin.BuscarPathProgramaArreglo(new object[] { "nomina", "rmt" }, "-a", "U", "ana", out object paths);
            // Each path is company + "/" + program + ".exe " + params, e.g. "EMP/nomina.exe -a".
            Assert.Equal(new object[] { "EMP/nomina.exe -a", "EMP/rmt.exe -a" }, paths);
        }

        [Fact]
        public void ActualizarSalidasAndGenerarRMTReachTheServer()
        {
            KBpLiqin liqin = Login();
            liqin.ActualizarSalidas("NOM01");
            // ActualizarSalidas returns nothing and is checked only by not throwing; GenerarRMT
            // returns the number of items sent, 3.
            Assert.Equal(3, liqin.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void ProgresoFollowsProcesar()
        {
            KBpLiqin liqin = Login();
            // Procesar stores {3, 3} as the session's progress, and Progreso below reads it back,
            // so the order of these two calls matters.
            Assert.Equal(0, liqin.Procesar(new object[] { "a", "b", "c" }, out object done, out string error));
            Assert.Equal(new object[] { 3 }, done);
            Assert.Equal(0, liqin.Progreso(new object[0], out object progress, out error));
            Assert.Equal(new object[] { 3, 3 }, progress);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KBpLiqin liqin = Login();
            liqin.Dispose();
            // A call after Dispose fails with a COMException instead of reaching the server.
            Assert.Throws<COMException>(() => liqin.Generic(new object[] { 1 }, out object data));
        }

        [Fact]
        public void AfterAnIdleCloseAS_GetRecordsReconnectsAndGenericReportsInactivity()
        {
            KBpLiqin reconnects = Login(idlePort);
            KBpLiqin reports = Login(idlePort);
            Sql(reconnects, "create table idle_t (a integer); insert into idle_t values (5)");
            // Longer than the 2-second idle time, so the server has closed both connections by
            // now.
            Thread.Sleep(3000);
            object parameters = new object[0];
            // The read still succeeds after the close, and the row is there because the database
            // outlives the closed session.
            Assert.Equal(new object[] { new object[] { 5L } }, reconnects.AS_GetRecords("idle_t", -1, out int count, 0, "", ref parameters, ref ownerData));
            COMException ex = Assert.Throws<COMException>(() => reports.Generic(new object[] { 1 }, out object data));
            // The other instance gets the inactivity text instead of a result.
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        [Fact]
        public void RefusedLoginsReportWhy()
        {
            KBpLiqin liqin = Connect(port);
            Assert.Equal(1, liqin.ProgramLogin(new object[] { "" }, out object data, out string error));
            Assert.Equal("No user given", error);
            // A bare string where an object[] is expected is refused with a COMException, not a
            // return code.
            Assert.Throws<COMException>(() => liqin.ProgramLogin("ana", out data, out error));
        }

        [Fact]
        public void ServerFaultReachesTheCallerWithItsText()
        {
            // No login on this connection, so the server faults; its text arrives in the
            // COMException message.
            COMException ex = Assert.Throws<COMException>(() => Connect(port).Generic(new object[] { 1 }, out object data));
            Assert.Contains("has not logged in", ex.Message);
        }

        [Fact]
        public void EjecutarSQLReportsBadSQL()
        {
            // The SQLite syntax error is caught on the server and comes back as return code 1 with
            // its message.
            Assert.Equal(1, Login().EjecutarSQL(new object[] { "selec 1" }, out object rows, out string error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void DBNullInputIsSentAsAnEmptyString()
        {
            KBpLiqin liqin = Login();
            object parameters = DBNull.Value;
            // The DBNull parameters are sent as "", so select @p1 yields "" and the ref argument
            // comes back as "".
            Assert.Equal(new object[] { new object[] { "" } }, liqin.AS_GetRecords("", -1, out int count, 0, "select @p1", ref parameters, ref ownerData));
            Assert.Equal("", parameters);
            // Generic echoes its input, so the DBNull becomes a one-item array { "" } and the
            // count is 1.
            Assert.Equal(1, liqin.Generic(DBNull.Value, out object data));
            Assert.Equal(new object[] { "" }, data);
        }

        [Fact]
        public void AS_ApplyUpdatesCountsFailedRows()
        {
            KBpLiqin liqin = Login();
            Sql(liqin, "create table fail_t (a integer primary key)");
            // The second row repeats primary key 1, so only that insert fails, giving one error
            // and one UNIQUE message.
            object delta = new object[] { new object[] { 1 }, new object[] { 1 } };
            object messages = liqin.AS_ApplyUpdates("fail_t", delta, 0, out int errors, ref ownerData);
            Assert.Equal(1, errors);
            Assert.Contains("UNIQUE", (string)Assert.Single((object[])messages));
        }

        [Fact]
        public void AS_DataRequestCastsBeforeItsTry()
        {
            // Assert.Throws requires exactly InvalidCastException, so a COMException here would
            // fail the test.
            Assert.Throws<InvalidCastException>(() => Login().AS_DataRequest("", "select 1"));
        }
    }
}
