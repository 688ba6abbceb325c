using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using KNmPlsoxBD;
using Xunit;

namespace KNmPlsoxBD.Tests
{
    public class KNmPlsoxTests : IClassFixture<StandIn>
    {
        readonly StandIn standIn;

        public KNmPlsoxTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Ends the COMException message when a write finds the connection lost and reconnects
        /// instead of repeating itself.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// The login result is ignored, so a client can also be made with a wrong password, as the
        /// reconnect test does.
        /// </summary>
        static KNmPlsox Connect(StandIn server, string password)
        {
            KNmPlsox client = new KNmPlsox();
            client.Set_Appserver("localhost", server.Port);
            object loginOut;
            string error;
            client.ProgramLogin(new object[] { StandIn.User, password }, out loginOut, out error);
            return client;
        }

        static byte[] Packet(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        static string Text(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet);
        }

        [Fact]
        public void CallBeforeSetAppserverIsNullReferenceComException()
        {
            // With no Set_Appserver, the client's NullReferenceException reaches the caller as a
            // COMException whose message begins with that type's full name.
            var ex = Assert.Throws<COMException>(() => new KNmPlsox().AS_GetProviderNames());
            Assert.StartsWith(typeof(System.NullReferenceException).FullName, ex.Message);
        }

        [Fact]
        public void ProgramLoginAnswersUserOrRefusesWrongPassword()
        {
            KNmPlsox client = new KNmPlsox();
            client.Set_Appserver("localhost", standIn.Port);
            object loginOut;
            string error;

            Assert.Equal(0, client.ProgramLogin(new object[] { StandIn.User, StandIn.Password }, out loginOut, out error));
            // On success loginOut holds the session's user and company; company is still ""
            // because this session has not called AsignaEmpresa.
            Assert.Equal(new object[] { StandIn.User, "" }, (object[])loginOut);
            Assert.Equal("", error);

            Assert.Equal(1, client.ProgramLogin(new object[] { StandIn.User, "otra" }, out loginOut, out error));
            Assert.Equal("Usuario o clave incorrectos", error);

            // A single string instead of an object array is refused with a COMException.
            Assert.Throws<COMException>(() => client.ProgramLogin(StandIn.User, out loginOut, out error));
        }

        [Fact]
        public void ApplyUpdatesThenGetRecordsReturnsThem()
        {
            KNmPlsox client = Connect(standIn, StandIn.Password);
            int errorCount;
            object ownerData = null;
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("registros", Packet("1;Perez\n2;Gomez"), 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            int recsOut;
            object param = DBNull.Value;
            // Count -1 asks for all records, and a null CommandText is accepted. Params comes back
            // as "" whether it went in as DBNull here or as "filtro" below.
            Assert.Equal("1;Perez\n2;Gomez", Text(client.AS_GetRecords("registros", -1, out recsOut, 0, null, ref param, ref ownerData)));
            Assert.Equal(2, recsOut);
            Assert.Equal("", param);

            param = "filtro";
            // Count 1 takes only the first record in stored order.
            Assert.Equal("1;Perez", Text(client.AS_GetRecords("registros", 1, out recsOut, 0, "", ref param, ref ownerData)));
            Assert.Equal(1, recsOut);
            Assert.Equal("", param);
        }

        [Fact]
        public void ProviderCallsAnswerFromItsRecords()
        {
            KNmPlsox client = Connect(standIn, StandIn.Password);
            int errorCount;
            object ownerData = null;
            client.AS_ApplyUpdates("proveedor", Packet("1;Perez\n2;Gomez\n3;Perez Diaz"), 0, out errorCount, ref ownerData);

            Assert.Contains("proveedor", ((string)client.AS_GetProviderNames()).Split(','));
            Assert.Equal(3, client.AS_GetParams("proveedor", ref ownerData));
            // Row is zero-based, so 1 is the second record.
            Assert.Equal("2;Gomez", client.AS_RowRequest("proveedor", 1, 0, ref ownerData));
            // Keeps the records that contain Data[0]; "Perez" matches the first and third.
            Assert.Equal("1;Perez\n3;Perez Diaz", Text(client.AS_DataRequest("proveedor", new object[] { "Perez" })));

            object param = null;
            // Removes the records containing CommandText and puts the number removed in OwnerData,
            // 2, which leaves only "2;Gomez".
            client.AS_Execute("proveedor", "Perez", ref param, ref ownerData);
            Assert.Equal(2, ownerData);
            Assert.Equal(1, client.AS_GetParams("proveedor", ref ownerData));

            var ex = Assert.Throws<COMException>(() => client.AS_GetParams("desconocido", ref ownerData));
            Assert.Equal("Proveedor desconocido: desconocido", ex.Message);
        }

        [Fact]
        public void BuscarFechaServidorIsTheServersClock()
        {
            KNmPlsox client = Connect(standIn, StandIn.Password);
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void GenericShowsCompanyAndSendsDBNullAsOneEmptyItem()
        {
            KNmPlsox client = Connect(standIn, StandIn.Password);
            client.AsignaEmpresa(new object[] { "EMP01" });
            object dataOut;

            // Generic returns the input's length and puts user and company ahead of the input
            // items.
            Assert.Equal(2, client.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { StandIn.User, "EMP01", "a", "b" }, (object[])dataOut);

            // DBNull.Value is sent as a one-item array holding "", hence 1 and the trailing "".
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { StandIn.User, "EMP01", "" }, (object[])dataOut);
        }

        [Fact]
        public void ProgramCallsReachTheServer()
        {
            KNmPlsox client = Connect(standIn, StandIn.Password);
            object dataOut;
            client.BuscarPathProgramaArreglo(new object[] { "nomina", "ventas" }, "-a", "U", StandIn.User, out dataOut);
            Assert.Equal(new object[] { "nomina.exe -a", "ventas.exe -a" }, (object[])dataOut);

            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));

