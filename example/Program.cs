/*
 * Runs a KNmRproa client from the command line: the first two arguments set the application
 * server, the last two log in, and then the provider, SQL and date operations are called in turn,
 * each result printed. Exit code 1 means a failed login, 2 a COMException, 0 that every call
 * returned.
 */
using System;
using System.Runtime.InteropServices;
using KNmRproaBD;

namespace Example
{
    /// <summary>
    /// Does the desktop client's part: SERVER SERVICE USER PASSWORD.
    /// </summary>
    public static class Program
    {
        static int Main(string[] args)
        {
            KNmRproa server = new KNmRproa();
            try
            {
                server.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                // A code of 1 is a failed login: its error is printed and the run stops before any
                // other call, though the finally block still disposes the server.
                int code = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + code + (code == 1 ? " " + error : ""));
                if (code == 1)
                    return 1;
                object ownerData = null;
                int errorCount;
                // ownerData is passed by ref to both provider calls, so whatever AS_ApplyUpdates
                // leaves in it is what AS_GetRecords receives.
                server.AS_ApplyUpdates("Clientes", new object[] { "fila 1", "fila 2" }, -1, out errorCount, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: " + errorCount + " errors");
                object parameters = DBNull.Value;
                int recsOut;
                Console.WriteLine("AS_GetRecords: " + Show(server.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData)));
                Console.WriteLine("AS_GetProviderNames: " + Show(server.AS_GetProviderNames()));
                code = server.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS WHERE COD_EMPL = ?", 7 }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + code + " " + Show(dataOut) + " " + error);
                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
                return 0;
            }
            catch (COMException ex)
            {
                Console.WriteLine(ex.Message);
                return 2;
            }
            finally
            {
                server.Dispose();
            }
        }

        static string Show(object value)
        {
            // Nested object arrays print recursively, so {"a", {1, 2}} gives [a, [1, 2]]; any
            // other value goes through Convert.ToString, which turns null into an empty string.
            return value is object[] items ? "[" + string.Join(", ", Array.ConvertAll(items, Show)) + "]" : Convert.ToString(value);
        }
    }
}
