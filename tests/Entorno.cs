/*
 * Sets up, once per test run, everything the program touches outside itself: a temporary working
 * folder holding the test P12, the SQLite control database built from LogManejoSistema.sql, and a
 * ServidorToken server on a free loopback port that the UrlIdpHacienda setting points to. The
 * static constructor does all of this on the first use of any member. Test parallelization is
 * turned off because the tests share this folder, the database, the settings and the program's
 * static fields.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FacturaElectronicaCR_CS.Tests
{
    /// <summary>
    /// One working folder for the whole run: the control database under the name SQLite opens, the
    /// test's P12 and the token stand-in, to which the program's setting points.
    /// </summary>
    static class Entorno
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string Carpeta = Path.Combine(Path.GetTempPath(), "fecr-" + Guid.NewGuid().ToString("N")) + "/";
        public static readonly string Llave = Carpeta + "prueba.p12";
        public static readonly string UrlServidor;

        static Entorno()
        {
            Directory.CreateDirectory(Carpeta);
            File.Copy(Path.Combine(Bin, "data", "prueba.p12"), Llave);
            // The connection string's path has no forward slash, so outside Windows SQLite takes
            // it as a relative file name; making Carpeta the current directory puts the database
            // there, before the schema script first creates it.
            Environment.CurrentDirectory = Carpeta;
            using (SQLiteConnection conn = Conexion())
                new SQLiteCommand(File.ReadAllText(Path.Combine(Bin, "LogManejoSistema.sql")), conn).ExecuteNonQuery();

            // Port 0 lets the system pick a free port, which is read and released so that the
            // token server can listen on it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            ServidorToken.ServidorToken servidor = new ServidorToken.ServidorToken(puerto, "stag", "clave-stag", "prod", "clave-prod");
            // Atender loops forever, so it runs on a background thread that does not keep the test
            // process alive.
            new Thread(servidor.Atender) { IsBackground = true }.Start();
            UrlServidor = "http://127.0.0.1:" + puerto;
            Properties.Settings.Default["UrlIdpHacienda"] = UrlServidor;
        }

        /// <summary>Writes an invoice of its own into the working folder; returns its path without ".xml".</summary>
        public static string Factura(string nombre)
        {
            File.WriteAllText(Carpeta + nombre + ".xml", "<FacturaElectronica xmlns=\"https://cdn.comprobanteselectronicos.go.cr/xml-schemas/v4.3/facturaElectronica\" "
                + "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Clave>" + nombre + "</Clave></FacturaElectronica>");
            return Carpeta + nombre;
        }

        public static object Consulta(string sql)
        {
            using (SQLiteConnection conn = Conexion())
                return new SQLiteCommand(sql, conn).ExecuteScalar();
        }

        private static SQLiteConnection Conexion()
        {
            SQLiteConnection conn = new SQLiteConnection("Data Source=C:\\DSign\\Control\\LogManejoSistema.db;Version=3;");
            conn.Open();
            return conn;
        }

        /// <summary>Runs accion, closing the message box it shows, and returns what it threw.</summary>
        public static Exception FallaConMensaje(Action accion)
        {
            using (System.Windows.Forms.Timer cierre = new System.Windows.Forms.Timer { Interval = 300 })
            {
                cierre.Tick += (s, e) => { foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Close(); };
                cierre.Start();
                return Record.Exception(accion);
            }
        }
    }
}
