/*
 * Tests schema validation and signing of declarations. The Declaration helper writes a small XSD
 * to a uniquely named temporary file and points xsi:schemaLocation at it. Whether the Rok value
 * parses as xs:int then decides validity: "2025" is valid and "abc" is not. VerifyDeclaration
 * reports schema errors but only an informational message when the schema cannot be fetched.
 * SignDeclaration signs only valid declarations, with a certificate or with authorization data,
 * and the SignedDocument helper reloads the result for inspection.
 */
using Sage.PL.DocumentsSystem;
using Sage.PL.ElectronicTaxDeclarations.Service;
using Sage.PL.Security.Signatures;
using Symfonia.Common.Defs;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Xunit;

namespace Tests
{
    public class SigningTests
    {
        /// <summary>
        /// Requires a Deklaracja root holding Naglowek with a single Rok typed xs:int, all
        /// qualified in the target namespace that schemaLocation pairs with the file.
        /// </summary>
        private const String Schema = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"http://example.test/d\" elementFormDefault=\"qualified\">"
            + "<xs:element name=\"Deklaracja\"><xs:complexType><xs:sequence><xs:element name=\"Naglowek\"><xs:complexType><xs:sequence>"
            + "<xs:element name=\"Rok\" type=\"xs:int\"/></xs:sequence></xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element></xs:schema>";

        private static ITaxDeclaration Declaration(String year, String schemaUri = null)
        {
            if (schemaUri == null)
            {
                // The GUID file name keeps tests that run side by side from overwriting each
                // other's schema.
                String path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xsd");
                File.WriteAllText(path, Schema);
                // AbsoluteUri turns the local path into a file URI, the form schemaLocation
                // expects.
                schemaUri = new Uri(path).AbsoluteUri;
            }
            return Declarations.Create(Declarations.Xml("<Rok>" + year + "</Rok>", "",
                " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://example.test/d " + schemaUri + "\""));
        }

        private static XmlDocument SignedDocument(ITaxDeclaration declaration)
        {
            // Whitespace must be preserved, or the reloaded XML would no longer match the digests
            // and the signature check would fail.
            XmlDocument signed = new XmlDocument { PreserveWhitespace = true };
            signed.Load(new MemoryStream(declaration.SignedDocument));
            return signed;
        }

        [Fact]
        public void VerifiesAgainstTheSchemaItNames()
        {
            IResult good = TaxDeclarationsService.VerifyDeclaration(Declaration("2025"));
            IResult bad = TaxDeclarationsService.VerifyDeclaration(Declaration("abc"));

            Assert.True(good.Success);
            Assert.Empty(good.Messages);
            Assert.True(bad.Error);
            // The first schema message quotes the offending value.
            Assert.Contains("abc", bad.Messages[0]);
        }

        [Fact]
        public void UnreachableSchemaGivesOnlyTheInfo()
        {
            // The year is invalid, but the schema cannot be reached, so validation is skipped and
            // the call still succeeds; the info message naming the location is its only message.
            IResult result = TaxDeclarationsService.VerifyDeclaration(Declaration("abc", "http://schemas.example.invalid/d.xsd"), out String info);

            Assert.True(result.Success);
            Assert.Contains("http://schemas.example.invalid/d.xsd", info);
            Assert.Equal(new[] { info }, result.Messages);
        }

        [Fact]
        public void SignsAValidDeclarationWithTheCertificate()
        {
            X509Certificate2 certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.pfx"), "secret");
            ITaxDeclaration declaration = Declaration("2025"), invalid = Declaration("abc");

            Assert.True(TaxDeclarationsService.SignDeclaration(declaration, new SigningCertificate(certificate)).Success);
            // Signing validates first, so the invalid declaration is refused and, as asserted
            // below, keeps a null SignedDocument.
            Assert.True(TaxDeclarationsService.SignDeclaration(invalid, new SigningCertificate(certificate)).Error);

            XmlDocument signed = SignedDocument(declaration);
            SignedXml signature = new SignedXml(signed);
            signature.LoadXml((XmlElement)signed.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            // With true as the second argument, only the signature is checked, not the
            // certificate's chain of trust.
            Assert.True(signature.CheckSignature(certificate, true));
            Assert.Null(invalid.SignedDocument);
        }

        [Fact]
        public void SignsWithAuthorizationData()
        {
            ITaxDeclaration declaration = Declaration("2025");
            AuthorizationData data = new AuthorizationData { NIP = "5260001246", FirstName = "Jan", FamilyName = "Kowalski", DateOfBirth = new DateTime(1980, 5, 17), Amount = 1234.56m };

            Assert.True(TaxDeclarationsService.SignDeclaration(declaration, data).Success);

            // The authorization data is embedded as a DaneAutoryzujace child of the root element.
            XmlElement authorization = SignedDocument(declaration).DocumentElement["DaneAutoryzujace"];
            Assert.Equal("5260001246", authorization["NIP"].InnerText);
            Assert.Equal("Kowalski", authorization["Nazwisko"].InnerText);
            // The date is written as year-month-day, and the amount is written with a point as the
            // decimal separator.
            Assert.Equal("1980-05-17", authorization["DataUrodzenia"].InnerText);
            Assert.Equal("1234.56", authorization["Kwota"].InnerText);
        }
    }
}
