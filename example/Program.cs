/*
 * Runs one pass through KGnTmarc from the command line: args[0] and args[1] go to Set_Appserver,
 * and args[2] and args[3] are the login's user and password. After a successful login, it sets the
 * company, reads the server's date, and runs one SQL statement. It then stores a delta under
 * "dspEmpleados" and reads it back with AS_GetRecords. Each result is printed, and the client is
 * disposed at the end.
 */
namespace KGnTmarcEjemplo
{
    using System;
    using KGnTmarcBD;

    /// <summary>
    /// Does what a COM client does with KGnTmarc: dotnet run --project example -- HOST PORT USER PASSWORD
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KGnTmarc servidor = new KGnTmarc();
            servidor.Set_Appserver(args[0], args[1]);
            object salida;
            string error;
            int estado = servidor.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error);
            Console.WriteLine("ProgramLogin: " + estado + " " + error);
            // The status alone is not enough, because the tests expect an unreachable server to
            // give status 0 with salida set to 0 rather than an array. Only a real login yields an
            // object[].
            if (estado == 0 && salida is object[])
            {
                servidor.AsignaEmpresa(new object[] { "Empresa de " + args[2] });
                Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
                estado = servidor.EjecutarSQL(new object[] { "SELECT nombre FROM empleados" }, out salida, out error);
                // The cast assumes EjecutarSQL always fills salida with an object[], even when it
                // returns a non-zero status with an error text.
                Console.WriteLine("EjecutarSQL: " + estado + " " + string.Join(" | ", (object[])salida) + error);
                int errores;
                object datosDueno = null;
                servidor.AS_ApplyUpdates("dspEmpleados", new object[] { args[2], 1 }, 0, out errores, ref datosDueno);
                int registros;
                object parametros = DBNull.Value;
                // DBNull.Value goes in as "no parameters". The tests expect parametros to come
                // back as "" after the call.
                object datos = servidor.AS_GetRecords("dspEmpleados", -1, out registros, 0, null, ref parametros, ref datosDueno);
                Console.WriteLine("AS_GetRecords: " + registros + " " + string.Join(" | ", (object[])datos));
            }
            servidor.Dispose();
        }
    }
}
