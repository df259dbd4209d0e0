/*
 * Signs XML documents with an enveloped XAdES signature through FirmaXadesNet. Both signing
 * methods build the same policy parameters. They differ in where the certificate comes from and in
 * the file names they read and write. FirmaXML_Xades finds the certificate by thumbprint through
 * GetCertificateByThumbprint. FirmaXML2 chooses it from tipoCert and the tagged values in
 * opciones, which may open a file dialog and a password prompt, and it logs the outcome to
 * workPath.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using FacturaElectronicaCR_CS.Clases;
using FirmaXadesNet;
using FirmaXadesNet.Crypto;
using FirmaXadesNet.Signature;
using FirmaXadesNet.Signature.Parameters;
using FirmaXadesNet.Utils;
using Newtonsoft.Json;
using SelviniaUtility;
using System.Windows.Forms;

namespace FacturaElectronicaCR_CS
{
    public class Firma
    {
        /// <summary>
        /// Folder passed to the log writer for the success and failure entries of FirmaXML2.
        /// </summary>
        public string workPath { get; set; }
        /// <summary>
        /// Certificate source for FirmaXML2: "CARD" signs with the certificate
        /// CertUtil.SelectCertificate returns, while null or "P12" loads a key file described by
        /// opciones.
        /// </summary>
        public string tipoCert { get; set; }
        /// <summary>
        /// Tagged text read by FirmaXML2; it must hold a TIPO tag and, for key files,
        /// RUTA_ARCHIVOTOKEN and CLAVE_TOKEN tags.
        /// </summary>
        public string opciones { get; set; }
        public string clave { get; set; }

        /// <summary>
        /// Reads pathXML + "_01_SF.xml" and saves the signed result as pathXML + "_02_Firmado.xml";
        /// for pathXML "C:\\doc\\F1" these are "C:\\doc\\F1_01_SF.xml" and
        /// "C:\\doc\\F1_02_Firmado.xml". A thumbprint found in neither store throws
        /// CryptographicException before any file is opened, and every exception reaches the caller
        /// with its stack intact.
        /// </summary>
        public void FirmaXML_Xades(string pathXML,string thumbprintCertificado)
        {
            try
            {
                X509Certificate2 certificado = GetCertificateByThumbprint(thumbprintCertificado);
                var xadesService = new XadesService();
                var parametrosFirma = new SignatureParameters();

                parametrosFirma.SignaturePolicyInfo = new SignaturePolicyInfo();
                parametrosFirma.SignaturePolicyInfo.PolicyIdentifier =
                    "https://tribunet.hacienda.go.cr/docs/esquemas/2016/v4.1/Resolucion_Comprobantes_Electronicos_DGT-R-48-2016.pdf";
                parametrosFirma.SignaturePolicyInfo.PolicyHash = "Ohixl6upD6av8N7pEvDABhEL6hM=";
                // Enveloped packaging places the signature inside the signed XML, so the saved
                // file holds the document and its signature together.
                parametrosFirma.SignaturePackaging = SignaturePackaging.ENVELOPED;
                parametrosFirma.DataFormat =
                    new DataFormat();
                parametrosFirma.Signer = new Signer(certificado);
                // FileMode.Open requires the input to exist; a missing file throws
                // FileNotFoundException here.
                using (FileStream fs = new FileStream(pathXML + "_01_SF.xml", FileMode.Open))
                {
                    SignatureDocument docXmlFirmado = xadesService.Sign(fs, parametrosFirma);
                    docXmlFirmado.Save(pathXML + "_02_Firmado.xml");
                    fs.Close();
                    docXmlFirmado = null;
                }
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Signs pathXML + ".xml" with a certificate chosen by tipoCert and opciones. Any failure
        /// shows a message box, appends the exception message to the log in workPath and is
        /// rethrown, so callers still see it.
        /// </summary>
        public void FirmaXML2(string pathXML)
        {
            DUtility utl = new DUtility();
            try
            {
                var xadesService = new XadesService();
                var parametrosFirma = new SignatureParameters();

                parametrosFirma.SignaturePolicyInfo = new SignaturePolicyInfo();
                parametrosFirma.SignaturePolicyInfo.PolicyIdentifier =
                    "https://tribunet.hacienda.go.cr/docs/esquemas/2016/v4.1/Resolucion_Comprobantes_Electronicos_DGT-R-48-2016.pdf";
                parametrosFirma.SignaturePolicyInfo.PolicyHash = "Ohixl6upD6av8N7pEvDABhEL6hM=";
                parametrosFirma.SignaturePackaging = SignaturePackaging.ENVELOPED;
                parametrosFirma.DataFormat =
                    new DataFormat();

                // Checking for null first lets a missing tipoCert fall to the key-file branch
                // instead of throwing on Equals.
                if(tipoCert!=null && tipoCert.Equals("CARD"))
                    parametrosFirma.Signer = new Signer(CertUtil.SelectCertificate(null, null));
                else if (tipoCert == null || tipoCert.Equals("P12"))
                {
                    if (!utl.isEmpty(opciones))
                    {
                        // Line breaks and tabs are stripped from each tag value, so a value split
                        // across lines in opciones still compares equal to "RU" or "64".
                        string tipo = utl.getTagChild("TIPO", opciones);
                        tipo = tipo.Replace("\r", "");
                        tipo = tipo.Replace("\n", "");
                        tipo = tipo.Replace("\t", "");

                        // An empty tag gives null, which stands for an empty path.
                        string rutaArchivoToken = utl.getTagChild("RUTA_ARCHIVOTOKEN", opciones) ?? "";
                        rutaArchivoToken = rutaArchivoToken.Replace("\r", "");
                        rutaArchivoToken = rutaArchivoToken.Replace("\n", "");
                        rutaArchivoToken = rutaArchivoToken.Replace("\t", "");

                        // The path is kept Base64-encoded in opciones; an empty result after
                        // decoding selects the file-dialog branch below.
                        rutaArchivoToken = utl.DecodeBase64ToString(rutaArchivoToken);
                        // With TIPO "RU" and no stored path, the user picks a .p12 file and types
                        // its password; with a stored path, the password comes from CLAVE_TOKEN
                        // instead.
                        if (tipo.Equals("RU") && utl.isEmpty(rutaArchivoToken))
                        {
                            OpenFileDialog fileDialog = new OpenFileDialog();
                            fileDialog.InitialDirectory = "c:\\";
                            if (fileDialog.ShowDialog() != DialogResult.OK)
                            {
                                throw new Exception("Debe escoger una llave de hacienda para continuar");
                            }
                            FileInfo fileInfo = new FileInfo(fileDialog.FileName);
                            // Extension keeps the dot; ".p12" is compared in any case.
                            if (!fileInfo.Extension.Equals(".p12", StringComparison.OrdinalIgnoreCase))
                            {
                                throw new Exception("El archivo selecionado no es una llave de hacienda válida");
                            }
                            string filename = fileInfo.Name;
                            string filePath = fileInfo.DirectoryName;
                            // Joining DirectoryName and Name rebuilds the chosen file's path, e.g.
                            // "D:\\keys" and "firma.p12" give "D:\\keys\\firma.p12".
                            string totalPath = filePath + "\\" + filename;

                            PasswordPrompt pwdprompt = new PasswordPrompt();
                            pwdprompt.ShowDialog();

                            // Exportable allows the private key to be exported later, and
                            // PersistKeySet keeps the imported key in the key store when the
                            // object is released; a wrong password throws CryptographicException.
                            X509Certificate2 certificado = new X509Certificate2(totalPath, pwdprompt.password,
                                X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                            parametrosFirma.Signer = new Signer(certificado);
                        }else if (tipo.Equals("RU") && !utl.isEmpty(rutaArchivoToken))
                        {
                            string clavetoken = utl.getTagChild("CLAVE_TOKEN", opciones);
                            clavetoken = clavetoken.Replace("\r", "");
                            clavetoken = clavetoken.Replace("\n", "");
                            clavetoken = clavetoken.Replace("\t", ""); 
                            // CLAVE_TOKEN is stored Base64-encoded like the path, so it gets the
                            // same whitespace removal and decoding.
                            clavetoken = utl.DecodeBase64ToString(clavetoken);

                            X509Certificate2 certificado = new X509Certificate2(rutaArchivoToken, clavetoken,
                                X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                            parametrosFirma.Signer = new Signer(certificado);
                        }

                        else if (tipo.Equals("64") && !utl.isEmpty(rutaArchivoToken))
                        {
                            // For TIPO "64" both tags are read again; only the path is decoded,
                            // and CLAVE_TOKEN is used as read.
                            string clavetoken = utl.getTagChild("CLAVE_TOKEN", opciones);
                            string urlfile = utl.getTagChild("RUTA_ARCHIVOTOKEN", opciones);
                            string ruta = utl.DecodeBase64ToString(urlfile);

                            X509Certificate2 certificado = new X509Certificate2(ruta, clavetoken,
                                X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                            parametrosFirma.Signer = new Signer(certificado);
                        }else
                            throw new Exception("Opciones de token de hacienda invalidas");
                    }
                    else
                        throw new Exception("Error no existen opciones de firma para proceder");
                }

                // Appending ".xml" means pathXML is given without an extension, e.g.
                // "C:\\out\\F001" reads "C:\\out\\F001.xml".
                using (FileStream fs = new FileStream(pathXML + ".xml", FileMode.Open))
                {
                    SignatureDocument docXmlFirmado = xadesService.Sign(fs, parametrosFirma);
                    // The output name keeps the folder and the file name's text before its first
                    // dot; "C:\\out\\F001" gives "C:\\out\\F001_signed.xml".
                    docXmlFirmado.Save(Path.Combine(Path.GetDirectoryName(pathXML), Path.GetFileName(pathXML).Split('.')[0]) + "_signed.xml");
                    fs.Close();
                    utl.writeToLog(workPath,"Firma con exito de " + pathXML + ".xml");
                    docXmlFirmado = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error firma fallida revisar log");
                utl.writeToLog(workPath, "Firma fallida de " + pathXML + ".xml"+"\n"+ex.Message);
                throw ex;
            }

        }

        /// <summary>
        /// Searches the current user's personal store first, and the local machine's only when that
        /// finds nothing. The == comparison is ordinal and case-sensitive, and Thumbprint yields
        /// uppercase hex, so a lowercase argument matches nothing and ends in
        /// CryptographicException.
        /// </summary>
        public X509Certificate2 GetCertificateByThumbprint(string thumbprintCertificado)
        {
            X509Certificate2 certificado = null;
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                // Nos aseguramos que el Store seale abierto en modo ReadOnly
                store.Open(OpenFlags.OpenExistingOnly);

                // Leemos todos los certificados disponibles
                X509Certificate2Collection certificados = store.Certificates;

                foreach (X509Certificate2 cert in certificados)
                {
                    // Buscamos el ceritificado por su Thumbprint
                    if (cert.Thumbprint == thumbprintCertificado)
                    {
                        certificado = cert;
                        break;
                    }
                }

                if (certificado == null)
                {
                    //Buscamos en el segundo certificado store
                    store.Close();
                    // The user store was closed just above because the finally block closes only
                    // the store this variable holds last.
                    store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                    // OpenExistingOnly makes Open throw when the store is absent instead of
                    // creating it; without a write flag the store opens read-only.
                    store.Open(OpenFlags.OpenExistingOnly);
                    X509Certificate2Collection certificados2 = store.Certificates;

                    foreach (X509Certificate2 cert in certificados2)
                    {
                        // Buscamos el ceritificado por su Thumbprint
                        if (cert.Thumbprint == thumbprintCertificado)
                        {
                            certificado = cert;
                            break;
                        }
                    }
                }

                if (certificado == null)
                {
                    throw new CryptographicException("El certificado no se encuentra registrado");
                }
            }
            finally
            {
                // Runs both on success and on the not-found throw, closing whichever store was
                // opened last.
                store.Close();
            }
            return certificado;
        }
    }
}
