/*
 * Acts as a command-line host for the application server. It connects, logs in with the user and
 * password arguments, prints the server date, and runs each remaining argument as SQL. For each
 * statement it prints either the rows, tab-separated, or the error. It then lists the providers,
 * and the client is disposed on every exit path.
 */
using System;
using System.Linq;
using KBiNorlazoBD;

namespace Cliente
{
    /// <summary>
    /// Does the host's part: Cliente.exe HOST PORT USER PASSWORD SQL...
    /// </summary>
    class Cliente
    {
        static int Main(string[] args)
        {
            // There is no COM here: the host creates the class directly, as COM would.
            KBiNorlazo servidor = new KBiNorlazo();
            try
            {
                servidor.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                // A result of 1 means the login was refused: error holds the reason, no SQL runs,
                // and the process exits with code 1.
                if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());
                foreach (string sql in args.Skip(4))
                {
                    if (servidor.EjecutarSQL(new object[] { sql }, out datos, out error) == 1)
                        Console.WriteLine(sql + ": " + error);
                    else
                        foreach (object[] fila in (object[])datos)
                            Console.WriteLine(string.Join("\t", fila));
                }
                // Provider names are read through the Midas.IAppServer interface that KBiNorlazo
                // implements.
                Midas.IAppServer appServer = servidor;
                Console.WriteLine("Proveedores: " + string.Join(", ", (object[])appServer.AS_GetProviderNames()));
                return 0;
            }
            finally
            {
                servidor.Dispose();
            }
        }
    }
}
