using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using Xunit;

namespace KSoElvodexBD.Tests
{
    // Each test runs KSoElvodex as the host does, against the stand-in server on a free port of this machine.
    public class KSoElvodexTests : IDisposable
    {
        readonly string port;
        ServiceHost host;
        readonly KSoElvodex server = new KSoElvodex();
        object owner = null;

        public KSoElvodexTests()
        {
            // Port 0 makes the operating system choose a free port. The listener is stopped at
            // once so the ServiceHost can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            // Start creates the in-memory database and its three fixed tables only on the first
            // call of the process. Later tests reuse them.
            host = KactusServer.Server.Start(int.Parse(port));
            server.Set_Appserver("localhost", port);
            object data;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
        }

        public void Dispose()
        {
            // The client is released first, so its channel closes while the host is still
            // listening.
            server.Dispose();
            host.Close();
        }

        static object Packet(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        static string Text(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet);
        }

        object[] Sql(string sql)
        {
            object rows;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { sql }, out rows, out error));
            return (object[])rows;
        }

        string Table(string columns)
        {
            // The "N" format gives 32 hex digits without dashes. The leading "t" makes the table
            // name start with a letter.
            var name = "t" + Guid.NewGuid().ToString("N");
            Sql("CREATE TABLE " + name + " (" + columns + ")");
            return name;
        }

        [Fact]
        public void Set_Appserver_connects_to_the_server_at_host_and_port()
        {
            Assert.NotEmpty(Sql("SELECT 1"));
            // Nothing listens on port 1, and the test expects Set_Appserver itself to throw there,
            // not a later call.
            Assert.ThrowsAny<Exception>(() => new KSoElvodex().Set_Appserver("localhost", "1"));
        }

        [Fact]
        public void ProgramLogin_returns_the_server_data_or_the_refusal()
        {
            object data;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "luis", "clave" }, out data, out error));
            Assert.Equal(new object[] { "luis" }, (object[])data);
            Assert.Equal(1, server.ProgramLogin(new object[] { "", "clave" }, out data, out error));
            Assert.Equal("Usuario no valido", error);
        }

        [Fact]
        public void AS_GetRecords_binds_DBNull_one_value_or_an_array_and_resets_Params()
        {
            var table = Table("k, v");
            Sql("INSERT INTO " + table + " VALUES ('a', 1), ('b', 2), ('c', 3)");
            int recs;
            object parametros = DBNull.Value;
            Assert.Equal("a\t1\nb\t2", Text(server.AS_GetRecords(table, 2, out recs, 0, null, ref parametros, ref owner)));
            Assert.Equal(2, recs);
            // Per the test name, Params comes back as empty text after the call.
            Assert.Equal("", parametros);
            parametros = "b";
            Assert.Equal("b\t2", Text(server.AS_GetRecords(table, -1, out recs, 0, "SELECT * FROM " + table + " WHERE k = ?", ref parametros, ref owner)));
            parametros = new object[] { "a", 3 };
            // The array binds both placeholders: k = 'a' matches the first row and v = 3 matches
            // the third.
            Assert.Equal("a\t1\nc\t3", Text(server.AS_GetRecords(table, -1, out recs, 0, "SELECT * FROM " + table + " WHERE k = ? OR v = ?", ref parametros, ref owner)));
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdates_writes_rows_and_gives_DBNull_for_a_null_result()
        {
            var table = Table("k PRIMARY KEY, v");
            int errors;
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates(table, Packet("a\t1\nb\t2\na\t3"), -1, out errors, ref owner));
            Assert.Equal(1, errors);
            int recs;
            object parametros = DBNull.Value;
            // Empty CommandText selects the whole provider. Only the two rows that were inserted
            // remain.
            Assert.Equal("a\t1\nb\t2", Text(server.AS_GetRecords(table, -1, out recs, 0, "", ref parametros, ref owner)));
        }

        [Fact]
        public void AS_GetProviderNames_and_AS_GetParams_describe_the_providers()
        {
            var table = Table("codigo, nombre");
            Assert.Contains(table, Text(server.AS_GetProviderNames()).Split('\n'));
            // GetParams lists the table's column names, one per line, in declared order.
            Assert.Equal("codigo\nnombre", Text(server.AS_GetParams(table, ref owner)));
        }

        [Fact]
        public void AS_RowRequest_and_AS_DataRequest_return_the_rows_of_a_key()
        {
            var table = Table("k, v");
            Sql("INSERT INTO " + table + " VALUES ('a', 1), ('b', 2), ('', 3)");
            // The key is compared as text with each row's first column.
            Assert.Equal("b\t2", Text(server.AS_RowRequest(table, "b", 0, ref owner)));
            Assert.Equal("a\t1", Text(server.AS_DataRequest(table, new object[] { "a" })));
            Assert.Equal("\t3", Text(server.AS_DataRequest(table, DBNull.Value)));
        }

        [Fact]
        public void AS_Execute_runs_the_command_with_its_parameter()
        {
            var table = Table("v");
            object parametros = "hola";
            server.AS_Execute(table, "INSERT INTO " + table + " VALUES (?)", ref parametros, ref owner);
            Assert.Equal(new object[] { "hola" }, Sql("SELECT v FROM " + table));
        }

        [Fact]
        public void EjecutarSQL_returns_rows_or_the_error_text()
        {
            Assert.Equal(new object[] { "2\tdos" }, Sql("SELECT 1+1, 'dos'"));
            object rows;
            string error;
            // SQLite rejects the misspelled keyword, and its message is returned in error with
            // result 1.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "SELEC 1" }, out rows, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void Generic_sends_its_data_and_one_empty_value_for_DBNull()
        {
            object data;
            Assert.Equal(0, server.Generic(new object[] { "x", 5 }, out data));
            Assert.Equal(new object[] { "ana", null, "x", 5 }, (object[])data);
            server.Generic(DBNull.Value, out data);
            Assert.Equal(new object[] { "ana", null, "" }, (object[])data);
        }

        [Fact]
        public void BuscarFechaServidor_gives_the_server_date()
        {
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_records_the_exit_of_the_user()
        {
            var codigo = Guid.NewGuid().ToString("N");
            server.ActualizarSalidas(codigo);
            // The GUID program code singles out this test's row in the shared salidas table.
            Assert.Equal(new object[] { "ana" }, Sql("SELECT usuario FROM salidas WHERE programa = '" + codigo + "'"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_gives_each_program_path()
        {
            var codigo = Guid.NewGuid().ToString("N");
            Sql("INSERT INTO programas VALUES ('" + codigo + "', '/kactus/nomina')");
            object paths;
            server.BuscarPathProgramaArreglo(new object[] { codigo, "ninguno" }, "", "A", "ana", out paths);
            // An unknown code gets empty text, so the output keeps one entry per requested
            // program.
            Assert.Equal(new object[] { "/kactus/nomina", "" }, (object[])paths);
        }

        [Fact]
        public void GenerarRMT_inserts_each_value()
        {
            var valor = Guid.NewGuid().ToString("N");
            Assert.Equal(2, server.GenerarRMT(new object[] { valor, valor }));
            // The count comes back as "2", in text form like every value from EjecutarSQL.
            Assert.Equal(new object[] { "2" }, Sql("SELECT count(*) FROM rmt WHERE valor = '" + valor + "'"));
        }

        [Fact]
        public void AsignaEmpresa_sets_the_company_of_the_session()
        {
            server.AsignaEmpresa(new object[] { "ACME" });
            object data;
            server.Generic(new object[0], out data);
            // With no input, Generic returns only the user and the company just assigned to this
            // session.
            Assert.Equal(new object[] { "ana", "ACME" }, (object[])data);
        }

        [Fact]
        public void A_dropped_session_is_healed_by_the_calls_that_retry()
        {
            host.Close();
            // Restarting the host drops the session, and its user with it. Sql still succeeding
            // and Generic then reporting "ana" show that the retry reconnected and signed in
            // again.
            host = KactusServer.Server.Start(int.Parse(port));
            Assert.Equal(new object[] { "1" }, Sql("SELECT 1"));
            object data;
            server.Generic(new object[0], out data);
            Assert.Equal("ana", ((object[])data)[0]);
            host.Close();
            host = KactusServer.Server.Start(int.Parse(port));
            // After the second restart Generic is the first call. The test expects it not to
            // retry, but to throw a COMException carrying the inactivity text.
            var ex = Assert.Throws<COMException>(() => server.Generic(new object[0], out data));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        [Fact]
        public void A_server_fault_reaches_the_caller_with_its_message()
        {
            int recs;
            object parametros = DBNull.Value;
            var ex = Assert.Throws<COMException>(() => server.AS_GetRecords("", -1, out recs, 0, "SELEC 1", ref parametros, ref owner));
            Assert.Contains("syntax error", ex.Message);
        }

        [Fact]
        public void Dispose_closes_an_open_channel_and_aborts_a_faulted_one()
        {
            var channel = Channel();
            server.Dispose();
            // Dispose closes a channel that is still open.
            Assert.Equal(CommunicationState.Closed, channel.State);
            server.Set_Appserver("localhost", port);
            channel = Channel();
            var proxy = System.Runtime.Remoting.RemotingServices.GetRealProxy(channel);
            // The private "channel" field of the channel's real proxy holds the runtime channel.
            // Its non-public Fault method is called next to force the Faulted state.
            var runtimeChannel = proxy.GetType().GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
            typeof(System.ServiceModel.Channels.CommunicationObject).GetMethod("Fault", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(runtimeChannel, null);
            Assert.Equal(CommunicationState.Faulted, channel.State);
            server.Dispose();
            // Even a faulted channel ends Closed after Dispose.
            Assert.Equal(CommunicationState.Closed, channel.State);
        }

        IClientChannel Channel()
        {
            // Reads KSoElvodex's private field "com" so the tests can inspect its channel state.
            return (IClientChannel)typeof(KSoElvodex).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
        }
    }
}
