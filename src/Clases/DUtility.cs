/*
 * Gathers helper routines for the invoicing flow: file and base64 conversion, SHA-256 hex digests,
 * default gateway and local IPv4 lookup, XML tag lookup, and logging to a daily text file, a
 * signing log and an SQLite database. Most methods stand alone and keep no instance state.
 * GetLocalIPAddress builds on PrintDefaultGateway, and getRecursiveChild calls itself on nested
 * elements. Error handling varies by method. Some show a message box and return an empty string or
 * null, others wrap the failure in a new Exception, and writeEventFlow only records it in a text
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Net.Http;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Data.SQLite;
using System.Data;

namespace FacturaElectronicaCR_CS.Clases
{
    class DUtility
    {
        private static readonly Object logSignLock = new Object();

        /*Methed file to base64*/

        public string fileToBase64(string path)
        {

            // Any read failure, such as a missing file, is shown in a message box and becomes an
            // empty string, so callers cannot tell a failed read from an empty file.
            try
            {
                byte[] ficheroBinario = System.IO.File.ReadAllBytes(path);
                String ficheroCodBase64 = System.Convert.ToBase64String(ficheroBinario);

                return ficheroCodBase64;

            }catch(Exception e)
            {
                MessageBox.Show("error file to base64:" + e.Message);
                return "";
           }
        }/*Fin método*/

        public static string GenerateSHA256String(string inputString)
        {
            // Hashes the UTF-8 bytes of the input and returns 64 uppercase hex characters, two for
            // each byte of the 32-byte digest.
            SHA256 sha256 = SHA256.Create();
            byte[] bytes = Encoding.UTF8.GetBytes(inputString);
            byte[] hash = sha256.ComputeHash(bytes);
            return GetStringFromHash(hash);
        }
        private static string GetStringFromHash(byte[] hash)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // X2 pads each byte to two uppercase digits, e.g. 10 becomes "0A" and 255 becomes
                // "FF", so the result is always twice the byte count in length.
                result.Append(hash[i].ToString("X2"));
            }
            return result.ToString();
        }

        /*Method read file xml*/

        public string readFile(string path)
        {
            
            // Reads the whole file as text; on failure the error is shown in a message box and an
            // empty string is returned instead of throwing.
            try
            {
                return  System.IO.File.ReadAllText(path);
            }catch(Exception e)
            {
                MessageBox.Show("error file to base64:" + e.Message);
                return "";
            }
        }/*Fin método*/

        /*Metodo de base64 a fichero save*/

        public void Base64toFile(string base64,string path)
        {
            
            try
            {
                // The bytes are written first and the size is checked afterwards, so a rejected
                // file remains on disk.
                System.IO.File.WriteAllBytes(path,Convert.FromBase64String(base64));

                FileInfo info = new FileInfo(path);

                // Any written file shorter than 100 bytes, including an empty one, is treated as
                // corrupt.
                if (info.Length < 100 || info.Length == 0)
                {

                    throw new Exception("Archivo base64 corrupto");
                    
                }

            } catch(Exception e)
            {

                // Every failure, whether invalid base64, a write error or the size check, is
                // rethrown as a plain Exception with the original message appended.
                throw new Exception("error base64 to file: " + e.Message);
               
            }
        }

        /*Convert base64 to string values*/

        public string DecodeBase64ToString(string valor)
        {
            // Nothing is caught here, so invalid base64 input throws a FormatException to the
            // caller.
            byte[] data = Convert.FromBase64String(valor);
            string decodedString = Encoding.UTF8.GetString(data);

            return decodedString;
        }

        /*Get default gateway computadora*/

        public string PrintDefaultGateway()
        {
            // Pairs each interface with each of its gateway addresses, then keeps only pairs whose
            // interface status is Up, in enumeration order.
            var card = NetworkInterface.GetAllNetworkInterfaces()
                   .SelectMany(nics => nics.GetIPProperties().GatewayAddresses, (nics, props) => new { nics, props })
                   .Where(e => e.nics.OperationalStatus == OperationalStatus.Up)
                   .Select(e => e.props.Address.ToString());

            // First throws InvalidOperationException when no interface that is up has a gateway,
            // so GetLocalIPAddress fails at this point too.
            return card.First();
        }

        /*Metodo get private ip address*/

        public string GetLocalIPAddress()
        {

            // The gateway string is parsed back into an address so it can be compared by value
            // with each interface's gateways.
            var gatewayIP = IPAddress.Parse(PrintDefaultGateway());

            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties ipProps = n.GetIPProperties();
                foreach (GatewayIPAddressInformation gw in ipProps.GatewayAddresses)
                {
                    if (gw.Address.Equals(gatewayIP))
                    {
                        // Only interfaces that list the default gateway are considered. The first
                        // IPv4 unicast address on the first such interface is returned, and IPv6
                        // addresses are skipped.
                        foreach (UnicastIPAddressInformation ip in ipProps.UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                return ip.Address.ToString();
                            }
                        }
                    }
                }
            }
            // Reached when no interface with that gateway has an IPv4 address.
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        /*Metodos validaciones*/

        public bool isEmpty(string str)
        {

            // Null, the empty string, and strings made only of asterisks, spaces and single quotes
            // all count as empty. For example, "* '*" trims to "" and returns true, while "a*"
            // returns false. Tabs are not in the trim set.
            if (str == null) { return true; }
            else if (str.Equals("")) { return true; }
            else { var chars = new[] { '*', ' ', '\'' };   if (str.Trim(chars).Equals("")) { return true; } else { return false; }  }

        }/*Fin método*/

        /*Metodo get nodo xml*/

        public string getTagChild(string tag, string Xml)
        {

            try
            {
                string resp = "";
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Xml);
                // Only the direct children of the document's first top-level node are searched;
                // deeper elements are not visited.
                XmlNode node = doc.ChildNodes.Item(0);
               
                // The loop does not stop at a match, so when several children share the tag the
                // last one decides the result. With no match the result stays "".
                foreach (XmlNode child in node.ChildNodes) { 

                    if (child.Name.Equals(tag))
                    {

                        // If the match's first child has no children of its own, such as a text
                        // node, its text is returned; otherwise its inner markup is returned as a
                        // string. An element with no children at all fails here and yields null.
                        try
                        {
                            /*Valida si es hijo o toma la primera pocisión como caracter*/
                            if (child.ChildNodes[0].ChildNodes.Count == 0) resp = child.InnerText;
                            else
                            if (child.ChildNodes[0].ChildNodes.Count > 0)resp = child.InnerXml;

                        }catch(Exception)
                        {

                            resp = null;

                        }
                       
                       
                    }
                }
                return resp;
            }
            catch (Exception e)
            {
                // Parse failures are rethrown with the full XML and the tag in the message.
                throw new Exception("Error procesando xml:" + Xml + "tag:" + tag + " "  + e.Message);
            }
        }/*Fin método*/

        /*Obtiene child xml*/

        public XmlNodeList getTagChild(string Xml)
        {
           
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Xml);

                // Returns the document's top-level nodes, which can include a declaration or
                // comments as well as the root element.
                return doc.ChildNodes;

            }
            catch (Exception e)
            {
                throw new Exception("Error procesando xml:" + Xml + " " + e.Message);
            }
        }/*Fin método*/

        /*Metodo get nodo xml*/

        public string getRecursiveChild(string tag, string Xml)
        {
            
            try
            {
            string resp = "";

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Xml);
                // The search starts under the first top-level node and goes depth first in
                // document order.
                XmlNode node = doc.ChildNodes.Item(0);

                foreach (XmlNode child in node.ChildNodes)
                {

                    if (child.Name.Equals(tag))
                    {
                        // A direct match returns its concatenated text, even when it contains
                        // nested elements.
                        resp = child.InnerText;
                        break;

                    } else if (child.HasChildNodes)
                    {
                        // The child's own XML is searched; later siblings are searched only when
                        // it gives no match.
                        resp = getRecursiveChild(tag, child.OuterXml);
                        if (resp != "") break;
                        
                    }
                    else
                    {
                        // A leaf that does not match resets the result, so "" is returned when
                        // nothing in the subtree matches.
                        resp = "";
                    }
                }
                return resp;
            }
            catch (Exception e)
            {
                // Unlike getTagChild, a parse failure here is shown in a message box and null is
                // returned rather than thrown.
                MessageBox.Show("Error procesando xml:" + Xml + "tag:" + tag + " "  + e.Message);
                return null;
            }
            
          
        }/*Fin método*/

        /*Metodo split string param*/

        public String[] split(string delimiter, string str)
        {

            // Splits on the whole delimiter string and keeps empty entries, e.g. split(",",
            // "a,,b") gives "a", "" and "b".
            return str.Split(new string[] { delimiter }, StringSplitOptions.None);

        }

        /*Método escribe en log*/

        public void writeToLog(string pathWork, string regEvent)
        {
   
            try
            {
                // One file per day. The name uses day, month and year without leading zeros and is
                // appended to pathWork as is, so pathWork needs a trailing separator.
                string fechaNombre = DateTime.Now.ToString("d_M_yyyy");
                string newFile = pathWork + "fac_" + fechaNombre + ".log";
                string fecha = DateTime.Now.ToString("d-M-yyyy_HH:mm:ss");
                string mensaje = fecha + " " + regEvent;

                if (System.IO.File.Exists(newFile))
                {
                    // Appended entries start with a newline and end with Environment.NewLine,
                    // while the first entry of a new file has neither.
                    System.IO.File.AppendAllText(newFile, "\n" + mensaje + Environment.NewLine);
                }
                else System.IO.File.WriteAllText(newFile, mensaje);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error escribiendo en log " + ex.Message);
                // The error is shown and then rethrown, so callers still see the failure after the
                // message box closes.
                throw new Exception("Error escribiendo en log " + ex.Message);
            }
        }/*Fin método*/

        /*Metodo registra evento de flujo en base de datos*/

        public void writeEventFlow(string tipo,string clave,string path, string evento)
        {
            try
            {
                // Every call opens its own connection to a fixed database path and closes it at
                // the end.
                SQLiteConnection conn = new SQLiteConnection("Data Source=C:\\DSign\\Control\\LogManejoSistema.db;Version=3;");

                conn.Open();


                // FLOWEVENT inserts a timestamped row into HaciendaFlowLog, and PARENT sets STATUS
                // to evento on EjecucionesFirma rows with the given clave. Any other tipo changes
                // nothing.
                if (tipo.Equals("FLOWEVENT"))
                {
                    string query = "Insert into HaciendaFlowLog (Fecha,Hora, Path, Clave, Evento)values ($fecha, $hora,$path,$clave,$evento)";

                    SQLiteCommand createCommand = new SQLiteCommand(query, conn);
                    createCommand.Parameters.Add("$fecha", DbType.String).Value = DateTime.Now.ToString("d-M-yyyy");
                    createCommand.Parameters.Add("$hora", DbType.String).Value = DateTime.Now.ToString("HH:mm:ss");
                    createCommand.Parameters.Add("$path", DbType.String).Value = path;
                    createCommand.Parameters.Add("$clave", DbType.String).Value = clave;
                    createCommand.Parameters.Add("$evento", DbType.String).Value = evento;

                    createCommand.ExecuteNonQuery();

                }
                else if(tipo.Equals("PARENT"))
                {
                    string query = "Update EjecucionesFirma  set STATUS = $status where Clave = $clave";

                    SQLiteCommand createCommand = new SQLiteCommand(query, conn);
                    createCommand.Parameters.Add("$clave", DbType.String).Value = clave;
                    createCommand.Parameters.Add("$status", DbType.String).Value = evento;

                    createCommand.ExecuteNonQuery();

                }

                conn.Close();

            }catch(Exception e)
            {
               // Failures are not rethrown; the exception text is appended to a fixed file and the
               // caller continues.
               File.AppendAllText("C:\\DSign\\Temp\\testbd.txt", "linea:" + e.ToString()  + "\n"  );

            }
           
        }/*Fin método*/

        /*Metodo escribe en log firma*/

        public void writeLogSign(string regEvent)
        {

            // Every entry goes to sign.log in this fixed directory, with the same newline scheme
            // as writeToLog.
            string path = @"C:\DSign\Temp\";

            try
            {

                string file =  @path + "sign.log";
                string fecha = DateTime.Now.ToString("d-M-yyyy_HH:mm:ss");
                string mensaje = fecha + " " + regEvent;

                // One lock object for all instances, so concurrent calls write one at a time.
                lock (logSignLock)
                {
                    if (System.IO.File.Exists(file))
                    {
                        System.IO.File.AppendAllText(file, "\n" + mensaje + Environment.NewLine);
                    }
                    else System.IO.File.WriteAllText(file, mensaje);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error escribiendo en log " + ex.Message);
                throw new Exception("Error escribiendo en log " + ex.Message);
            }
        }/*Fin método*/
    }
}
