/*
 * Checks the signing paths end to end against the shared Entorno folder: a full Program.Main run
 * with a key file, FirmaXML2 on its own with valid and invalid key options, and FirmaXML_Xades
 * with a certificate picked by thumbprint from the user's store. Each signed output is loaded back
 * and its enveloped signature verified against the test certificate, whose password is 1234.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using FacturaElectronicaCR_CS.Clases;
using Xunit;

namespace FacturaElectronicaCR_CS.Tests
{
    public class FirmaTests
    {
        /// <summary>
        /// Builds the OPCIONES element FirmaXML2 reads; the callers pass the key file's path
        /// Base64-encoded, and the key password plain for TIPO 64 but Base64-encoded for TIPO RU.
        /// </summary>
        private static string Opciones(string tipo, string ruta, string clave)
        {
            return "<OPCIONES><TIPO>" + tipo + "</TIPO><RUTA_ARCHIVOTOKEN>" + ruta + "</RUTA_ARCHIVOTOKEN><CLAVE_TOKEN>" + clave + "</CLAVE_TOKEN></OPCIONES>";
        }

        /// <summary>True when the file's signature holds with the test's certificate.</summary>
        private static bool Verifica(string archivo)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(archivo);
            SignedXml firmado = new SignedXml(doc);
            firmado.LoadXml((XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            // With verifySignatureOnly set to true, only the signature value is checked against
            // the certificate's public key; its chain and validity are not.
            return firmado.CheckSignature(new X509Certificate2(Entorno.Llave, "1234"), true);
        }

        [Fact]
        public void ProgramFirmaConLaLlaveDeLasOpcionesYReportaLaEjecucion()
        {
            string factura = Entorno.Factura("F-RU");
            // The PENDIENTE row gives the run's PARENT event a row to update, which the last
            // assertion then finds set to OK.
            Entorno.Consulta("insert into EjecucionesFirma (Clave, STATUS) values ('clave-ru', 'PENDIENTE')");
            string parametros = "<PARAMETROS><CIA>01</CIA><AGENCIA>001</AGENCIA><PATH>" + Entorno.Carpeta + "</PATH><FILENAME>F-RU</FILENAME>"
                + "<TIPO>FE</TIPO><CLAVE>clave-ru</CLAVE><TIPOCERT>P12</TIPOCERT>"
                + Opciones("RU", Funciones.EncodeStrToBase64(Entorno.Llave), Funciones.EncodeStrToBase64("1234"))
                + "<USUARIO>stag</USUARIO><PASSWORD>clave-stag</PASSWORD><AMBIENTE>S</AMBIENTE></PARAMETROS>";

            Program.Main(new[] { Funciones.EncodeStrToBase64(parametros) });

            Assert.True(Verifica(factura + "_signed.xml"));
            Assert.Contains("Firma con exito de " + factura + ".xml", File.ReadAllText(Entorno.Carpeta + "fac_" + DateTime.Now.ToString("d_M_yyyy") + ".log"));
            Assert.Contains("<STATUS>OK</STATUS>", File.ReadAllText(factura + ".log"));
            // Two rows, one for each FLOWEVENT written by Main; SQLite returns count(*) as a long,
            // hence 2L.
            Assert.Equal(2L, Entorno.Consulta("select count(*) from HaciendaFlowLog where Clave = 'clave-ru'"));
            Assert.Equal("OK", Entorno.Consulta("select STATUS from EjecucionesFirma where Clave = 'clave-ru'"));
        }

        [Fact]
        public void FirmaXML2SigueLasOpcionesDeLaLlave()
        {
            // A folder with a dot in its name checks that the _signed.xml output is named from the
            // whole path, lote.1/F-64 giving lote.1/F-64_signed.xml.
            Directory.CreateDirectory(Entorno.Carpeta + "lote.1");
            string factura = Entorno.Factura("lote.1/F-64");
            Firma firma = new Firma { workPath = Entorno.Carpeta, tipoCert = "P12" };
            firma.opciones = Opciones("64", Funciones.EncodeStrToBase64(Entorno.Llave), "1234");
            firma.FirmaXML2(factura);
            Assert.True(Verifica(factura + "_signed.xml"));

            // The same Firma is reused; each case below only swaps opciones and expects FirmaXML2
            // to throw with the message it shows in a message box, which FallaConMensaje closes.
            firma.opciones = Opciones("XX", Funciones.EncodeStrToBase64(Entorno.Llave), "1234");
            Assert.Equal("Opciones de token de hacienda invalidas", Entorno.FallaConMensaje(() => firma.FirmaXML2(factura)).Message);
            Assert.Contains("Firma fallida de " + factura + ".xml\nOpciones de token de hacienda invalidas",
                File.ReadAllText(Entorno.Carpeta + "fac_" + DateTime.Now.ToString("d_M_yyyy") + ".log"));
            firma.opciones = "<OPCIONES><TIPO>RU</TIPO><RUTA_ARCHIVOTOKEN></RUTA_ARCHIVOTOKEN></OPCIONES>";
            Assert.Equal("Debe escoger una llave de hacienda para continuar", Entorno.FallaConMensaje(() => firma.FirmaXML2(factura)).Message);
            firma.opciones = "<OPCIONES><TIPO>64</TIPO></OPCIONES>";
            Assert.Equal("Opciones de token de hacienda invalidas", Entorno.FallaConMensaje(() => firma.FirmaXML2(factura)).Message);
            firma.opciones = null;
            Assert.Equal("Error no existen opciones de firma para proceder", Entorno.FallaConMensaje(() => firma.FirmaXML2(factura)).Message);
        }

        [Fact]
        public void FirmaPorHuellaConElCertificadoDelAlmacen()
        {
            X509Certificate2 certificado = new X509Certificate2(Entorno.Llave, "1234");
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificado);
            // Mono keeps private keys apart from its stores: certmgr gives the certificate its key.
            Process.Start("certmgr", "-importKey -c -p 1234 My " + Entorno.Llave).WaitForExit();
            // The machine's personal store exists, as it does on Windows.
            new X509Store(StoreName.My, StoreLocation.LocalMachine).Open(OpenFlags.ReadOnly);
            try
            {
                // FirmaXML_Xades is given the name without suffix: it reads F-HUELLA_01_SF.xml
                // and, as the next assertion shows, writes F-HUELLA_02_Firmado.xml.
                Entorno.Factura("F-HUELLA_01_SF");
                Firma firma = new Firma();
                firma.FirmaXML_Xades(Entorno.Carpeta + "F-HUELLA", certificado.Thumbprint);
                Assert.True(Verifica(Entorno.Carpeta + "F-HUELLA_02_Firmado.xml"));
                Assert.Equal("El certificado no se encuentra registrado",
                    Assert.Throws<CryptographicException>(() => firma.GetCertificateByThumbprint("00")).Message);
            }
            finally
            {
                // Removing the certificate in finally leaves the user's store as it was even when
                // an assertion fails.
                store.Remove(certificado);
                store.Close();
            }
        }
    }
}
