/*
 * Migrates electronic tax declarations chosen from a folder into the document repository through a
 * three-step wizard. The source step's callback hands the folder path to the list control, the
 * list step's callback requires at least one checked declaration, and a closing text step comes
 * before Perform. Perform passes the checked declarations to _AddDeclarations, which converts each
 * one into a tax-declaration document, saves it in its own transaction, and writes counters and a
 * text report onto the report control set as PerformStep. A failure in one declaration is recorded
 * in that report; only errors outside the per-declaration handling reach Perform and are shown as
 * an error message.
 */
using Sage.PL.ElectronicTaxDeclarations.Documents;
using Sage.PL.ElectronicTaxDeclarations.Documents.UI.Controls;
using Sage.PL.UI;
using Symfonia.Common.Defs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using OwnDeclarations = Sage.PL.DocumentsSystem.DocumentsHierarchy.Types.Own.Declarations;
using DocumentsSystem = Sage.PL.DocumentsSystem;
using ElectronicTaxDeclarations = Sage.PL.ElectronicTaxDeclarations;
using Symfonia.Common.DAL;
using Symfonia.Common.StructTree.Struct;
using DBDocuments = Sage.PL.Documents.Services;

namespace Sage.PL.ElectronicTaxDeclarations.Service
{
    public class ConversionTaxDeclarationWizard : CWizard
    {
        #region Pola prywatne

        private WizConversionSource _crtWizConversionSource;
        private WizConversionList _crtWizConversionList;
        private WizConversionReport _crtWizConversionReport;

        /// <summary>
        /// Step keys passed to ChangeStepsActivity, together with isConversionCreated, each time
        /// the source step's callback runs; the constructor leaves this list empty.
        /// </summary>
        private List<int> _conversionCreatorSteps;

        /// <summary>
        /// Set to true in the constructor and read only as the activity flag handed to
        /// ChangeStepsActivity.
        /// </summary>
        private bool isConversionCreated;

        #endregion

        #region Konstruktor

        public ConversionTaxDeclarationWizard()
        {
            isConversionCreated = true;

            _crtWizConversionSource = new WizConversionSource();
            _crtWizConversionList = new WizConversionList();
            _crtWizConversionReport = new WizConversionReport();

            _conversionCreatorSteps = new List<int>();

            // Keys 0x00, 0x01 and 0x02 fix the step order, and each custom step pairs its control
            // with the callback that checks it.
            Steps.Add(0x00, new CustomWizardStep<WizConversionSource>("Lokalizacja e-Deklaracji", _crtWizConversionSource, _NotifyConversionSource));
            Steps.Add(0x01, new CustomWizardStep<WizConversionList>("Lista e-Deklaracji", _crtWizConversionList, _NotifyConversionList));
            this.Steps.Add(0x02, new TextWizardStep("Zakończenie", "Kliknij Zakończ aby przeprowadzić konwersję wybranych deklaracji podatkowych do Repozytorium Dokumentów."));

            // The report control serves as the perform step; _AddDeclarations fills its counters
            // and ReportDetail.
            PerformStep = _crtWizConversionReport;
            Title = "Migracja e-deklaracji podatkowych";
            Description = "Migracja e-deklaracji podatkowych";
        }

        #endregion

        #region Metody prywatne

        /// <summary>
        ///  Notyfikacja zakończenia kroku Lokalizacja danych konwersji.
        /// </summary>
        /// <returns>
        ///  true - jeżeli udało się przeprowadzić wyszukanie deklaracji, false - w przeciwnym razie.
        /// </returns>
        private Boolean _NotifyConversionSource()
        {
            // The list control is loaded from FolderPath only when the source control accepts its
            // input, so a failed search leaves the list as it was.
            Boolean result = _crtWizConversionSource.AfterWizardNextClicked();

            if (result)
            {
                _crtWizConversionList.SetConversionData(_crtWizConversionSource.FolderPath);
            }

            // Runs whatever the result was, so step activity is updated even when the search
            // failed.
            ChangeStepsActivity(_conversionCreatorSteps, this.isConversionCreated);

            return result;
        }

