// Stand-in for the SelviniaUtility database helper library, which can't be had here. DBUtility
// writes the parameters added to it as the columns of one command on the SQLite control database.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace SelviniaUtility
{
    public class DBUtility
    {
        private readonly List<SQLiteParameter> parametros = new List<SQLiteParameter>();

        public void addParam(string nombre, DbType tipo, object valor)
        {
            parametros.Add(new SQLiteParameter("@" + nombre, tipo) { Value = valor, SourceColumn = nombre });
        }

        /// <summary>
        /// modo "I" inserts the parameters as one row of tabla; modo "U" sets those columns in the
        /// rows that where selects.
        /// </summary>
        public int exectueBdCommand(string modo, string tabla, string where)
        {
            string query;
            if (modo.Equals("I"))
                query = "Insert into " + tabla + " (" + string.Join(",", parametros.Select(p => p.SourceColumn))
                    + ") values (" + string.Join(",", parametros.Select(p => p.ParameterName)) + ")";
            else if (modo.Equals("U"))
                query = "Update " + tabla + " set " + string.Join(",", parametros.Select(p => p.SourceColumn + " = " + p.ParameterName))
                    + (where == null ? "" : " where " + where);
            else
                throw new ArgumentException("Modo de comando desconocido: " + modo);

            using (SQLiteConnection conn = new SQLiteConnection("Data Source=C:\\DSign\\Control\\LogManejoSistema.db;Version=3;"))
            using (SQLiteCommand command = new SQLiteCommand(query, conn))
            {
                conn.Open();
                command.Parameters.AddRange(parametros.ToArray());
                return command.ExecuteNonQuery();
            }
        }
    }
}
