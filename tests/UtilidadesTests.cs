/*
 * Unit tests for the helpers in DUtility, ParamGlobales and Funciones, pinning down exact outputs:
 * what getTagChild returns for text, nested, empty and absent tags, what isEmpty treats as empty,
 * the report writeLogReport writes to FILENAME.log in the work directory, and the Base64 and XML
 * serialization round trips.
 */
using System;
using System.IO;
using FacturaElectronicaCR_CS.Clases;
using Xunit;

namespace FacturaElectronicaCR_CS.Tests
{
    /// <summary>
    /// Public with a public property so XmlSerializer can serialize it through
    /// SerializeObjecttoXml.
    /// </summary>
    public class Prueba
    {
        public string Nombre { get; set; }
    }

    public class UtilidadesTests
    {
        [Fact]
        public void GetTagChildDaTextoXmlNuloOVacio()
        {
            DUtility utl = new DUtility();
            string xml = "<R><A>texto</A><B><C>1</C></B><D/></R>";
            Assert.Equal("texto", utl.getTagChild("A", xml));
            Assert.Equal("<C>1</C>", utl.getTagChild("B", xml));
            // <D/> gives null while an absent tag X gives an empty string, so only isEmpty, which
            // takes both as empty, covers both cases.
            Assert.Null(utl.getTagChild("D", xml));
            Assert.Equal("", utl.getTagChild("X", xml));
            Assert.StartsWith("Error procesando xml:", Assert.Throws<Exception>(() => utl.getTagChild("A", "<R>")).Message);
        }

        [Fact]
        public void GetRecursiveChildBuscaEnCadaHijoYSusHermanos()
        {
            DUtility utl = new DUtility();
            string resp = null;
            // A failed search shows a message box, which FallaConMensaje closes.
            Entorno.FallaConMensaje(() => resp = utl.getRecursiveChild("C", "<R><A>texto</A><B><D/><C>1</C></B></R>"));
            Assert.Equal("1", resp);
        }

        [Fact]
        public void IsEmptyCuentaAsteriscosEspaciosYComillasComoVacio()
        {
            DUtility utl = new DUtility();
            Assert.True(utl.isEmpty(null));
            Assert.True(utl.isEmpty(""));
            Assert.True(utl.isEmpty(" '* "));
            Assert.False(utl.isEmpty(" a "));
        }

        [Fact]
        public void WriteLogReportEscribeElEstadoDeLaEjecucion()
        {
            ParamGlobales.workDirectory = Entorno.Carpeta;
            ParamGlobales.AGENCIA = "001";
            logEvent.FILENAME = "REPORTE";
            logEvent.STATUS = "EHF";
            logEvent.TIPO = "FE";
            logEvent.SIGNTIME = "10:00:00";
            // A null MSGEROR leaves the element out of the report, while a value adds it as the
            // last element, as the second call shows; PATH holds the work directory in Base64.
            logEvent.MSGEROR = null;
            ParamGlobales.writeLogReport();
            string reporte = File.ReadAllText(Entorno.Carpeta + "REPORTE.log");
            Assert.Equal("<logEvent>\n <FILENAME>REPORTE</FILENAME>\n <STATUS>EHF</STATUS>\n <TIPO>FE</TIPO>\n <AGENCIA>001</AGENCIA>\n <PATH>"
                + Funciones.EncodeStrToBase64(Entorno.Carpeta) + "</PATH>\n <SIGNTIME>10:00:00</SIGNTIME>\n</logEvent>", reporte);

            logEvent.MSGEROR = "falla";
            ParamGlobales.writeLogReport();
            Assert.Contains(" <MSGEROR>falla</MSGEROR>\n</logEvent>", File.ReadAllText(Entorno.Carpeta + "REPORTE.log"));
        }

        [Fact]
        public void HelpersPublicosDeXmlYBase64()
        {
            Assert.Equal("ñandú", Funciones.DecodeBase64ToString(Funciones.EncodeStrToBase64("ñandú")));
            Assert.Equal("R", Funciones.DecodeBase64ToXML(Funciones.EncodeStrToBase64("<R><A/></R>")).DocumentElement.Name);
            // Line endings are normalized to \n so the comparison holds whichever newline the
            // serializer writes; the expected text has no XML declaration and a two-space indent.
            Assert.Equal("<Prueba>\n  <Nombre>uno</Nombre>\n</Prueba>", new Prueba { Nombre = "uno" }.SerializeObjecttoXml().Replace("\r\n", "\n"));
        }
    }
}
