/*
 * Tests TokenHacienda against the ServidorToken server, in process and through the built program
 * run under mono. The out-of-process run reads the token server's URL from the executable's config
 * file, not from the settings the other tests change in memory, so Ejecuta rewrites that file
 * before each start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace FacturaElectronicaCR_CS.Tests
{
    public class TokenTests
    {
        [Fact]
        public async Task ObtieneElTokenDelAmbienteDePruebas()
        {
            // Reading Entorno.UrlServidor first runs Entorno's static constructor, so the token
            // server is listening before the request.
            Properties.Settings.Default["UrlIdpHacienda"] = Entorno.UrlServidor;
            TokenHacienda token = new TokenHacienda { ambiente = "S", clave = "clave-token" };
            await token.GetTokenHacienda("stag", "clave-stag");
            Assert.NotEmpty(token.accessToken);
            Assert.NotEmpty(token.refreshToken);
            // With no ambiente the call fails with a NullReferenceException.
            token.ambiente = null;
            await Assert.ThrowsAsync<NullReferenceException>(() => token.GetTokenHacienda("stag", "clave-stag"));
        }

        /// <summary>Starts the built program on the parameters, its setting pointing at url.</summary>
        private static int Ejecuta(string url, string parametros)
        {
            string exe = Path.Combine(Entorno.Bin, "FacturaElectronicaCR_CS.exe");
            // The pattern has no Singleline option, so on each line it replaces a value element
            // with url; the file stays rewritten after the run.
            File.WriteAllText(exe + ".config", Regex.Replace(File.ReadAllText(exe + ".config"), "<value>.*</value>", "<value>" + url + "</value>"));
            ProcessStartInfo inicio = new ProcessStartInfo("mono", "\"" + exe + "\" " + Funciones.EncodeStrToBase64(parametros));
            inicio.UseShellExecute = false;
            // The program's relative SQLite path then resolves into Carpeta, the same database the
            // assertions query.
            inicio.WorkingDirectory = Entorno.Carpeta;
            using (Process proceso = Process.Start(inicio))
            {
                proceso.WaitForExit();
                return proceso.ExitCode;
            }
        }

        [Fact]
        public void LaFallaDelTokenRegistraElErrorYTerminaConCodigoUno()
        {
            string factura = Entorno.Factura("F-FALLA");
            // The parameters have no CIA, AGENCIA or TIPO, which getTagChild returns as empty
            // strings.
            string parametros = "<PARAMETROS><PATH>" + Entorno.Carpeta + "</PATH><FILENAME>F-FALLA</FILENAME><CLAVE>clave-falla</CLAVE><TIPOCERT>P12</TIPOCERT>"
                + "<OPCIONES><TIPO>64</TIPO><RUTA_ARCHIVOTOKEN>" + Funciones.EncodeStrToBase64(Entorno.Llave) + "</RUTA_ARCHIVOTOKEN><CLAVE_TOKEN>1234</CLAVE_TOKEN></OPCIONES>"
                + "<USUARIO>stag</USUARIO><PASSWORD>clave-stag</PASSWORD><AMBIENTE>P</AMBIENTE></PARAMETROS>";

            // No server answers on the first run; the second reaches the stand-in with the staging
            // user in production, and updates the error row the first one inserted.
            Assert.Equal(1, Ejecuta("http://127.0.0.1:1", parametros));
            // Production realm, staging credentials: the token server answers 401 invalid_grant.
            Assert.Equal(1, Ejecuta(Entorno.UrlServidor, parametros));

            string reporte = File.ReadAllText(factura + ".log");
            Assert.Contains("<STATUS>EHF</STATUS>", reporte);
            Assert.Contains("<MSGEROR>Fail token:System.Exception: Credenciales de hacienda inválidas o ambiente de hacienda erroneo", reporte);
            Assert.StartsWith("<DATA><STATUS>FailFail token:", File.ReadAllText(factura + "_log.xml"));
            Assert.Equal(1L, Entorno.Consulta("select count(*) from ErroresEnvio where Clave = 'clave-falla'"));
            Assert.Equal(1L, Entorno.Consulta("select count(*) from ErroresEnvio where Clave = 'clave-falla' and Tipo = 'ERORTOKEN' "
                + "and Mensaje like '%Credenciales de hacienda inválidas%' and Path = '" + Entorno.Carpeta + "'"));
        }
    }
}
