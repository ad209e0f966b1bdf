/*
 * Runs one KBpLiqin instance through a fixed sequence: point it at the server, log in, create and
 * fill a table, read it back, then ask for the date. Each step runs only if the one before
 * reported 0, and any exception, including a missing argument, lands in the catch below.
 */
using System;
using KBpLiqinBD;
namespace Example
{
    /// <summary>
    /// Does the legacy COM caller's part: connects, logs in, writes and reads a table, and asks
    /// for the server's date. Arguments: HOST PORT USER. A failed call prints its text and the
    /// program exits 1.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            KBpLiqin liqin = new KBpLiqin();
            try
            {
                liqin.Set_Appserver(args[0], args[1]);
                int result = liqin.ProgramLogin(new object[] { args[2] }, out object login, out string error);
                Console.WriteLine("ProgramLogin: " + result + " " + error);
                if (result != 0)
                {
                    return 1;
                }
                // The || runs the insert only when the create succeeded, so error holds the text
                // of whichever call failed; values after the SQL text are bound in order to @p1 to
                // @p4.
                if (liqin.EjecutarSQL(new object[] { "drop table if exists ejemplo; create table ejemplo (codigo integer, nombre text)" }, out object rows, out error) != 0
                    || liqin.EjecutarSQL(new object[] { "insert into ejemplo values (@p1, @p2), (@p3, @p4)", 1, "uno", 2, "dos" }, out rows, out error) != 0)
                {
                    Console.WriteLine("EjecutarSQL: " + error);
                    return 1;
                }
                object parameters = DBNull.Value;
                object ownerData = null;
                rows = liqin.AS_GetRecords("ejemplo", -1, out int count, 0, "", ref parameters, ref ownerData);
                Console.WriteLine(count + " rows:");
                // Each row is an object[] of column values; SQLite integers come back as long.
                foreach (object[] row in (object[])rows)
                {
                    Console.WriteLine("  " + string.Join(", ", row));
                }
                Console.WriteLine("BuscarFechaServidor: " + liqin.BuscarFechaServidor());
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                // Runs on every exit, including the early return 1 paths and the catch.
                liqin.Dispose();
            }
        }
    }
}
