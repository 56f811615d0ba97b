/*
 * Drives ConversionTaxDeclarationWizard without showing it. Each test sets the source folder on
 * the first step's control, runs each step's Notification as the Next button would, then calls
 * Perform and reads counts and per-declaration lines from the report control left in PerformStep.
 * Folder builds the input: declaration files plus an index listing them. The tests check that good
 * entries are imported, that a duplicate name or a missing file fails only its own entry, and that
 * opening the wizard through the service needs the migration right.
 */
using Sage.PL.DocumentsSystem;
using Sage.PL.ElectronicTaxDeclarations;
using Sage.PL.ElectronicTaxDeclarations.Documents;
using Sage.PL.ElectronicTaxDeclarations.Documents.UI.Controls;
using Sage.PL.ElectronicTaxDeclarations.Service;
using Symfonia.Common.Defs;
using Symfonia.Common.StructTree.Struct;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    public class ConversionTaxDeclarationWizardTests
    {
        [Fact]
        public void ImportsTheTickedDeclarationsAndReports()
        {
            String vat = "VAT " + Guid.NewGuid(), pit = "PIT " + Guid.NewGuid();
            // Four index entries in this order: the VAT declaration in module " fk " with its
            // sending details, the PIT in module KD, the same VAT name again in module FK, and
            // "brak", whose file is never written.
            String folder = Folder(vat, pit, "<Deklaracja Nazwa=\"{0}\" Modul=\" fk \" Plik=\"vat.xml\" CelZlozenia=\"1\" Poprawna=\"true\" Bramka=\"1\""
                + " DataWyslania=\"2026-01-20T10:00:00\" NumerReferencyjny=\"ab12\" KodStatusu=\"200\" Upo=\"vat.upo.xml\"/>"
                + "<Deklaracja Nazwa=\"{1}\" Modul=\"KD\" Plik=\"pit.xml\"/><Deklaracja Nazwa=\"{0}\" Modul=\"FK\" Plik=\"vat.xml\"/>"
                + "<Deklaracja Nazwa=\"brak\" Plik=\"brak.xml\"/>");

            ConversionTaxDeclarationWizard wizard = new ConversionTaxDeclarationWizard();
            ((WizConversionSource)wizard.Steps[0].Control).FolderPath = folder;
            Assert.True(wizard.Steps[0].Notification());
            // After the source step, all four entries are expected to be listed and ticked,
            // including the one whose file is missing.
            Assert.Equal(4, ((WizConversionList)wizard.Steps[1].Control).DeclarationCheckedCount());
            Assert.True(wizard.Steps[1].Notification());
            wizard.Perform();

            WizConversionReport report = (WizConversionReport)wizard.PerformStep;
            // Four entries are attempted: the first VAT and the PIT are imported, while the
            // repeated VAT and "brak" fail, giving 4, 2, 2.
            Assert.Equal(new[] { 4, 2, 2 }, new[] { report.ImportedNo, report.ImportedOKNo, report.ImportedErrorNo });
            String[] lines = report.ReportDetail.Split('\n');
            Assert.Equal(vat + " : Dokument zaimportowany poprawnie.", lines[1]);
            Assert.Equal(pit + " : Dokument zaimportowany poprawnie.", lines[2]);
            // The message expects both " fk " and "FK" to resolve to module FKF, so the second VAT
            // entry is rejected as a duplicate of the first.
            Assert.Equal(vat + " : Błąd - Deklaracja o nazwie '" + vat + "' jest już dodana dla modułu 'FKF'.", lines[3]);
            Assert.StartsWith("brak : Błąd - ", lines[4]);
            Assert.Equal("Liczba deklaracji niezaimportowanych - błąd: 2", lines[8]);

            // The PIT declaration, listed under module KD, is expected to be stored under module
            // KDF.
            TaxDeclarationWizardService.CheckDeclarationExists(pit, "KDF", out Boolean exists, out _);
            Assert.True(exists);
        }

        [Fact]
        public void APitDeclarationWithoutItsUserElementFailsAloneAndTheRestIsImported()
        {
            String vat = "VAT " + Guid.NewGuid(), pit = "PIT " + Guid.NewGuid();
            String folder = Folder(vat, pit, "<Deklaracja Nazwa=\"{1}\" Modul=\"KD\" Plik=\"pit.xml\"/><Deklaracja Nazwa=\"{0}\" Modul=\"FK\" Plik=\"vat.xml\"/>");
            // Removes the Users element whose shortcut is the EDE prefix plus "0", so that
            // importing the KD declaration fails. The finally block puts it back, so later tests,
            // which do not run in parallel, see the dictionary unchanged.
            Dictionary<String, IElement> users = FElementKind.Kinds[KDFConstant.ElementKindUzytkownicyGuid].Elements;
            String shortcut = KDFConstant.ElementsUzytkkownicyPrzedrostekEDEGuid + "0";
            IElement everyone = users[shortcut];
            users.Remove(shortcut);

            ConversionTaxDeclarationWizard wizard = new ConversionTaxDeclarationWizard();
            try
            {
                ((WizConversionSource)wizard.Steps[0].Control).FolderPath = folder;
                Assert.True(wizard.Steps[0].Notification());
                Assert.True(wizard.Steps[1].Notification());
                wizard.Perform();
            }
            finally
            {
                users.Add(shortcut, everyone);
            }

            WizConversionReport report = (WizConversionReport)wizard.PerformStep;
            // Only the PIT entry fails; the VAT entry after it is still imported, so one failure
            // does not stop the batch. The PIT declaration is also not saved.
            Assert.Equal(new[] { 2, 1, 1 }, new[] { report.ImportedNo, report.ImportedOKNo, report.ImportedErrorNo });
            String[] lines = report.ReportDetail.Split('\n');
            Assert.Equal(pit + " : Błąd - Błąd dodania elementu do słownikaUżytkownicy", lines[1]);
            Assert.Equal(vat + " : Dokument zaimportowany poprawnie.", lines[2]);
            TaxDeclarationWizardService.CheckDeclarationExists(pit, "KDF", out Boolean exists, out _);
            Assert.False(exists);
        }

        /// <summary>A new folder with a VAT-7 (vat.xml, its UPO vat.upo.xml) and a PIT-4R (pit.xml) declaration, and
        /// an index of the given entries, where {0} and {1} stand for the names vat and pit.</summary>
        private static String Folder(String vat, String pit, String entries)
        {
            // Each call gets a new folder under the temp path, named by a Guid. String.Format
            // fills {0} and {1} with the names vat and pit, so entries may contain no other
            // braces.
            String folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "vat.xml"), Declarations.Xml("<KodFormularza>VAT-7</KodFormularza>"));
            File.WriteAllText(Path.Combine(folder, "pit.xml"), Declarations.Xml("<KodFormularza>PIT-4R</KodFormularza>"));
            File.WriteAllText(Path.Combine(folder, "vat.upo.xml"), "<Potwierdzenie/>");
            File.WriteAllText(Path.Combine(folder, FolderDeclaration.IndexFileName), String.Format("<Deklaracje>" + entries + "</Deklaracje>", vat, pit));
            return folder;
        }

        [Fact]
        public void WizardNeedsTheMigrationRight()
        {
            // The test expects the service to refuse because the current user lacks
            // EDX_Permission_Deployment, with the first message naming that right. The other tests
            // construct the wizard directly, which skips this check.
            IResult result = TaxDeclarationWizardService.ConversionTaxDeclarationWizard();

            Assert.True(result.Error);
            Assert.Contains(PermissionData.EDX_Permission_Deployment, result.Messages[0]);
        }
    }
}
