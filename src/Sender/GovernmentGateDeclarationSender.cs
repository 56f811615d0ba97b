using GovernmentGate;
using Sage.PL.DocumentsSystem;
using Sage.PL.Security;
using Symfonia.Common.Defs;
using System;
using System.Collections.Generic;

namespace Sage.PL.ElectronicTaxDeclarations.Sender
{
    public static class GovernmentGateDeclarationSender
    {
        public static GateType Gate { get; set; } = GateType.Production;

        /// <summary>
        /// Asked for the licensed module before every sending.
        /// </summary>
        public static event ReturnEventHandler<ILicenceableModule> LicenceRequired;

        /// <summary>
        /// Sends the declaration only when the module's licence, given by LicenceRequired, is valid.
        /// </summary>
        public static InfoResult<GateType> SendDeclaration(IElectronicTaxDeclaration declaration, GateType gateType)
        {
            InfoResult<GateType> result = new InfoResult<GateType>("GovernmentGateDeclarationSender.SendDeclaration");

            try
            {
                ReturnEventHandler<ILicenceableModule> licenceRequired = LicenceRequired;
                ILicenceableModule module = licenceRequired == null ? null : licenceRequired(null, EventArgs.Empty);
                if (module == null)
                {
                    result.Add(new Exception("Brak licencji na moduł e-Deklaracji."));
                    return result;
                }

                if (result.Check(module.CheckLicence()).Error)
                    return result;

                return Send(declaration, gateType);
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }

        /// <summary>
        /// Hands the signed document to the gate and keeps its answer in the declaration.
        /// </summary>
        internal static InfoResult<GateType> Send(IElectronicTaxDeclaration declaration, GateType gateType)
        {
            InfoResult<GateType> result = new InfoResult<GateType>("GovernmentGateDeclarationSender.Send");

            try
            {
                if (declaration.SignedDocument == null)
                {
                    result.Add(new Exception("Deklaracja nie została podpisana."));
                    return result;
                }

                String referenceNumber, statusText;
                Int32 status;
                GateService.For(gateType).SendDocument(declaration.SignedDocument, out referenceNumber, out status, out statusText);

                declaration.ReferenceNumber = referenceNumber;
                declaration.IsSent = !String.IsNullOrEmpty(referenceNumber);
                declaration.SentDate = DateTime.Now;
                declaration.GateType = gateType;
                declaration.ErrorCode = status;
                declaration.ErrorDescription = statusText;

                result.Value = gateType;
                result.Info = statusText;
                if (!declaration.IsSent)
                    result.Add(new Exception(statusText));
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }

        /// <summary>
        /// Asks the gate the declaration was sent to for its UPO; status 200 confirms the declaration.
        /// </summary>
        public static InfoResult RequestOfficialAcknowledgmentOfReceipt(IElectronicTaxDeclaration declaration)
        {
            InfoResult result = new InfoResult("GovernmentGateDeclarationSender.RequestOfficialAcknowledgmentOfReceipt");

            try
            {
                if (String.IsNullOrEmpty(declaration.ReferenceNumber))
                {
                    result.Add(new Exception("Deklaracja nie została wysłana."));
                    return result;
                }

                String upo, statusText;
                Int32 status;
                GateService.For(declaration.GateType).RequestUPO(declaration.ReferenceNumber, out upo, out status, out statusText);

                if (status == 200)
                {
                    declaration.Upo = upo;
                    declaration.IsConfirmed = true;
                }
                declaration.ErrorCode = status;
                declaration.ErrorDescription = statusText;

                result.Info = statusText;
                if (status >= 400)
                    result.Add(new Exception(statusText));
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }

        /// <summary>
        /// Asks the UPO of each sent and not confirmed declaration; each item gets its own outcome.
        /// </summary>
        public static IResult RequestOfficialAcknowledgmentOfReceiptForSendAndNotConfirmed(IEnumerable<InfoResultDeclaration> declarations)
        {
            CResult result = new CResult("GovernmentGateDeclarationSender.RequestOfficialAcknowledgmentOfReceiptForSendAndNotConfirmed");

            try
            {
                foreach (InfoResultDeclaration item in declarations)
                {
                    if (!item.Declaration.IsSent || item.Declaration.IsConfirmed)
                        continue;

                    InfoResult upoResult = RequestOfficialAcknowledgmentOfReceipt(item.Declaration);
                    item.Add(upoResult);
                    item.Info = upoResult.Info;
                    if (upoResult.Error)
                        result.Add(upoResult);
                }
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }
    }
}