            client.ActualizarSalidas("contable");
            Assert.True(standIn.WaitForOutput("Salida del programa contable"));
        }

        [Fact]
        public void EjecutarSQLAnswersOutOrError()
        {
            KNmPlsox client = Connect(standIn, StandIn.Password);
            object dataOut;
            string error;

            Assert.Equal(0, client.EjecutarSQL(new object[] { "select 1", 5, "x" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1", 2 }, (object[])dataOut);
            Assert.Equal("", error);

            Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("La sentencia SQL esta vacia", error);
        }

        [Fact]
        public void ReconnectLogsInAgainWithTheSavedData()
        {
            // Uses its own StandIn because it stops and restarts it, which would break the shared
            // one.
            using (StandIn own = new StandIn())
            {
                // Two writers, one reader and one client with a wrong password whose later
                // reconnect must fail.
                KNmPlsox updates = Connect(own, StandIn.Password);
                KNmPlsox sql = Connect(own, StandIn.Password);
                KNmPlsox reader = Connect(own, StandIn.Password);
                KNmPlsox refused = Connect(own, "otra");
                int errorCount;
                object ownerData = null;
                updates.AS_ApplyUpdates("reconexion", Packet("antes"), 0, out errorCount, ref ownerData);
                // Set_Appserver without a login, so its first call comes after the server is gone.
                KNmPlsox notLoggedIn = new KNmPlsox();
                notLoggedIn.Set_Appserver("localhost", own.Port);
                // Mono's ServiceHost takes a new connection only after a pause of its own; a connection
                // that it has not taken yet is reset when it stops, and that is an IOException, not a
                // CommunicationException.
                Thread.Sleep(1000);

                own.Stop();
                object loginOut;
                string error;
                // With the server down, ProgramLogin still returns 0, gives 0 as loginOut and puts
                // the failure in error instead of throwing.
                Assert.Equal(0, notLoggedIn.ProgramLogin(new object[] { StandIn.User, StandIn.Password }, out loginOut, out error));
                Assert.Equal(0, loginOut);
                Assert.NotEmpty(error);
                // Restarts on the same port as a new process, which holds no records and no
                // sessions.
                own.Start();

                // Writes are not repeated after a failure: they reconnect and report it, and the next call goes through.
                var lost = Assert.Throws<COMException>(() => updates.AS_ApplyUpdates("reconexion", Packet("despues"), 0, out errorCount, ref ownerData));
                Assert.EndsWith(Inactivity, lost.Message);
                Assert.Equal(DBNull.Value, updates.AS_ApplyUpdates("reconexion", Packet("despues"), 0, out errorCount, ref ownerData));
                object dataOut;
                lost = Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                Assert.EndsWith(Inactivity, lost.Message);
                Assert.Equal(0, sql.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));

                int recsOut;
                object param = DBNull.Value;
                // A read after the restart succeeds at once and holds only "despues", because
                // "antes" was lost with the old process.
                Assert.Equal("despues", Text(reader.AS_GetRecords("reconexion", -1, out recsOut, 0, "", ref param, ref ownerData)));

                // Reconnecting logs in again with the saved wrong password, and the refusal text
                // becomes the message.
                var ex = Assert.Throws<COMException>(() => refused.AS_GetRecords("reconexion", -1, out recsOut, 0, "", ref param, ref ownerData));
                Assert.Equal("Usuario o clave incorrectos", ex.Message);
            }
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            // Dispose without Set_Appserver does not throw.
            new KNmPlsox().Dispose();

            // Its own stand-in: Mono's ServiceHost can lose a connection that comes in while it closes a session.
            using (StandIn own = new StandIn())
            {
                KNmPlsox client = Connect(own, StandIn.Password);
                client.Dispose();
                // After Dispose, any call fails with a COMException.
                Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            }
        }
    }
}
