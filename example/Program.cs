/*
 * Reads four arguments, points a KBpGappr at the server, logs in and prints two replies; exit code
 * 2 marks a wrong argument count, 1 a refused login and 0 success.
 */
using System;
using KBpGapprBD;

// Does the desktop application's part: creates KBpGappr, connects, logs in and asks the server.
class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 4)
        {
            Console.Error.WriteLine("usage: mono Example.exe HOST:PORT SERVICE USER PASSWORD");
            return 2;
        }
        using (KBpGappr server = new KBpGappr())
        {
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int result = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + error);
            // Returning from inside the using block still runs Dispose on the KBpGappr, so a
            // refused login disposes it too.
            if (result != 0) return 1;
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            Console.WriteLine("AS_GetProviderNames: " + server.AS_GetProviderNames());
        }
        return 0;
    }
}
