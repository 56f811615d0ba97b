/*
 * Tests sending signed tax declarations to the government gate and then asking for the official
 * acknowledgment of receipt (UPO). The Signed helper gives each test a declaration whose
 * SignedDocument is already filled. GovernmentGateDeclarationSender.Send marks a declaration as
 * sent and records its reference number, date and gate. The acknowledgment calls then look it up
 * by that reference number, so a send must come before any acknowledgment request. The service's
 * own send depends on the static LicenceRequired event, which the tests attach and detach around
 * the calls that need it.
 */
using Sage.PL.DocumentsSystem;
using Sage.PL.ElectronicTaxDeclarations;
using Sage.PL.ElectronicTaxDeclarations.Sender;
using Sage.PL.ElectronicTaxDeclarations.Service;
using Sage.PL.Security;
using Symfonia.Common.Defs;
using System;
using System.Linq;
using System.Text;
using Xunit;

namespace Tests
{
    public class SenderTests
    {
        /// <summary>
        /// Builds a VAT-7 declaration and stores the UTF-8 bytes of content as its signed document,
        /// so callers treat it as signed; passing unbalanced XML yields a malformed one.
        /// </summary>
        private static ITaxDeclaration Signed(String content = "<Deklaracja/>")
        {
            ITaxDeclaration declaration = Declarations.Create(Declarations.Xml("<KodFormularza>VAT-7</KodFormularza>"));
            declaration.SignedDocument = Encoding.UTF8.GetBytes(content);
            return declaration;
        }

        [Fact]
        public void SendingNeedsALicence()
        {
            ITaxDeclaration declaration = Signed();
            // Even with this handler answering a HostLicence, the send below is still expected to
            // report an error.
            ReturnEventHandler<ILicenceableModule> licence = (sender, e) => new HostLicence();

            // With no LicenceRequired handler attached, sending through the service fails.
            Assert.True(TaxDeclarationsService.SendDeclaration(declaration).Error);
            TaxDeclarationsService.LicenceRequired += licence;
            try
            {
                Assert.True(TaxDeclarationsService.SendDeclaration(declaration, GateType.Test).Error);
            }
            finally
            {
                // The event is static, so the handler is removed in finally; otherwise it would
                // stay attached for later tests even after a failed assertion.
                TaxDeclarationsService.LicenceRequired -= licence;
            }
            // Neither rejected send may mark the declaration as sent or give it a reference
            // number.
            Assert.False(declaration.IsSent);
            Assert.Null(declaration.ReferenceNumber);
        }

        [Fact]
        public void SentDeclarationIsConfirmedByItsUpo()
        {
            ITaxDeclaration declaration = Signed();

            // The gate sender succeeds here without any licence handler, and its Value echoes the
            // gate that was used.
            InfoResult<GateType> sent = GovernmentGateDeclarationSender.Send(declaration, GateType.Test);

            Assert.True(sent.Success);
            Assert.Equal(GateType.Test, sent.Value);
            Assert.True(declaration.IsSent);
            Assert.NotNull(declaration.ReferenceNumber);
            Assert.NotNull(declaration.SentDate);
            Assert.Equal(GateType.Test, declaration.GateType);

            // The acknowledgment is found by the reference number set during sending; the UPO text
            // contains that number and ErrorCode becomes 200.
            Assert.True(TaxDeclarationsService.RequestOfficialAcknowledgmentOfDeclarationReceipt(declaration).Success);
            Assert.True(declaration.IsConfirmed);
            Assert.Contains(declaration.ReferenceNumber, declaration.Upo);
            Assert.Equal(200, declaration.ErrorCode);
        }

        [Fact]
        public void UnsignedOrMalformedDeclarationIsNotSent()
        {
            ITaxDeclaration unsigned = Signed(), malformed = Signed("<Deklaracja>");
            unsigned.SignedDocument = null;

            Assert.True(GovernmentGateDeclarationSender.Send(unsigned, GateType.Production).Error);
            Assert.True(GovernmentGateDeclarationSender.Send(malformed, GateType.Production).Error);
            Assert.False(unsigned.IsSent || malformed.IsSent);
            // Only the malformed document gets an error code from the gate, at 400 or above; the
            // unsigned one is rejected with no code asserted.
            Assert.True(malformed.ErrorCode >= 400);
        }

        [Fact]
        public void UpoOfAnUnsentOrUnknownDeclarationIsAnError()
        {
            ITaxDeclaration unsent = Signed(), unknown = Signed();
            // The reference number is made up and IsSent stays false, so the gate has never seen
            // this declaration.
            unknown.ReferenceNumber = "nieznany";

            Assert.True(TaxDeclarationsService.RequestOfficialAcknowledgmentOfDeclarationReceipt(unsent).Error);
            Assert.True(TaxDeclarationsService.RequestOfficialAcknowledgmentOfDeclarationReceipt(unknown).Error);
            Assert.False(unsent.IsConfirmed || unknown.IsConfirmed);
        }

        [Fact]
        public void BatchAsksOnlySentAndUnconfirmedDeclarations()
        {
            ITaxDeclaration sent = Signed(), unsent = Signed(), unknown = Signed(), confirmed = Signed();
            GovernmentGateDeclarationSender.Send(sent, GateType.Production);
            // These two are faked as sent under a reference number the gate never issued;
            // confirmed is also already confirmed.
            unknown.IsSent = confirmed.IsSent = confirmed.IsConfirmed = true;
            unknown.ReferenceNumber = confirmed.ReferenceNumber = "nieznany";
            InfoResultDeclaration[] items = new[] { sent, unsent, unknown, confirmed }.Select(d => new InfoResultDeclaration(d)).ToArray();

            // Only sent and unknown are queried: unsent is skipped because it was never sent, and
            // confirmed because it already has its UPO.
            IResult result = TaxDeclarationsService.RequestOfficialAcknowledgmentOfReceiptForSendAndNotConfirmed(items);

            // The overall result fails because one item failed, and its messages are exactly those
            // of that failing item.
            Assert.True(result.Error);
            Assert.Equal(items[2].Messages, result.Messages);
            Assert.True(sent.IsConfirmed);
            Assert.True(items[0].Success);
            Assert.NotNull(items[0].Info);
            Assert.True(items[2].Error);
            // Skipped declarations collect no messages at all.
            Assert.Empty(items[1].Messages.Concat(items[3].Messages));
        }
    }
}
