/*
 * Process-wide static values for the current event; ParamGlobales.writeLogReport reads FILENAME,
 * STATUS, TIPO, SIGNTIME and MSGEROR from them.
 */
namespace FacturaElectronicaCR_CS.Clases
{
    public static class logEvent
    {
       
        public static string FILENAME { get; set; }
        public static string TIPO { get; set; }
        public static string STATUS { get; set; }
        public static string PATH { get; set; }
        public static string SIGNTIME { get; set; }
        public static string HACIENDACHECKTIME { get; set; }
        public static string UPLOADTIME { get; set; }
        public static string MSGEROR { get; set; }


    }
}
