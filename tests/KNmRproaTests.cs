/*
 * Drives each call of the KNmRproa client against an application server started inside this
 * process. It checks return values, the out and ref values the server sends back, and how faults
 * surface. All tests share one server through the static Port. Most tests begin with Connect,
 * which logs in, and then Apply, which stores two rows under a fresh provider so tests never read
 * each other's data. The error-path tests expect server faults, a closed channel and wrong
 * argument types all to arrive as COMException, whose message carries the server's text.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace KNmRproaBD.Tests
{
    /// <summary>
    /// Each job of KNmRproa, then its error paths, against the application-server stand-in
    /// started in this process on a free port of 127.0.0.1.
    /// </summary>
    public class KNmRproaTests
    {
        /// <summary>
        /// Starts once, when the class is first used; port 0 lets Start choose a free port, and
        /// Start returns the port it chose. The second argument is 3 in
        /// LostSession_ReconnectsOrReports, whose 4-second sleeps expire the session.
        /// </summary>
        static readonly int Port = AppServer.Program.Start(0, 600);
        /// <summary>
        /// Text the tests expect at the end of a fault message when the session has expired and the
        /// call does not reconnect.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Binds a new client to the given port. Passing login false leaves it logged out, which
        /// ProgramLogin_ReturnsTheServersCodeAndData and CallBeforeLogin_RaisesTheServersFault
        /// need.
        /// </summary>
        static KNmRproa Connect(int port, bool login = true)
        {
            KNmRproa client = new KNmRproa();
            client.Set_Appserver("localhost:" + port, "KNmRproa");
            object dataOut;
            string error;
            if (login)
                Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            return client;
        }

        /// <summary>
        /// Applies two rows to a provider of its own and returns its name.
        /// </summary>
        static string Apply(KNmRproa client, out object result)
        {
            // A fresh GUID name gives each test its own provider on the shared server, so the row
            // counts asserted below never include another test's rows.
            string provider = Guid.NewGuid().ToString();
            object ownerData = null;
            int errorCount;
            result = client.AS_ApplyUpdates(provider, new object[] { "fila 1", "fila 2" }, -1, out errorCount, ref ownerData);
            // Every applied row must succeed; WriteProviderData checks the returned result itself.
            Assert.Equal(0, errorCount);
            return provider;
        }

        [Fact]
        public void ProgramLogin_ReturnsTheServersCodeAndData()
        {
            KNmRproa client = Connect(Port, false);
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            // An empty password gives code 1 and a non-empty error text instead of an exception.
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ReadProviderData()
        {
            KNmRproa client = Connect(Port);
            object result;
            string provider = Apply(client, out result);
            object parameters = new object[] { "x" };
            object ownerData = null;
            int recsOut;
            // Asking for 1 record returns only the first applied row, and the server replaces
            // parameters with an empty string.
            Assert.Equal(new object[] { "fila 1" }, client.AS_GetRecords(provider, 1, out recsOut, 0, "SELECT", ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
            Assert.Contains(provider, ((string)client.AS_GetProviderNames()).Split(','));
            // Expects 2, matching the two rows Apply stored.
            Assert.Equal(2, client.AS_GetParams(provider, ref ownerData));
            Assert.Equal("fila 3", client.AS_RowRequest(provider, "fila 3", 0, ref ownerData));
            Assert.Equal(new object[] { "a", 1 }, client.AS_DataRequest(provider, new object[] { "a", 1 }));
        }

        [Fact]
        public void WriteProviderData()
        {
            KNmRproa client = Connect(Port);
            object result;
            string provider = Apply(client, out result);
            Assert.Equal(DBNull.Value, result);
            object parameters = new object[] { 1 };
            object ownerData = null;
            // There is no assertion, so the test passes as long as the call raises no
            // COMException.
            client.AS_Execute(provider, "DELETE", ref parameters, ref ownerData);
        }

        [Fact]
        public void Generic_ReturnsTheServersAnswer()
        {
            object dataOut;
            Assert.Equal(2, Connect(Port).Generic(new object[] { "a", 2 }, out dataOut));
            Assert.Equal(new object[] { "a", 2 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersDate()
        {
            Assert.InRange(Connect(Port).BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramCalls()
        {
            KNmRproa client = Connect(Port);
            object dataOut;
            client.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTA" }, "-x", "A", "ana", out dataOut);
            // Each name gains ".exe" plus the parameter string; for example, "NOMINA" with "-x"
            // gives "NOMINA.exe -x".
            Assert.Equal(new object[] { "NOMINA.exe -x", "CONTA.exe -x" }, dataOut);
            // Three elements give 3.
            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
            client.ActualizarSalidas("NOMINA");
            client.AsignaEmpresa(new object[] { "01" });
        }

        [Fact]
        public void EjecutarSQL_ReturnsTheServersAnswer()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Connect(Port).EjecutarSQL(new object[] { "SELECT * FROM T WHERE A = ?", 5 }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT * FROM T WHERE A = ?", 5 }, dataOut);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            KNmRproa client = Connect(Port);
            client.Dispose();
            // After Dispose, even a call that needs no provider fails with COMException.
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }

        [Fact]
        public void CallBeforeLogin_RaisesTheServersFault()
        {
            COMException ex = Assert.Throws<COMException>(() => Connect(Port, false).GenerarRMT(new object[] { 1 }));
            Assert.Contains("Sesión no iniciada", ex.Message);
        }

        [Fact]
        public void LostSession_ReconnectsOrReports()
        {
            // Each 4-second sleep below outlasts this server's short session. After the first two
            // lapses the calls still succeed, and the provider still holds both rows. After the
            // third lapse, Generic and BuscarFechaServidor report the inactivity text, while
            // AS_Execute fails with a different message.
            KNmRproa client = Connect(AppServer.Program.Start(0, 3));
            object result;
            string provider = Apply(client, out result);
            object dataOut;
            string error;
            Thread.Sleep(4000);
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Thread.Sleep(4000);
            object parameters = DBNull.Value;
            object ownerData = null;
            int recsOut;
            Assert.Equal(new object[] { "fila 1", "fila 2" }, client.AS_GetRecords(provider, -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Thread.Sleep(4000);
            Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out dataOut)).Message);
            Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
            Assert.DoesNotContain(Inactivity, Assert.Throws<COMException>(() => client.AS_Execute(provider, "", ref parameters, ref ownerData)).Message);
        }

        [Fact]
        public void ArgumentConversions()
        {
            KNmRproa client = Connect(Port);
            object result;
            string provider = Apply(client, out result);
            object parameters = DBNull.Value;
            object ownerData = null;
            int recsOut;
            // A null command text is accepted just like an empty one, and a count of -1 returns
            // both rows.
            Assert.Equal(new object[] { "fila 1", "fila 2" }, client.AS_GetRecords(provider, -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal("", parameters);
            // DBNull data is answered with an array holding one empty string.
            Assert.Equal(new object[] { "" }, client.AS_DataRequest(provider, DBNull.Value));
            // A plain string where the server expects an array fails on the server, and the
            // exception's type name comes through in the message.
            Assert.Contains("System.InvalidCastException", Assert.Throws<COMException>(() => client.AS_DataRequest(provider, "x")).Message);
            object dataOut;
            string error;
            // A bare string instead of an argument array is rejected with a COMException.
            Assert.Throws<COMException>(() => client.ProgramLogin("ana", out dataOut, out error));
        }
    }
}
