// Stand-in for the tax authority's sign-in (token) server, which can't be reached here. It answers
// the password grant of the staging realm (rut-stag, client api-stag) and of the production realm
// (rut, client api-prod) on 127.0.0.1, each realm with the user and password given at its start.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace ServidorToken
{
    public class ServidorToken
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string[]> realms = new Dictionary<string, string[]>();

        /// <summary>args: port, staging user, staging password, production user, production password.</summary>
        public static void Main(string[] args)
        {
            ServidorToken servidor = new ServidorToken(int.Parse(args[0]), args[1], args[2], args[3], args[4]);
            Console.WriteLine("Servidor de token en http://127.0.0.1:" + args[0]);
            servidor.Atender();
        }

        public ServidorToken(int puerto, string usuarioStag, string claveStag, string usuarioProd, string claveProd)
        {
            realms["/auth/realms/rut-stag/protocol/openid-connect/token"] = new[] { "api-stag", usuarioStag, claveStag };
            realms["/auth/realms/rut/protocol/openid-connect/token"] = new[] { "api-prod", usuarioProd, claveProd };
            listener.Prefixes.Add("http://127.0.0.1:" + puerto + "/");
            listener.Start();
        }

        /// <summary>Answers requests until the process ends.</summary>
        public void Atender()
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string[] realm;
                int status = 400;
                string body;
                if (context.Request.HttpMethod != "POST" || !realms.TryGetValue(context.Request.Url.AbsolutePath, out realm))
                {
                    status = 404;
                    body = "{\"error\":\"not_found\",\"error_description\":\"Unknown realm or method\"}";
                }
                else
                {
                    NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                    if (form["client_id"] != realm[0])
                        body = "{\"error\":\"invalid_client\",\"error_description\":\"Invalid client credentials\"}";
                    else if (form["grant_type"] != "password")
                        body = "{\"error\":\"unsupported_grant_type\",\"error_description\":\"Unsupported grant_type\"}";
                    else if (form["username"] != realm[1] || form["password"] != realm[2])
                    {
                        status = 401;
                        body = "{\"error\":\"invalid_grant\",\"error_description\":\"Invalid user credentials\"}";
                    }
                    else
                    {
                        status = 200;
                        // The tokens are random hex strings rather than the signed JWTs the real
                        // sign-in server issues, and the expiry times are fixed values that
                        // nothing here enforces.
                        body = "{\"access_token\":\"" + Guid.NewGuid().ToString("N") + "\",\"expires_in\":300,\"refresh_expires_in\":1800,"
                            + "\"refresh_token\":\"" + Guid.NewGuid().ToString("N") + "\",\"token_type\":\"bearer\"}";
                    }
                }
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + status);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
