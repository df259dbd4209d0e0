/*
 * Runs one signing job from the command line: decodes the Base64 parameter XML, copies its values
 * into the static ParamGlobales and logEvent fields, signs the invoice with Firma, then blocks on
 * TokenHacienda for the tax authority's token, writing a flow event after each step. STATUS
 * becomes OK only once both calls have returned.
 */
using System;
using FacturaElectronicaCR_CS.Clases;

namespace FacturaElectronicaCR_CS
{
    static class Program
    {
        /// <summary>
        /// args[0] is the Base64 of the run's parameter XML. Signs PATH + FILENAME + ".xml", gets
        /// the tax authority's token and reports the run.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            DUtility utl = new DUtility();
            // getTagChild searches a string, so the decoded document goes back to its outer XML; a
            // tag absent from it gives an empty string.
            string parametros = Funciones.DecodeBase64ToXML(args[0]).DocumentElement.OuterXml;
            string path = utl.getTagChild("PATH", parametros);
            string clave = utl.getTagChild("CLAVE", parametros);
            // FirmaXML2 reads TIPO, RUTA_ARCHIVOTOKEN and CLAVE_TOKEN from the children of one element.
            string opciones = utl.getTagChild("OPCIONES", parametros);

            ParamGlobales.isParamFijos = true;
            ParamGlobales.CIA = utl.getTagChild("CIA", parametros);
            ParamGlobales.AGENCIA = utl.getTagChild("AGENCIA", parametros);
            ParamGlobales.workDirectory = path;
            logEvent.FILENAME = utl.getTagChild("FILENAME", parametros);
            logEvent.TIPO = utl.getTagChild("TIPO", parametros);

            Firma firma = new Firma();
            firma.workPath = path;
            firma.tipoCert = utl.getTagChild("TIPOCERT", parametros);
            // getTagChild yields the inner XML of OPCIONES, such as <TIPO>RU</TIPO>..., so it is
            // wrapped back into one OPCIONES element; an empty value is passed on as it is.
            firma.opciones = utl.isEmpty(opciones) ? opciones : "<OPCIONES>" + opciones + "</OPCIONES>";
            firma.clave = clave;
            firma.FirmaXML2(path + logEvent.FILENAME);
            logEvent.SIGNTIME = DateTime.Now.ToString("HH:mm:ss");
            utl.writeEventFlow("FLOWEVENT", clave, path, "Firma con exito de " + logEvent.FILENAME + ".xml");

            TokenHacienda token = new TokenHacienda();
            token.ambiente = utl.getTagChild("AMBIENTE", parametros);
            token.clave = clave;
            token.GetTokenHacienda(utl.getTagChild("USUARIO", parametros), utl.getTagChild("PASSWORD", parametros)).GetAwaiter().GetResult();
            utl.writeEventFlow("FLOWEVENT", clave, path, "Token de hacienda obtenido");

            logEvent.STATUS = "OK";
            ParamGlobales.writeLogReport();
            utl.writeEventFlow("PARENT", clave, path, logEvent.STATUS);
        }
    }
}
