/*
 * Command-line client: it points a KGnMensa at the host and port given as arguments, logs in with
 * the given user and password and, only when ProgramLogin returns 0, prints the server date,
 * writes two CLIENTES records and prints the CLIENTES records read back.
 */
using System;
using KGnMensaBD;

namespace Cliente
{
    /// <summary>
    /// Does the COM client's part: there is no COM here, so the object is created as the COM
    /// runtime would create it for ProgId KGnMensaBD.KGnMensa.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("Uso: mono Cliente.exe <host> <puerto> <usuario> <clave>");
                // Exit code 2 is only for missing arguments; a failed login still ends with 0 once
                // its result and message are printed.
                return 2;
            }
            KGnMensa mensa = new KGnMensa();
            mensa.Set_Appserver(args[0], args[1]);
            object datosSalida;
            string txtError;
            int resultado = mensa.ProgramLogin(new object[] { args[2], args[3] }, out datosSalida, out txtError);
            Console.WriteLine("ProgramLogin: " + resultado + " " + txtError);
            if (resultado == 0)
            {
                Console.WriteLine("Fecha del servidor: " + mensa.BuscarFechaServidor());
                int errores;
                object ownerData = null;
                mensa.AS_ApplyUpdates("CLIENTES", "1;Ana\n2;Luis", 0, out errores, ref ownerData);
                int recsOut;
                object parametros = DBNull.Value;
                // Count -1 sets no limit, and DBNull.Value Params with an empty CommandText filter
                // nothing out.
                object registros = mensa.AS_GetRecords("CLIENTES", -1, out recsOut, 0, "", ref parametros, ref ownerData);
                Console.WriteLine("AS_GetRecords (" + recsOut + "):\n" + registros);
            }
            mensa.Dispose();
            return 0;
        }
    }
}
