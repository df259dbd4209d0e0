// Stand-in for the FirmaXadesNet XAdES library, which can't be had here: the signature's
// parameters, its signer and the signed document, with only the members the program uses.
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace FirmaXadesNet.Crypto
{
    public class Signer
    {
        public Signer(X509Certificate2 certificate)
        {
            Certificate = certificate;
        }

        public X509Certificate2 Certificate { get; private set; }
    }
}

namespace FirmaXadesNet.Signature
{
    public class SignatureDocument
    {
        public SignatureDocument(XmlDocument document)
        {
            Document = document;
        }

        public XmlDocument Document { get; private set; }

        public void Save(string fileName)
        {
            Document.Save(fileName);
        }
    }
}

namespace FirmaXadesNet.Signature.Parameters
{
    public enum SignaturePackaging
    {
        ENVELOPED
    }

    /// <summary>The signed data is XML; nothing more is said of its format.</summary>
    public class DataFormat
    {
    }

    public class SignaturePolicyInfo
    {
        public string PolicyIdentifier { get; set; }

        /// <summary>Base64 of the SHA-1 digest of the policy document.</summary>
        public string PolicyHash { get; set; }
    }

    public class SignatureParameters
    {
        public SignaturePolicyInfo SignaturePolicyInfo { get; set; }
        public SignaturePackaging SignaturePackaging { get; set; }
        public DataFormat DataFormat { get; set; }
        public Crypto.Signer Signer { get; set; }
    }
}