        /// <summary>
        ///  Notyfikacja rozpoczęcia kroku Lista deklaracji.
        /// </summary>
        /// <returns>
        ///  true - jeżeli udało się rozpocząć krok, false - w przeciwnym razie.
        /// </returns>
        private Boolean _NotifyConversionList()
        {
            // With zero checked declarations the callback shows a warning and returns false; any
            // positive count returns true.
            if (_crtWizConversionList.DeclarationCheckedCount() > 0)
                return true;
            else
            {
                Messenger.ShowWarning("Nie wybrano żadnej deklaracji do konwersji.");
                return false;
            }
        }

        /// <summary>
        ///  Metoda zwraca wynik dodania deklaracji.
        /// </summary>
        /// <param name="declarations">Deklaracje</param>
        /// <returns>Wynik dodania deklaracji</returns>
        private IResult _AddDeclarations(IDeclaration[] declarations)
        {
            // report is the text stored in ReportDetail: a start line, one line per
            // declaration, then the totals.
            String report;
            // Receives each declaration's XML text through GetDeclaration's ref parameter; it is
            // declared outside the loop, so it is not reset between declarations.
            String cont = null;

            CResult result = new CResult("ConversionTaxDeclarationWizard._AddDeclarations");

            try
            {
                report = "";
                report = report + "Rozpoczęcie procesu konwersji.\n";

                // ImportedNo is the total; each declaration that completes the loop body then adds
                // one to either ImportedOKNo or ImportedErrorNo, so 5 declarations with 1 failure
                // add 4 and 1.
                _crtWizConversionReport.ImportedNo = declarations.Length;

                foreach (IDeclaration decl in declarations)
                {
                    CResult result2 = new CResult("ConversionTaxDeclarationWizard._AddDeclarations->Loop");

                    // An exception inside this try marks only this declaration as failed, and the
                    // loop goes on. A failed document type lookup returns result2, leaving
                    // _AddDeclarations at once, so later declarations are skipped and ReportDetail
                    // is not written.
                    try
                    {
                        Sage.PL.Documents.IDocumentsType typeDoc = null;
                        if (result2.Check(DBDocuments.FDocumentsTypes.GetDocumentsType(new CIdentifier(OwnDeclarations.Tax.Guid), ref typeDoc)).Error)
                            return result2;

                        // A missing type or provider is thrown rather than returned, so it fails
                        // only this declaration and is written into the report.
                        if (typeDoc == null)
                            throw new Exception(String.Format("Niezarejestrowany typ dokumentu '{0}'.", OwnDeclarations.Tax.Name));

                        Sage.PL.Documents.IDocumentProvider docProvider = typeDoc.DocumentProvider;
                        if (docProvider == null)
                            throw new Exception(String.Format("Niezarejestrowany dostarczyciel dokumentów dla typu '{0}'.", OwnDeclarations.Tax.Name));

                        DocumentsSystem.ITaxDeclaration doc = null;

                        // A failed read or empty XML text leaves doc null; so does a provider
                        // result that is not an ITaxDeclaration, because of the as cast, and both
                        // cases end in the exception below.
                        if (decl.GetDeclaration(ref cont).Success && !string.IsNullOrEmpty(cont))
                        {
                            // The text is encoded as UTF-8 bytes and parsed through an XmlReader
                            // over a memory stream, which is disposed once the provider has built
                            // the document.
                            using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(cont)))
                            {
                                doc = docProvider.CreateDocument(XmlReader.Create(stream)) as DocumentsSystem.ITaxDeclaration;
                            }
                        }

                        if (doc == null)
                            throw new Exception(String.Format("Zarejestrowany dostarczyciel dokumentów dla typu '{0}' zwrócił obiekt niewłaściwego typu.", DocumentsSystem.DocumentsHierarchy.Types.Own.Declarations.Tax.Name));

                        doc.DocumentNameToModulesRecognition = decl.Name;
                        // Module codes are trimmed and compared case-insensitively by
                        // upper-casing: " fk " becomes "FKF", "kd" becomes "KDF", and anything
                        // else is kept trimmed in its own case. A null or empty module leaves
                        // doc.Module as the provider set it.
                        if (!string.IsNullOrEmpty(decl.Module))
                        {
                            String mod = decl.Module.Trim();
                            if (String.Compare(mod.ToUpper(), "FK") == 0)
                                doc.Module = "FKF";
                            else if (String.Compare(mod.ToUpper(), "KD") == 0)
                                doc.Module = "KDF";
                            else
                                doc.Module = mod;
                        }

                        bool exist = false;
                        IIdentifier iid = null;

                        // The duplicate check uses the name and the already mapped module, so a
                        // file marked "FK" is matched against stored "FKF" declarations. A found
                        // duplicate fails this declaration before anything is saved.
                        TaxDeclarationWizardService.CheckDeclarationExists(decl.Name, doc.Module, out exist, out iid);

                        if (exist)
                            throw new Exception(String.Format("Deklaracja o nazwie '{0}' jest już dodana dla modułu '{1}'.", decl.Name, doc.Module));

                        doc.ErrorCode = decl.StatusCode;
                        doc.ErrorDescription = decl.StatusDescription;
                        doc.SubmittingPurpose = (ElectronicTaxDeclarations.FormSubmittingPurpose)decl.SubmittingPurpose;

                        doc.TaxOfficeCode = decl.TaxOfficeId;

                        // A null Valid leaves IsValid at whatever value the provider gave the
                        // document.
                        if (decl.Valid != null)
                            doc.IsValid = (bool)decl.Valid;

                        doc.IsSigned = decl.Signed;
                        // Signature content, gate details and the UPO are copied only when the
                        // matching flag is set.
                        if (doc.IsSigned)
                            doc.SignedContent = decl.GetSign();

                        doc.IsSent = decl.Sent;
                        if (doc.IsSent)
                        {
                            doc.GateType = (GateType)decl.StatusGate;
                            doc.SentDate = decl.SentTime;
                            doc.ReferenceNumber = decl.ReferenceNumber;
                        }

                        doc.IsConfirmed = decl.Confirmed;
                        if (doc.IsConfirmed)
                            doc.Upo = decl.GetUPO();

                        // The save and, for PIT forms, the security change share one transaction
                        // scope. Complete is reached only when result2 has no error, and any
                        // exception thrown inside leaves the scope without Complete.
                        using (TransScope sc = new TransScope())
                        {
                            if (result2.Check(DBDocuments.FDocuments.SaveDocument(doc)).Error)
                                throw new Exception(String.Format("Błąd zapisania deklaracji o nazwie '{0}' do bazy danych.", decl.Name));

                            // FormCode is checked after SaveDocument but still inside the scope,
                            // so a missing code fails the declaration without Complete.
                            if (String.IsNullOrEmpty(doc.FormCode))
                                throw new Exception(String.Format("Nieprawidłowy format deklaracji o nazwie '{0}'.", decl.Name));

                            // A FormCode shorter than three characters makes Substring throw,
                            // which is caught as a failure of this declaration. Only codes
                            // starting with "PIT" get the extra access rights.
                            if (doc.FormCode.Substring(0, 3) == "PIT")
                            {
                                IElement elementUser0 = null;
                                IElement elementUser = null;
                                IElementKind user;

                                result2.Add(FElementKind.GetElementKindByGuid(DocumentsSystem.KDFConstant.ElementKindUzytkownicyGuid, out user));
                                // The shortcut is the prefix constant followed by "0"; the lookup
                                // result is added to result2, and a missing element fails the
                                // declaration.
                                result2.Add(FElements.GetElementByShortcut(DocumentsSystem.KDFConstant.ElementsUzytkkownicyPrzedrostekEDEGuid + "0", user.Id, false, out elementUser0));

                                if (elementUser0 == null)
                                {
                                    throw new Exception("Błąd dodania elementu do słownika" + user.Name);
                                }

                                Sage.PL.Documents.Document doc2 = doc as Sage.PL.Documents.Document;
                                if (doc2 != null)
                                {
                                    // The second user element is found by the prefix followed by
                                    // the issuer's IntId, so issuer 7 gives the prefix plus "7".
                                    // The document must be a Document for IssuedById to be read.
                                    result2.Add(FElements.GetElementByShortcut(DocumentsSystem.KDFConstant.ElementsUzytkkownicyPrzedrostekEDEGuid + doc2.IssuedById.IntId, user.Id, false, out elementUser));

                                    if (elementUser == null)
                                    {
                                        throw new Exception("Błąd dodania elementu do słownika" + user.Name);
                                    }
                                }
                                else
                                {
                                    throw new Exception("Błąd odczytu dokumentu globalnego.");
                                }

                                // Both user elements are added to the security of this one
                                // document.
                                List<IIdentifier> ElementsIds = new List<IIdentifier> { elementUser0.Id, elementUser.Id };
                                List<IIdentifier> DocumentsIds = new List<IIdentifier> { new CIdentifier(doc.Id.GuidId) };

                                if (result2.Check(DBDocuments.FDocuments.ChangeDocumentsSecurity(DocumentsIds, ElementsIds, DBDocuments.SecurityChangeKind.Add)).Error)
                                    throw new Exception(String.Format("Błąd zapisania deklaracji o nazwie '{0}' do bazy danych.", decl.Name));
                            }

                            // result2 also collects the Add results of the element lookups, so an
                            // error reported there still blocks Complete and fails the
                            // declaration.
                            if (result2.Success)
                                sc.Complete();
                            else
                                throw new Exception(String.Format("Błąd zapisania deklaracji o nazwie '{0}' do bazy danych.", decl.Name));
                        }

                        report = report + decl.Name + " : Dokument zaimportowany poprawnie.\n";
                        _crtWizConversionReport.ImportedOKNo++;
                    }
                    catch (Exception exc)
                    {
                        _crtWizConversionReport.ImportedErrorNo++;
                        report = report + decl.Name + " : Błąd - " + exc.Message + "\n";
                    }
                }

