using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmConceBD.Tests
{
    /// <summary>
    /// Each test goes through KNmConce as a COM client does, against the stand-in server.
    /// </summary>
    public class KNmConceTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public KNmConceTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// The login's result is ignored, so Connect("") returns an instance whose login was
        /// refused, which the lost-connection test uses.
        /// </summary>
        private KNmConce Connect(string user)
        {
            KNmConce conce = new KNmConce();
            conce.Set_Appserver("localhost", server.Port);
            object dataOut;
            string error;
            conce.ProgramLogin(new object[] { user }, out dataOut, out error);
            return conce;
        }

        /// <summary>
        /// A count of -1 skips the server's Take, so every row of the provider comes back.
        /// </summary>
        private static object[] GetRecords(KNmConce conce, string provider, out int recsOut)
        {
            object parameters = DBNull.Value;
            object owner = null;
            return (object[])conce.AS_GetRecords(provider, -1, out recsOut, 0, null, ref parameters, ref owner);
        }

        [Fact]
        public void ProgramLogin_ReturnsTheUser_OrTheErrorTextForAnEmptyUser()
        {
            KNmConce conce = new KNmConce();
            conce.Set_Appserver("localhost", server.Port);
            object dataOut;
            string error;
            Assert.Equal(0, conce.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal(1, conce.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Falta el usuario", error);
        }

        [Fact]
        public void Generic_ReturnsTheServiceAnswer_AndSendsDBNullAsAnEmptyString()
        {
            KNmConce conce = Connect("ana");
            object dataOut;
            Assert.Equal(2, conce.Generic(new object[] { "a", 7 }, out dataOut));
            Assert.Equal(new object[] { "a", 7 }, dataOut);
            // The server answers with the length of its input and echoes it back, so 1 and {""}
            // for DBNull show that KNmConce sent it as a one-element array holding an empty
            // string.
            Assert.Equal(1, conce.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_GivesTheServerTime()
        {
            DateTime date = Connect("ana").BuscarFechaServidor();
            // Server and test run on the same machine, so a minute either way allows for delay
            // without depending on exact clock readings.
            Assert.InRange(date, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void GenerarRMT_GivesTheServiceCount()
        {
            Assert.Equal(3, Connect("ana").GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_SeesTheCompanyOfAsignaEmpresa_AndGivesTheErrorTextForAnEmptyStatement()
        {
            KNmConce conce = Connect("ana");
            conce.AsignaEmpresa(new object[] { "E01" });
            object dataOut;
            string error;
            Assert.Equal(0, conce.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // The server pairs the statement with the company stored by AsignaEmpresa in the same
            // session, so "E01" shows both calls reached one session.
            Assert.Equal(new object[] { "SELECT 1", "E01" }, dataOut);
            Assert.Equal(1, conce.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Falta la sentencia SQL", error);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesOnePathForEachCode()
        {
            object dataOut;
            Connect("ana").BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "/prog", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "/prog/P01", "/prog/P02" }, dataOut);
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            Connect("ana").ActualizarSalidas("P77");
            // The server logs each call as name(arguments) user=current user, so this line shows
            // the call arrived on the session logged in as ana.
            Assert.Contains("ActualizarSalidas(P77) user=ana", server.Output);
        }

        [Fact]
        public void AS_ApplyUpdates_ReturnsDBNull_AndAS_GetRecordsReadsTheRowsBack()
        {
            KNmConce conce = Connect("ana");
            object owner = null;
            int errorCount;
            // The server's AS_ApplyUpdates returns null, which the caller is expected to see as
            // DBNull.
            Assert.Equal(DBNull.Value, conce.AS_ApplyUpdates("Rows", new object[] { 1, "a" }, 0, out errorCount, ref owner));
            Assert.Equal(DBNull.Value, conce.AS_ApplyUpdates("Rows", new object[] { 2, "b" }, 0, out errorCount, ref owner));
            object parameters = DBNull.Value;
            int recsOut;
            object rows = conce.AS_GetRecords("Rows", -1, out recsOut, 0, null, ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } }, rows);
            Assert.Equal(2, recsOut);
            // The DBNull sent as Params is stored by the server as {""}, while the ref argument is
            // expected back as a plain empty string.
            Assert.Equal("", parameters);
            Assert.Equal(new object[] { "" }, conce.AS_GetParams("Rows", ref owner));
            // The server joins the provider names with commas, and other tests add their own
            // providers, so only containment is checked.
            Assert.Contains("Rows", (string)conce.AS_GetProviderNames());
        }

        [Fact]
        public void AS_RowRequest_AS_DataRequest_AndAS_Execute_ReachTheProvider()
        {
            KNmConce conce = Connect("ana");
            object owner = null;
            Assert.Equal("row", conce.AS_RowRequest("Other", "row", 0, ref owner));
            Assert.Equal(new object[] { 1, "x" }, conce.AS_DataRequest("Other", new object[] { 1, "x" }));
            Assert.Equal(new object[] { "" }, conce.AS_DataRequest("Other", DBNull.Value));
            object parameters = new object[] { "p1" };
            conce.AS_Execute("Other", "UPDATE T", ref parameters, ref owner);
            // AS_Execute stores its params for the provider, so AS_GetParams returning {"p1"}
            // shows they reached the server unchanged.
            Assert.Equal(new object[] { "p1" }, conce.AS_GetParams("Other", ref owner));
        }

        [Fact]
        public void ServiceFaults_AreRaisedAsCOMErrorsWithTheFaultMessage()
        {
            KNmConce conce = new KNmConce();
            conce.Set_Appserver("localhost", server.Port);
            object dataOut;
            // No login precedes this call, so the server's CheckLogin fault must arrive as a
            // COMException carrying the fault's text.
            COMException error = Assert.Throws<COMException>(() => conce.Generic(new object[] { "a" }, out dataOut));
            Assert.Equal("La sesión no ha iniciado: falta ProgramLogin", error.Message);
            object owner = null;
            error = Assert.Throws<COMException>(() => Connect("ana").AS_RowRequest("", "row", 0, ref owner));
            Assert.Equal("Falta el nombre del proveedor", error.Message);
        }

        [Fact]
        public void LostConnection_ReplaysTheLoginForProviderCalls_ButNotForGeneric()
        {
            KNmConce conce = Connect("ana");
            KNmConce refused = Connect("");
            // Restart starts a new server process, so the sessions of both instances are gone, the
            // stored rows are empty and Output is cleared.
            server.Restart();
            object dataOut;
            COMException error = Assert.Throws<COMException>(() => conce.Generic(new object[] { "a" }, out dataOut));
            Assert.Contains("El tiempo de inactividad ha sido superado", error.Message);

            object owner = null;
            int count;
            // A fresh connection writes the row, so the read through conce below can only succeed
            // if conce reconnects and logs in again. Because Output was cleared by the restart,
            // the ProgramLogin(ana) line there comes from that replay.
            Connect("luis").AS_ApplyUpdates("After", new object[] { 3 }, 0, out count, ref owner);
            Assert.Equal(new object[] { new object[] { 3 } }, GetRecords(conce, "After", out count));
            Assert.Contains("ProgramLogin(ana)", server.Output);

            // refused logged in with an empty user, so replaying its login fails and the server's
            // error text is raised.
            error = Assert.Throws<COMException>(() => GetRecords(refused, "After", out count));
            Assert.Equal("Falta el usuario", error.Message);
        }

        [Fact]
        public void Dispose_ClosesAnOpenChannel_AndAbortsAFaultedOne()
        {
            KNmConce open = Connect("ana");
            open.Dispose();
            object dataOut;
            COMException error = Assert.Throws<COMException>(() => open.Generic(new object[] { "a" }, out dataOut));
            Assert.Contains("ObjectDisposedException", error.Message);

            // After a restart the first failed call leaves the channel open; the second faults it.
            KNmConce faulted = Connect("ana");
            server.Restart();
            Assert.Throws<COMException>(() => faulted.Generic(new object[] { "a" }, out dataOut));
            Assert.Throws<COMException>(() => faulted.Generic(new object[] { "a" }, out dataOut));
            // No assertion follows: the test passes as long as Dispose on the faulted channel does
            // not throw.
            faulted.Dispose();
        }
    }
}
