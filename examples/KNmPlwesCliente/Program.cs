/*
 * Walks through the client calls in order against an app server whose host and port come from the
 * command line. It points KNmPlwes at the server with Set_Appserver and prints the ProgramLogin
 * code and error text. It then creates and fills EMPLEADOS through AS_Execute with positional ?
 * parameters, reads the table back with AS_GetRecords, prints each row joined by " | ", and prints
 * the server date before the using block disposes the connection.
 */
using System;
using KNmPlwesBD;

namespace KNmPlwesCliente
{
    /// <summary>
    /// Hace la parte del programa cliente COM: KNmPlwesCliente HOST PUERTO
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            using (KNmPlwes server = new KNmPlwes())
            {
                // With fewer than two arguments, args[0] or args[1] throws
                // IndexOutOfRangeException before any connection is prepared.
                server.Set_Appserver(args[0], args[1]);

                object login = new object[] { "USUARIO", "CLAVE", DateTime.Today, "08:00", "KNMPLWES" };
                object dataOut;
                string txtError;
                // The program goes on whatever code ProgramLogin returns, so the SQL calls below
                // run even after a rejected login.
                int code = server.ProgramLogin(login, out dataOut, out txtError);
                Console.WriteLine("ProgramLogin: " + code + " " + txtError);

                object param = null;
                object owner = "";
                server.AS_Execute(null, "CREATE TABLE IF NOT EXISTS EMPLEADOS (COD_EMPL INTEGER, NOM_EMPL TEXT)", ref param, ref owner);
                param = new object[] { 1, "ANA" };
                server.AS_Execute(null, "INSERT INTO EMPLEADOS VALUES (?, ?)", ref param, ref owner);
                param = new object[] { 2, "LUIS" };
                server.AS_Execute(null, "INSERT INTO EMPLEADOS VALUES (?, ?)", ref param, ref owner);

                int recsOut;
                param = DBNull.Value;
                object rows = server.AS_GetRecords(null, -1, out recsOut, 0, "SELECT COD_EMPL, NOM_EMPL FROM EMPLEADOS", ref param, ref owner);
                Console.WriteLine("AS_GetRecords: " + recsOut);
                foreach (object[] row in (object[])rows)
                    Console.WriteLine("  " + string.Join(" | ", row));

                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            }
        }
    }
}
