// Stand-in for the Kactus application server: hosts IKSoElvodexWCF over net.tcp under Mono,
// one instance per session, on one in-memory SQLite database that lives as long as the process.
// A provider is the table of that name; a data packet is UTF-8 text, one row a line, values separated by tabs.
// Sign-in stand-in: any non-empty user is let in, no passwords are kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KSoElvodexBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KactusServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Server : IKSoElvodexWCF
    {
        static SqliteConnection db;
        string user;
        string company;

        public static ServiceHost Start(int port)
        {
            lock (typeof(Server))
            {
                if (db == null)
                {
                    db = new SqliteConnection("Data Source=:memory:");
                    db.Open();
                    Query("CREATE TABLE salidas (programa, usuario); CREATE TABLE programas (codigo, ruta); CREATE TABLE rmt (valor)");
                }
            }
            var host = new ServiceHost(typeof(Server));
            host.AddServiceEndpoint(typeof(IKSoElvodexWCF), new NetTcpBinding(SecurityMode.Transport),
                "net.tcp://localhost:" + port + "/IKSoElvodexWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("Kactus server stand-in listening on port " + args[0]);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        static List<string[]> Query(string sql, params object[] args)
        {
            lock (db)
            {
                using (var cmd = new SqliteCommand(sql, db))
                {
                    foreach (var arg in args)
                        cmd.Parameters.Add(new SqliteParameter { Value = arg });
                    var rows = new List<string[]>();
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read())
                            rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture)).ToArray());
                    return rows;
                }
            }
        }

        static byte[] Packet(IEnumerable<string[]> rows)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", rows.Select(row => string.Join("\t", row))));
        }

        static string[] Lines(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static byte[] RowsWithKey(string ProviderName, object key)
        {
            return Packet(Query("SELECT * FROM " + ProviderName).Where(row => row[0] == Convert.ToString(key)));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ErrorCount = 0;
            foreach (var line in Lines(Delta))
            {
                var values = line.Split('\t');
                try
                {
                    Query("INSERT INTO " + ProviderName + " VALUES (" + string.Join(",", values.Select(v => "?")) + ")", values);
                }
                catch (SqliteException)
                {
                    ErrorCount++;
                }
            }
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var rows = Query(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Params);
            if (Count >= 0)
                rows = rows.Take(Count).ToList();
            RecsOut = rows.Count;
            return Packet(rows);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return RowsWithKey(ProviderName, Data[0]);
        }

        public object AS_GetProviderNames()
        {
            return Packet(Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Packet(Query("SELECT name FROM pragma_table_info(?)", ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return RowsWithKey(ProviderName, Row);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Query(CommandText, Params as object[] ?? new[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "Usuario no valido";
                return 1;
            }
            user = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Query("INSERT INTO salidas VALUES (?, ?)", pStCodProg, user);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo => (object)(Query("SELECT ruta FROM programas WHERE codigo = ?", codigo).Select(row => row[0]).FirstOrDefault() ?? "")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            foreach (var valor in pDataIN)
                Query("INSERT INTO rmt VALUES (?)", valor);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                pDataOUT = Query(Convert.ToString(pDataIN[0])).Select(row => (object)string.Join("\t", row)).ToArray();
                return 0;
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
