/*
 * Obtains an OpenID Connect access token and refresh token with the password grant and keeps them
 * in accessToken and refreshToken. When the request or its response fails, the error is recorded
 * in an SQLite table keyed by clave. The first failure inserts a row, and later ones update it.
 * closeApp then ends the application instead of returning the error. ambiente and clave must be
 * set before GetTokenHacienda is called.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Windows.Forms;
using SelviniaUtility;
using FacturaElectronicaCR_CS.Clases;
using Newtonsoft.Json;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FacturaElectronicaCR_CS
{
    class TokenHacienda
    {

        public String accessToken { get; set; }
        public String refreshToken { get; set; }

        public String ambiente { get; set; }
        /// <summary>
        /// Key that identifies this attempt's row in the ErroresEnvio table.
        /// </summary>
        public String clave { get; set; }

        /// <summary>
        /// Requests a password-grant token. ambiente "P" selects production and any other value
        /// selects staging; a null ambiente faults the returned task before any request. Request
        /// failures are logged and the application is closed instead of rethrowing.
        /// </summary>
        public async Task GetTokenHacienda(string usuario, string password)
        {
            try
            {
                // Cleared first so that a failed call leaves empty tokens rather than those of an
                // earlier call.
                accessToken = "";
                refreshToken = "";
                

                string IDP_CLIENT_ID = "api-stag";
                string IDP_URI = Properties.Settings.Default.UrlIdpHacienda + "/auth/realms/rut-stag/protocol/openid-connect/token";
                if (ambiente.Equals("P"))
                {
                    IDP_CLIENT_ID = "api-prod";
                    IDP_URI = Properties.Settings.Default.UrlIdpHacienda + "/auth/realms/rut/protocol/openid-connect/token";
                }


                HttpClient http = new HttpClient();

                var parameters = new List<KeyValuePair<string, string>>();
                // These are the password-grant form fields, which FormUrlEncodedContent
                // URL-encodes into the request body.
                parameters.Add(new KeyValuePair<string, string>("client_id", IDP_CLIENT_ID));
                parameters.Add(new KeyValuePair<string, string>("grant_type", "password"));
                parameters.Add(new KeyValuePair<string, string>("username", usuario));
                parameters.Add(new KeyValuePair<string, string>("password", password));

                var content = new FormUrlEncodedContent(parameters);
                try
                {
                    var response = http.PostAsync(IDP_URI, content).Result;

                    var res = await response.Content.ReadAsStringAsync();

                    // On an error status the body is not deserialized; its text decides the message.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        // invalid_grant is the OAuth 2.0 error code for rejected credentials; any
                        // other error status reports its numeric code and the body.
                        if(res.IndexOf("invalid_grant") != -1)
                            throw new Exception("Credenciales de hacienda inválidas o ambiente de hacienda erroneo");
                        throw new Exception("Error: " + (int)response.StatusCode + ":" + res);
                    }

                    Token tk = JsonConvert.DeserializeObject<Token>(res);

                    accessToken = tk.access_token;
                    refreshToken = tk.refresh_token;

                }
                catch (Exception ex)
                {
                    // Angle brackets are removed before the text is stored in logEvent.MSGEROR,
                    // which closeApp writes inside an XML element.
                    logEvent.MSGEROR = "Fail token:" + ex.ToString().Replace("<", "").Replace(">", "");
                    logEvent.STATUS = "EHF";
                    string modo = "I";
                    SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=C:\\DSign\\Control\\LogManejoSistema.db;Version=3;");
                    m_dbConnection.Open();

                    // The count decides between inserting a new error row and updating the row
                    // already kept for this clave.
                    string stm = "SELECT count(*) TOTAL FROM ErroresEnvio where Clave = @clave";
                    SQLiteCommand command = new SQLiteCommand(stm, m_dbConnection);
                    command.Parameters.AddWithValue("@clave", this.clave);
                    SQLiteDataReader reader = command.ExecuteReader();
                    int contador = 0;
                    while (reader.Read())
                        contador = int.Parse(reader["TOTAL"].ToString());

                    m_dbConnection.Close();

                    if (contador > 0)
                        modo = "U";

                    DBUtility db = new DBUtility();
                    db.addParam("Mensaje", System.Data.DbType.String, ex.ToString());
                    db.addParam("Tipo", System.Data.DbType.String, "ERORTOKEN");
                    // Only an insert sets Clave, Path, Fecha and Hora. An update rewrites Mensaje
                    // and Tipo for the rows matching clave, with single quotes doubled in the
                    // filter, so A'B becomes 'A''B'.
                    if (modo.Equals("I")) {
                        db.addParam("Clave", System.Data.DbType.String, this.clave);
                        db.addParam("Path", System.Data.DbType.String, ParamGlobales.workDirectory);
                        db.addParam("Fecha", System.Data.DbType.String, DateTime.Now.ToString("dd-MM-yy"));
                        db.addParam("Hora", System.Data.DbType.String, DateTime.Now.ToString("HH:mm"));
                        db.exectueBdCommand(modo, "ErroresEnvio", null);
                    }
                    else
                        db.exectueBdCommand(modo, "ErroresEnvio", "Clave = '" + (this.clave ?? "").Replace("'", "''") + "'");

                    // This is called inside the catch, so a failed request never returns an
                    // exception to the caller.
                    closeApp();
                }
            }
            catch (Exception ex) {
                throw ex;
            }
            
        }
        /// <summary>
        /// Writes a failure status file when ParamGlobales.isParamFijos is set and then ends the
        /// application. It calls Application.Exit if a message loop is running, or otherwise
        /// Environment.Exit(1), which terminates the process at once with exit code 1.
        /// </summary>
        public void closeApp()
        {
            if (ParamGlobales.isParamFijos)
            {
                ParamGlobales.writeLogReport();
                // The file name joins workDirectory, logEvent.FILENAME and "_log.xml" with no
                // separator, so workDirectory has to end with one.
                StreamWriter writer = new StreamWriter(ParamGlobales.workDirectory + logEvent.FILENAME + "_log.xml");
                writer.Write("<DATA><STATUS>Fail" + System.Security.SecurityElement.Escape(logEvent.MSGEROR) + "</STATUS></DATA>");
                writer.Close();
            }

            if (System.Windows.Forms.Application.MessageLoop)
            {
                System.Windows.Forms.Application.Exit();
            }
            else
            {
                System.Environment.Exit(1);
            }

        }
    }
}
