// The host's part around the module: grants the right, attaches the licence and makes declarations
// from files through the registered tax declaration provider.
using Sage.PL.Documents;
using Sage.PL.Documents.Services;
using Sage.PL.DocumentsSystem;
using Sage.PL.ElectronicTaxDeclarations;
using Sage.PL.ElectronicTaxDeclarations.Sender;
using Sage.PL.ElectronicTaxDeclarations.Service;
using Sage.PL.Security;
using Sage.PL.Security.Signatures;
using Sage.PL.Tools;
using Symfonia.Common.Defs;
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using TaxDecl = Sage.PL.DocumentsSystem.DocumentsHierarchy.Types.Own.Declarations.Tax;

public static class Program
{
    [STAThread]
    public static Int32 Main(String[] args)
    {
        SecurityManager.GrantedRights.Add(PermissionData.EDX_Permission_Deployment);
        TaxDeclarationsService.LicenceRequired += (sender, e) => new HostLicence();

        switch (args.Length > 0 ? args[0] : "")
        {
            case "wizard":
                return Print("wizard", TaxDeclarationWizardService.ConversionTaxDeclarationWizard());
            case "parse":
                Parse(args[1]);
                return 0;
            case "verify":
                return Print("verify", TaxDeclarationsService.VerifyDeclaration(Load(args[1])));
            case "sign":
            case "authorize":
            case "send":
                ITaxDeclaration declaration = Load(args[1]);
                IResult signed = args[0] == "authorize"
                    ? TaxDeclarationsService.SignDeclaration(declaration, new AuthorizationData { NIP = args[2], FirstName = args[3], FamilyName = args[4],
                        DateOfBirth = DateTime.Parse(args[5], CultureInfo.InvariantCulture), Amount = Decimal.Parse(args[6], CultureInfo.InvariantCulture) })
                    : TaxDeclarationsService.SignDeclaration(declaration, new SigningCertificate(new X509Certificate2(args[2], args[3], X509KeyStorageFlags.Exportable)));
                if (Print("sign", signed) != 0 || args[0] != "send")
                {
                    if (signed.Success)
                        File.WriteAllBytes(args[args.Length - 1], declaration.SignedDocument);
                    return signed.Success ? 0 : 1;
                }
                InfoResult<GateType> sent = args.Length > 4 && args[4] == "test"
                    ? TaxDeclarationsService.SendDeclaration(declaration, GateType.Test)
                    : TaxDeclarationsService.SendDeclaration(declaration);
                Print("send", sent);
                InfoResultDeclaration item = new InfoResultDeclaration(declaration);
                Print("UPO", TaxDeclarationsService.RequestOfficialAcknowledgmentOfReceiptForSendAndNotConfirmed(new[] { item }));
                Console.WriteLine("ReferenceNumber: {0}, IsSent: {1}, IsConfirmed: {2}\nUpo: {3}", declaration.ReferenceNumber, declaration.IsSent, declaration.IsConfirmed, declaration.Upo);
                return sent.Success ? 0 : 1;
        }
        Console.WriteLine("Example.exe wizard | parse FILE | verify FILE | sign FILE PFX PASSWORD OUT\n" +
            "  | authorize FILE NIP FIRSTNAME FAMILYNAME BIRTHDATE AMOUNT OUT | send FILE PFX PASSWORD [test]");
        return 2;
    }

    private static Int32 Print(String what, IResult result)
    {
        Console.WriteLine("{0}: {1}{2}", what, result.Error ? "błąd" : "OK", result is InfoResult info && info.Info != null ? " (" + info.Info + ")" : "");
        foreach (String message in result.Messages)
            Console.WriteLine("  " + message);
        return result.Error ? 1 : 0;
    }

    private static ITaxDeclaration Load(String file)
    {
        IDocumentsType type = null;
        FDocumentsTypes.GetDocumentsType(new CIdentifier(TaxDecl.Guid), ref type);
        using (XmlReader reader = XmlReader.Create(file))
            return (ITaxDeclaration)type.DocumentProvider.CreateDocument(reader);
    }

    private static void Parse(String file)
    {
        XmlDocument xml = new XmlDocument();
        xml.Load(file);
        String formCode, taxOfficeCode, forDateDescription;
        Int16 formVariant, month, quarter;
        FormSubmittingPurpose purpose;
        DateTime? fromDate, toDate;
        Int32 year;
        ITaxPayer taxPayer, taxRemitter;
        EtdXmlParser.GetTaxDeclarationData(xml, out formCode, out formVariant, out purpose, out taxOfficeCode, out fromDate, out toDate,
            out year, out month, out quarter, out forDateDescription, out taxPayer, out taxRemitter);
        Console.WriteLine("KodFormularza: {0}\nWariant: {1}\nCelZlozenia: {2}\nKodUrzedu: {3}\nRok: {4}, Miesiac: {5}, Kwartal: {6}\nOkres: {7}\nOd: {8:yyyy-MM-dd}\nDo: {9:yyyy-MM-dd}",
            formCode, formVariant, purpose, taxOfficeCode, year, month, quarter, forDateDescription, fromDate, toDate);
        foreach (ITaxPayer entity in new[] { taxPayer, taxRemitter })
        {
            NaturalPerson person = entity as NaturalPerson;
            LegalEntity legal = entity as LegalEntity;
            if (person != null)
                Console.WriteLine("{0}: osoba fizyczna {1} {2}, NIP {3}, PESEL {4}, ur. {5:yyyy-MM-dd}", person.Role, person.FirstName, person.FamilyName, person.NIP, person.PESEL, person.DateOfBirth);
            else if (legal != null)
                Console.WriteLine("{0}: {1}, NIP {2}, REGON {3}", legal.Role, legal.FullName, legal.NIP, legal.REGON);
        }
    }
}
