// Stand-in for the host's licensing and signing: the host's licence (which always refuses), the
// signing certificate and authorization data, and the signer of XML documents.
using Symfonia.Common.Defs;
using System;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace Sage.PL.Security
{
    public interface ILicenceableModule
    {
        IResult CheckLicence();
    }

    /// <summary>The host's licence of the module: no licence can be had here, so it always refuses.</summary>
    public class HostLicence : ILicenceableModule
    {
        public IResult CheckLicence()
        {
            return new CResult("HostLicence.CheckLicence").Add(new Exception("Brak licencji na moduł e-Deklaracji."));
        }
    }
}

namespace Sage.PL.Security.Signatures
{
    public interface ISigningCertificate
    {
        X509Certificate2 Certificate { get; }
    }

    public class SigningCertificate : ISigningCertificate
    {
        public SigningCertificate(X509Certificate2 certificate) { Certificate = certificate; }

        public X509Certificate2 Certificate { get; private set; }
    }

    public interface IAuthorizationData
    {
        String NIP { get; }
        String FirstName { get; }
        String FamilyName { get; }
        DateTime DateOfBirth { get; }
        Decimal Amount { get; }
    }

    public class AuthorizationData : IAuthorizationData
    {
        public String NIP { get; set; }
        public String FirstName { get; set; }
        public String FamilyName { get; set; }
        public DateTime DateOfBirth { get; set; }
        public Decimal Amount { get; set; }
    }

    public static class DocumentCertificateSigner
    {
        /// <summary>Adds an enveloped XML signature made with the certificate's private key.</summary>
        public static IResult SignDocument(XmlDocument document, ISigningCertificate certificate, out byte[] signedDocument)
        {
            CResult result = new CResult("DocumentCertificateSigner.SignDocument");
            signedDocument = null;
            try
            {
                SignedXml signedXml = new SignedXml(document) { SigningKey = certificate.Certificate.GetRSAPrivateKey() };
                Reference reference = new Reference("");
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signedXml.AddReference(reference);
                signedXml.KeyInfo = new KeyInfo();
                signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate.Certificate));
                signedXml.ComputeSignature();
                document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
                signedDocument = Encoding.UTF8.GetBytes(document.OuterXml);
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }
            return result;
        }

        /// <summary>Appends the authorization data as the element DaneAutoryzujace.</summary>
        public static IResult SignDocument(XmlDocument document, IAuthorizationData data, out byte[] signedDocument)
        {
            CResult result = new CResult("DocumentCertificateSigner.SignDocument");
            signedDocument = null;
            try
            {
                XmlElement authorization = document.CreateElement("DaneAutoryzujace");
                String[,] values =
                {
                    { "NIP", data.NIP }, { "ImiePierwsze", data.FirstName }, { "Nazwisko", data.FamilyName },
                    { "DataUrodzenia", data.DateOfBirth.ToString("yyyy-MM-dd") },
                    { "Kwota", data.Amount.ToString(CultureInfo.InvariantCulture) }
                };
                for (Int32 i = 0; i < values.GetLength(0); i++)
                    authorization.AppendChild(document.CreateElement(values[i, 0])).InnerText = values[i, 1];
                document.DocumentElement.AppendChild(authorization);
                signedDocument = Encoding.UTF8.GetBytes(document.OuterXml);
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }
            return result;
        }
    }
}