                report = report + "Zakończenie procesu konwersji.\n";
                report = report + "Liczba deklaracji importowanych: " + _crtWizConversionReport.ImportedNo.ToString() + "\n";
                report = report + "Liczba deklaracji zaimportowanych poprawnie: " + _crtWizConversionReport.ImportedOKNo.ToString() + "\n";
                report = report + "Liczba deklaracji niezaimportowanych - błąd: " + _crtWizConversionReport.ImportedErrorNo.ToString() + "\n";

                // ReportDetail is written only after the loop finishes; an early return, or an
                // exception outside the per-declaration try, leaves the previous report text in
                // place.
                _crtWizConversionReport.ReportDetail = report;
            }
            catch (Exception exc)
            {
                // Catches what escapes the loop, such as a null declarations array failing at
                // declarations.Length.
                result.Add(exc);
            }

            return result;
        }

        #endregion

        #region Metody publiczne

        public override void Perform()
        {
            CResult result = new CResult("ConversionTaxDeclarationWizard.Perform");

            try
            {
                // Per-declaration failures are already in the report and do not make this result
                // an error; only a failed document type lookup or an exception outside the loop
                // does.
                result.Add(_AddDeclarations(_crtWizConversionList.DeclarationsChecked));
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            if (result.Error)
                Messenger.ShowError(result);
        }

        #endregion
    }
}
