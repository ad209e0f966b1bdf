// Stand-in for the application server: the session service behind IKBpLiqinWCF, over one
// in-memory SQLite database that every session shares for the life of the process.
using System;
using System.Collections.Generic;
using KBpLiqinBD.ServiceReference;
using Microsoft.Data.Sqlite;
namespace AppServer
{
    /// <summary>
    /// One connection's session: its login, company and last process.
    /// </summary>
    public class Session : IKBpLiqinWCF
    {
        private static readonly SqliteConnection db = Open();
        private static readonly List<string> salidas = new List<string>();
        private string user;
        private object company;
        private object[] progress = { 0, 0 };

        public Session(int number)
        {
            Number = number;
        }

        public int Number { get; }

        public bool LoggedIn
        {
            get { return user != null; }
        }

        private static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs sql with values[first..] bound as @p1, @p2, ... and returns at most max rows (all
        /// when max is negative), each an object[].
        /// </summary>
        private static object[] Query(string sql, object[] values, int first, int max = -1)
        {
            lock (db)
            {
                using SqliteCommand command = db.CreateCommand();
                command.CommandText = sql;
                for (int i = first; values != null && i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + (i - first + 1), values[i] ?? DBNull.Value);
                }
                using SqliteDataReader reader = command.ExecuteReader();
                List<object> rows = new List<object>();
                while ((max < 0 || rows.Count < max) && reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }
                    rows.Add(row);
                }
                return rows.ToArray();
            }
        }

        /// <summary>
        /// The first column of each row.
        /// </summary>
        private static object[] Column(object[] rows)
        {
            return Array.ConvertAll(rows, row => ((object[])row)[0]);
        }

        private static string Table(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                string[] names = new string[row.Length];
                for (int i = 0; i < row.Length; i++)
                {
                    names[i] = "@p" + (i + 1);
                }
                try
                {
                    Query("insert into " + Table(ProviderName) + " values (" + string.Join(", ", names) + ")", row, 0);
                }
                catch (SqliteException ex)
                {
                    errors.Add(ex.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows = Query(CommandText == "" ? "select * from " + Table(ProviderName) : CommandText, Params, 0, Count);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Query((string)Data[0], Data, 1);
        }

        public object AS_GetProviderNames()
        {
            return Column(Query("select name from sqlite_master where type = 'table'", null, 0));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Column(Query("select name from pragma_table_info(@p1)", new object[] { ProviderName }, 0));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object[] rows = Query("select * from " + Table(ProviderName) + " where rowid = @p1", new[] { Row }, 0);
            return rows.Length == 0 ? null : rows[0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Query(CommandText, (object[])Params, 0);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN == null || pDataIN.Length == 0 ? null : pDataIN[0] as string;
            pDataOUT = null;
            if (string.IsNullOrEmpty(name))
            {
                pStError = "No user given";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user, Number };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            lock (salidas)
            {
                salidas.Add(pStCodProg);
            }
            Console.WriteLine("Salidas: " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, program => (object)(company + "/" + program + ".exe " + pStParams));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN, 1);
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            progress = new object[] { pDataIn.Length, pDataIn.Length };
            pDataOut = new object[] { pDataIn.Length };
            pStError = "";
            return 0;
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pDataOut = progress;
            pStError = "";
            return 0;
        }
    }
}
