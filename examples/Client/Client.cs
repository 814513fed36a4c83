// The host's part, as the Kactus Delphi client does it:
// mono Client.exe <host> <port> <user> <password> <sql>
using System;

namespace Client
{
    static class Client
    {
        static int Main(string[] args)
        {
            // The using block disposes the server object on every return, the two failure exits
            // included.
            using (var server = new KSoElvodexBD.KSoElvodex())
            {
                // The host comes from args[0] and the port from args[1]. The user and password in
                // args[2] and args[3] are sent as one array.
                server.Set_Appserver(args[0], args[1]);
                object login;
                string error;
                // A result other than zero means the sign-in was refused, and error then holds the
                // server's text.
                if (server.ProgramLogin(new object[] { args[2], args[3] }, out login, out error) != 0)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                Console.WriteLine("Server date: " + server.BuscarFechaServidor());
                object rows;
                if (server.EjecutarSQL(new object[] { args[4] }, out rows, out error) != 0)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                // The rows arrive as one object and are cast to an array. Each element is printed
                // on its own line.
                foreach (var row in (object[])rows)
                    Console.WriteLine(row);
                return 0;
            }
        }
    }
}
