/*
 * Drives KBpGappr over net.tcp against the AppServer stub hosted in this process. Each test
 * instance opens a fresh host on one port picked once per run and aborts it afterwards, while the
 * stub's static users and provider rows stay across hosts. The stub's console output goes to a
 * shared ServerLog, so tests check what arrived by searching its text. ServerLog can also cut a
 * session right after a chosen call to imitate a lost connection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServerStub;
using Xunit;

namespace KBpGapprBD.Tests
{
    /// <summary>
    /// Goes through KBpGappr as the desktop application does, against the stand-in server opened
    /// in this process on a free loopback port. What the server prints for each call is kept in Log.
    /// </summary>
    public class KBpGapprTests : IDisposable
    {
        /// <summary>
        /// Expected at the end of the COMException message when a session is lost; EndsWith allows
        /// any text before it.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        static readonly ServerLog Log = new ServerLog();
        static readonly int Port = FreePort();
        ServiceHost host;

        public KBpGapprTests()
        {
            // Routes the stub's Log lines into the shared log; it is only cleared in the restart
            // test, so checks use Contains.
            Console.SetOut(Log);
            // The stub keeps users in a static dictionary, so ana:secreto stays registered after
            // this host is aborted.
            host = AppServer.Open(Port, new[] { "ana:secreto" });
        }

        public void Dispose()
        {
            host.Abort();
        }

        /// <summary>
        /// What the server prints. The session of the call whose line starts with DropAfter is cut
        /// once that call has run, as a lost connection would.
        /// </summary>
        class ServerLog : StringWriter
        {
            public string DropAfter;

            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                if (DropAfter != null && value.StartsWith(DropAfter))
                {
                    DropAfter = null;
                    // This runs on the service thread inside the logged operation, so
                    // OperationContext.Current is that call's context; the stub method still
                    // completes after the abort.
                    OperationContext.Current.Channel.Abort();
                }
            }
        }

        static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port, which is read back and released
            // for AppServer.Open.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static KBpGappr Connect()
        {
            KBpGappr server = new KBpGappr();
            server.Set_Appserver("localhost:" + Port, "KBpGappr");
            object dataOut;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            Assert.Equal("", error);
            return server;
        }

        [Fact]
        public void RefusedLoginGivesTheServersTextAndLaterCallsFail()
        {
            KBpGappr server = new KBpGappr();
            server.Set_Appserver("localhost:" + Port, "KBpGappr");
            object dataOut;
            string error;
            Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "mala" }, out dataOut, out error));
            Assert.Equal("Usuario o clave no valido: ana", error);
            // The stub's CheckLogin throws a FaultException; the caller is expected to get it as a
            // COMException with the same message.
            COMException refused = Assert.Throws<COMException>(() => server.Generic(new object[] { 1 }, out dataOut));
            Assert.Equal("La sesion no ha ingresado al servidor", refused.Message);
        }

        [Fact]
        public void CallBeforeSetAppserverIsACOMException()
        {
            object dataOut;
            Assert.Throws<COMException>(() => new KBpGappr().Generic(new object[] { 1 }, out dataOut));
        }

        [Fact]
        public void ProvidersSaveReadAndAnswerRequests()
        {
            using (KBpGappr server = Connect())
            {
                object owner = "dueno";
                int errors;
                object reply = server.AS_ApplyUpdates("clientes", new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } }, 0, out errors, ref owner);
                // The stub returns null; the client is expected to give DBNull.Value.
                Assert.Equal(DBNull.Value, reply);
                Assert.Equal(0, errors);

                int recs;
                object param = 5;
                object rows = server.AS_GetRecords("clientes", 1, out recs, 0, null, ref param, ref owner);
                Assert.Equal(new object[] { new object[] { 1, "uno" } }, rows);
                Assert.Equal(1, recs);
                // The stub never writes Params, yet the ref argument is expected back as an empty
                // string.
                Assert.Equal("", param);
                // The scalar 5 arrived as the array {5}, and the null CommandText as an empty
                // string, since Show would print null as the word null.
                Assert.Contains("AS_GetRecords(clientes, 1, 0, , {5}, dueno)", Log.ToString());
                param = DBNull.Value;
                Assert.Equal(2, ((object[])server.AS_GetRecords("clientes", -1, out recs, 0, "select", ref param, ref owner)).Length);
                Assert.Contains("AS_GetRecords(clientes, -1, 0, select, {}, dueno)", Log.ToString());

                // Provider names come back as one comma-joined string, so this is a substring
                // check.
                Assert.Contains("clientes", (string)server.AS_GetProviderNames());
                Assert.Equal(new object[] { 2, "dos" }, server.AS_RowRequest("clientes", new object[] { 2 }, 0, ref owner));
                // The reply is Data.Length, so DBNull.Value arrived as a one-element array; Show
                // prints an array holding one empty string as {}, as in the next line.
                Assert.Equal(1, server.AS_DataRequest("clientes", DBNull.Value));
                Assert.Contains("AS_DataRequest(clientes, {})", Log.ToString());
                Assert.Equal(3, server.AS_DataRequest("clientes", new object[] { 7, 8, 9 }));

                object execParams = new object[] { "a", 3 };
                server.AS_Execute("clientes", "actualizar", ref execParams, ref owner);
                Assert.Equal(new object[] { "actualizar", new object[] { "a", 3 } }, server.AS_GetParams("clientes", ref owner));

                // Cuts the session right after the stub has stored the pedidos row.
                Log.DropAfter = "AS_ApplyUpdates(pedidos";
                COMException lost = Assert.Throws<COMException>(() => server.AS_ApplyUpdates("pedidos", new object[] { new object[] { 1 } }, 0, out errors, ref owner));
                Assert.EndsWith(Inactivity, lost.Message);
                // The same client still reads afterwards and finds that one row.
                Assert.Single((object[])server.AS_GetRecords("pedidos", -1, out recs, 0, "", ref param, ref owner));
            }
        }

        [Fact]
        public void SpecificMethodsReachTheServer()
        {
            using (KBpGappr server = Connect())
            {
                object dataOut;
                string error;
                Assert.Equal(2, server.Generic(new object[] { "a", "b" }, out dataOut));
                Assert.Equal(new object[] { "a", "b" }, dataOut);
                // As with AS_DataRequest, DBNull.Value arrives as one empty string, which Generic
                // echoes back.
                Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, dataOut);

                Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

                server.ActualizarSalidas("P01");
                server.AsignaEmpresa(new object[] { "E7" });
                // These two return nothing, so only the log shows they arrived; a lone object[]
                // argument becomes Log's params array itself, hence AsignaEmpresa(E7) without
                // braces.
                Assert.Contains("ActualizarSalidas(P01)", Log.ToString());
                Assert.Contains("AsignaEmpresa(E7)", Log.ToString());

                server.BuscarPathProgramaArreglo(new object[] { "nomina", "ventas" }, "p", "t", "u", out dataOut);
                Assert.Equal(new object[] { "programas/nomina.exe", "programas/ventas.exe" }, dataOut);
                Assert.Contains("BuscarPathProgramaArreglo({nomina, ventas}, p, t, u)", Log.ToString());

                Assert.Equal(3, server.GenerarRMT(new object[] { "1", "2", "3" }));

                Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "select 1" }, dataOut);
                Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out dataOut, out error));
                Assert.Equal("La sentencia SQL esta vacia", error);

                Assert.Equal(0, server.DiviPol(new object[] { "05", "001" }, out dataOut, out error));
                Assert.Equal(new object[] { "05", "001" }, dataOut);
            }
        }

        [Fact]
        public void AfterARestartRetriedCallsLogInAgainAndOthersReportInactivity()
        {
            KBpGappr retried = Connect();
            KBpGappr reader = Connect();
            KBpGappr reported = Connect();
            // The three clients' sessions die, while the static users dictionary still holds ana,
            // though the new host gets no user list.
            host.Abort();
            host = AppServer.Open(Port, new string[0]);
            Log.GetStringBuilder().Clear();

            object dataOut;
            string error;
            // Expected to succeed through a fresh ProgramLogin with the stored credentials, as the
            // log check shows.
            Assert.Equal(0, retried.EjecutarSQL(new object[] { "select 2" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 2" }, dataOut);
            Assert.Contains("ProgramLogin(ana, secreto)", Log.ToString());
            int recs;
            object param = "", owner = "";
            reader.AS_GetRecords("clientes", 0, out recs, 0, "", ref param, ref owner);
            // Splitting gives one more piece than there are matches, so 2 means exactly two
            // logins: the retried client's and the reader's.
            Assert.Equal(2, Log.ToString().Split(new[] { "ProgramLogin(ana, secreto)" }, StringSplitOptions.None).Length - 1);

            // Generic is expected not to log in again but to fail with the inactivity text.
            COMException lost = Assert.Throws<COMException>(() => reported.Generic(new object[] { 1 }, out dataOut));
            Assert.EndsWith(Inactivity, lost.Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KBpGappr server = Connect();
            server.Dispose();
            // After Dispose a call is expected to fail with a COMException.
            Assert.Throws<COMException>(() => server.GenerarRMT(new object[] { "1" }));
        }
    }
}
