/*
 * Runs one session through KNmConce. Set_Appserver names the server before ProgramLogin. The
 * program then prints the server date, applies a row to the Clientes provider, and reads all of
 * that provider's rows back and prints them. Dispose ends both the refused-login path and the
 * normal one.
 */
using System;
using KNmConceBD;

namespace KNmConceClient
{
    /// <summary>
    /// Plays the COM client's part: logs in, asks for the server's date, writes a row to one
    /// provider and reads its rows back.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Host, port and user come from the first three arguments, falling back to localhost,
            // 8523 and an empty user.
            string host = args.Length > 0 ? args[0] : "localhost";
            string port = args.Length > 1 ? args[1] : "8523";
            string user = args.Length > 2 ? args[2] : "";
            KNmConce conce = new KNmConce();
            conce.Set_Appserver(host, port);
            object dataOut;
            string error;
            int login = conce.ProgramLogin(new object[] { user }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login);
            if (login == 1)
            {
                Console.WriteLine("Error: " + error);
                conce.Dispose();
                return;
            }
            Console.WriteLine("BuscarFechaServidor: " + conce.BuscarFechaServidor());
            object owner = null;
            int errors;
            object applied = conce.AS_ApplyUpdates("Clientes", new object[] { 1, user }, 0, out errors, ref owner);
            // DBNull prints as an empty string, so it is named explicitly.
            Console.WriteLine("AS_ApplyUpdates: " + (applied is DBNull ? "DBNull" : applied) + ", errors " + errors);
            object parameters = DBNull.Value;
            int recsOut;
            // Each element of the result is itself a row array, which the foreach casts to
            // object[].
            object[] rows = (object[])conce.AS_GetRecords("Clientes", -1, out recsOut, 0, "", ref parameters, ref owner);
            Console.WriteLine("AS_GetRecords: " + recsOut + " rows");
            foreach (object[] row in rows)
            {
                Console.WriteLine("  " + string.Join(", ", row));
            }
            conce.Dispose();
        }
    }
}
