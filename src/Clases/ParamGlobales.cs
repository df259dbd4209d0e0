/*
 * Holds process-wide settings and error counters as static properties, and turns the current
 * logEvent values into a small XML report file. writeLogReport reads logEvent, AGENCIA and
 * workDirectory at call time, so these must be set before it runs.
 */
using System.IO;
using System.Windows.Forms;
namespace FacturaElectronicaCR_CS.Clases
{
    public static class ParamGlobales
    {
        public static bool isParamFijos { get; set; }
        public static string CIA { get; set; }
        public static string AGENCIA { get; set; }
        public static string workDirectory { get; set; }

        public static bool isErrorCheck { get; set; }
        public static int iteratorError { get; set; }
        public static int countError { get; set; }
        public static bool ReprocessNoInternet { get; set; }

        /*Método write log*/

        public static void writeLogReport()

        {
            DUtility da = new DUtility();
            string event_body = "<logEvent>" + "\n";
            event_body = event_body + " <FILENAME>" + logEvent.FILENAME + "</FILENAME>" + "\n";
            event_body = event_body + " <STATUS>" + logEvent.STATUS + "</STATUS>" + "\n";
            event_body = event_body + " <TIPO>" + logEvent.TIPO + "</TIPO>" + "\n";

            event_body = event_body + " <AGENCIA>" + AGENCIA + "</AGENCIA>" + "\n";
            // PATH is added only when workDirectory is non-empty by isEmpty's rules, and holds
            // workDirectory passed through Funciones.EncodeStrToBase64.
            if (!da.isEmpty(ParamGlobales.workDirectory)) event_body = event_body + " <PATH>" + Funciones.EncodeStrToBase64(workDirectory) + "</PATH>" + "\n";

            event_body = event_body + " <SIGNTIME>" + logEvent.SIGNTIME + "</SIGNTIME>" + "\n";

            // MSGEROR is added only when it is non-empty, XML-escaped. The other values are
            // inserted without XML escaping, so a '<' or '&' in them makes the report invalid XML.
            if (!da.isEmpty(logEvent.MSGEROR)) event_body = event_body + " <MSGEROR>" + System.Security.SecurityElement.Escape(logEvent.MSGEROR)  + "</MSGEROR>" + "\n";


            event_body = event_body + "</logEvent>";

            // A file named exactly FILENAME in workDirectory is removed. The report is then
            // written beside it with a .log suffix, replacing any earlier report.
            if (File.Exists(workDirectory + logEvent.FILENAME)) File.Delete(workDirectory + logEvent.FILENAME);

            File.WriteAllText(workDirectory + logEvent.FILENAME + ".log", event_body);

        }/*Fín método*/

    }
}
