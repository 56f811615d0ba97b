/*
 * Verifies, signs, sends and confirms electronic tax declarations; sending, the default gate,
 * receipt requests and the licence event are passed straight to GovernmentGateDeclarationSender.
 * VerifyDeclaration validates the original XML against the schemas it references, fetched through
 * a resolver that records what it could not obtain. When any schema is missing, the outcome is
 * only an informational message, not an error. Both SignDeclaration overloads call
 * VerifyDeclaration first and store the signed bytes only when neither verification nor signing
 * reported an error.
 */
using Sage.PL.DocumentsSystem;
using Sage.PL.ElectronicTaxDeclarations.Sender;
using Sage.PL.Security;
using Sage.PL.Security.Signatures;
using Sage.PL.Tools;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace Sage.PL.ElectronicTaxDeclarations.Service
{
    public static class TaxDeclarationsService
    {
        /// <summary>
        /// This shared static gate is also used by SendDeclaration when no gate is given.
        /// </summary>
        public static GateType Gate
        {
            get { return GovernmentGateDeclarationSender.Gate; }
            set { GovernmentGateDeclarationSender.Gate = value; }
        }

        public static IResult VerifyDeclaration(IElectronicTaxDeclaration declaration)
        {
            return VerifyDeclaration(declaration, out var _);
        }

        public static IResult VerifyDeclaration(IElectronicTaxDeclaration declaration, out string incompleteVerificationInfo)
        {
            CResult result = new CResult("TaxDeclarationsService.VerifyDeclaration");
            incompleteVerificationInfo = null;
            try
            {
                List<Exception> exceptions = new List<Exception>();
                List<Exception> networkErrors = new List<Exception>();
                // The outer resolver records URIs it could not resolve, and the inner resolver
                // collects network errors into networkErrors.
                CrdXmlResolver resolver = new CrdXmlResolver(new NetworkAccessXmlUrlResolver(networkErrors));
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ValidationType = ValidationType.Schema;
                // Schemas are taken from inline schema elements and from schema location
                // attributes in the document itself.
                settings.ValidationFlags = XmlSchemaValidationFlags.ProcessInlineSchema |
                                           XmlSchemaValidationFlags.ProcessSchemaLocation;
                settings.XmlResolver = resolver;
                // Validation problems are collected rather than thrown, so reading continues past
                // the first one.
                settings.ValidationEventHandler += (sender, args) => { exceptions.Add(args.Exception); };

                using (MemoryStream stream = new MemoryStream())
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(declaration.OriginalDocument);
                    // With PreserveWhitespace on, Save writes the document without adding
                    // indentation.
                    doc.PreserveWhitespace = true;
                    doc.Save(stream);
                    // Rewinding lets the validating reader start at the beginning of the saved
                    // copy.
                    stream.Seek(0, SeekOrigin.Begin);

                    using (XmlReader reader = XmlReader.Create(stream, settings))
                    {
                        try
                        {
                            // Reading to the end is what runs validation, so the loop body is
                            // empty.
                            while (reader.Read())
                            {
                            }
                        }
                        catch (Exception e)
                        {
                            // Errors that stop reading, such as malformed XML, are collected
                            // alongside the validation errors.
                            exceptions.Add(e);
                        }
                    }
                }

                // Incomplete schemas take precedence: the collected validation errors are dropped
                // and only info is added. For example, one unresolved URI with three validation
                // errors yields a result with no error.
                if (resolver.UnresolvedUris.Count != 0 || networkErrors.Count != 0)
                {
                    incompleteVerificationInfo = GetIncompleteVerificationInfo(resolver.UnresolvedUris, networkErrors);
                    result.AddInfo(incompleteVerificationInfo);
                }
                else if (exceptions.Count != 0)
                {
                    foreach (Exception exception in exceptions)
                    {
                        result.Add(exception);
                    }
                }
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }

        /// <summary>
        /// Builds a fixed explanation followed by one line per unresolved URI and one line per
        /// network error message.
        /// </summary>
        internal static string GetIncompleteVerificationInfo(IEnumerable<Uri> unresolvedUris,
            IEnumerable<Exception> networkErrors)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Nie udało się pobrać schematów deklaracji z serwera Ministerstwa Finansów " +
                      "(serwery MF mogą odrzucać połączenia spoza Polski). " +
                      "Deklaracja nie została sprawdzona ze schematem przed podpisem - zweryfikuje ją bramka MF.");

            foreach (Uri uri in unresolvedUris)
            {
                sb.AppendLine().Append(uri);
            }

            foreach (Exception exception in networkErrors)
            {
                sb.AppendLine().Append(exception.Message);
            }

            return sb.ToString();
        }

        public static InfoResult<GateType> SendDeclaration(IElectronicTaxDeclaration declaration)
        {
            return SendDeclaration(declaration, Gate);
        }

        public static InfoResult<GateType> SendDeclaration(IElectronicTaxDeclaration declaration, GateType gateType)
        {
            return GovernmentGateDeclarationSender.SendDeclaration(declaration, gateType);
        }

        public static IResult SignDeclaration(IElectronicTaxDeclaration declaration, ISigningCertificate certificate)
        {
            CResult result = new CResult("TaxDeclarationsService.SignDeclaration");

            try
            {
                byte[] resultSign;

                XmlDocument docXml = new XmlDocument();
                // The document is loaded before verification, so unreadable XML throws here and is
                // returned as an error.
                docXml.Load(declaration.OriginalDocument);

                // Only an error stops signing; the info about missing schemas lets signing go on.
                if(result.Check(VerifyDeclaration(declaration)).Error)
                    return result;

                if (result.Check(DocumentCertificateSigner.SignDocument(docXml, certificate, out resultSign)).Error)
                    return result;

                // SignedDocument changes only after both verification and signing have succeeded.
                declaration.SignedDocument = resultSign;

            }
            catch (Exception exc)
            {
                result.Add(exc);
            }
            
            return result;
        }

        /// <summary>
        /// Follows the same order as the certificate overload, passing authorization data to the
        /// signer instead.
        /// </summary>
        public static IResult SignDeclaration(IElectronicTaxDeclaration declaration, IAuthorizationData data)
        {
            CResult result = new CResult("TaxDeclarationsService.SignDeclaration");

            try
            {
                byte[] resultSign;

                XmlDocument docXml = new XmlDocument();
                docXml.Load(declaration.OriginalDocument);

                if (result.Check(VerifyDeclaration(declaration)).Error)
                    return result;

                if (result.Check(DocumentCertificateSigner.SignDocument(docXml, data, out resultSign)).Error)
                    return result;

                declaration.SignedDocument = resultSign;

            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }

        public static InfoResult RequestOfficialAcknowledgmentOfDeclarationReceipt(IElectronicTaxDeclaration declaration)
        {
            return GovernmentGateDeclarationSender.RequestOfficialAcknowledgmentOfReceipt(declaration);
        }

        public static IResult RequestOfficialAcknowledgmentOfReceiptForSendAndNotConfirmed(IEnumerable<InfoResultDeclaration> declarations)
        {
            return GovernmentGateDeclarationSender.RequestOfficialAcknowledgmentOfReceiptForSendAndNotConfirmed(declarations);
        }

        /// <summary>
        /// Adding stores the handler in _licence and subscribes it to the sender; removing
        /// unsubscribes the given handler and clears _licence, whichever handler it held.
        /// </summary>
        public static event ReturnEventHandler<ILicenceableModule> LicenceRequired
        {
            add
            {
                _licence = value;
                GovernmentGateDeclarationSender.LicenceRequired += _licence;
            }
            remove
            {
                GovernmentGateDeclarationSender.LicenceRequired -= value;
                _licence = null;
            }
        }

        /// <summary>
        /// Holds only the most recently added handler.
        /// </summary>
        private static ReturnEventHandler<ILicenceableModule> _licence;
    }
}
