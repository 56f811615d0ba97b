/*
 * Opens the declaration migration wizard for a user holding the deployment permission, and reports
 * whether a tax declaration with a given name, and optionally a given module, is already stored.
 * The wizard calls CheckDeclarationExists before saving each converted declaration so that
 * duplicates are rejected.
 */
using Sage.PL.Documents;
using Sage.PL.Documents.Services;
using Sage.PL.DocumentsSystem;
using Sage.PL.Tools;
using Sage.PL.UI;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;
using System;
using System.Collections.Generic;
using Sage.PL.DocumentsRepository.Services;
using Sage.PL.DocumentsSystem.DocumentsHierarchy.Types.Global;
using TaxDecl = Sage.PL.DocumentsSystem.DocumentsHierarchy.Types.Own.Declarations.Tax;

namespace Sage.PL.ElectronicTaxDeclarations.Service
{
    public static class TaxDeclarationWizardService
    {
        public static IResult ConversionTaxDeclarationWizard()
        {
            CResult result = new CResult("TaxDeclarationWizardService.ConversionTaxDeclarationWizard");

            try
            {

                // A failed permission check is returned in the result, and the wizard is not
                // created.
                if (result.Add(SecurityManager.CheckCurrentUserOperationRight(PermissionData.EDX_Permission_Deployment)).Error)
                    return result;

                ConversionTaxDeclarationWizard wiz = new ConversionTaxDeclarationWizard();
                // Exceptions raised while showing the wizard are caught below and returned, not
                // thrown.
                WizardService.Show(wiz);

            }
            catch (Exception exc)
            {
                result.Add(exc);
            }

            return result;
        }
       
        /// <summary>
        /// Metoda zwraca informację czy istnieje zaimportowana deklaracja oraz jej identyfikator.
        /// </summary>
        /// <param name="declarationDocumentName">Nazwa deklaracji z dokumentu.</param>
        /// <param name="declarationModuleName">Nazwa modułu przypisanego deklaracji.</param>
        /// <param name="declarationExists">Informacja czy deklaracja istnieje.</param>
        /// <param name="declarationIdentifier">Identyfikator deklaracji.</param>
        /// <returns>Wynik z listą ewentualnych błędów.</returns>
        public static IResult CheckDeclarationExists(String declarationDocumentName, String declarationModuleName, out Boolean declarationExists, out IIdentifier declarationIdentifier)
        {
            CResult result = new CResult("TaxDeclarationWizardService.CheckDeclarationExists");

            // Reset first so that every error path reports that no declaration was found.
            declarationExists = false;
            declarationIdentifier = null;

            try
            {
                // Matches, by exact name equality, the DocumentNameToModulesRecognition feature,
                // which the wizard fills with the declaration name.
                ClassifiableDocumentFeatureCondition performer = new ClassifiableDocumentFeatureCondition(DocumentsSystem.DocumentsHierarchy.Classifications.TaxDeclarations.Guid, DocumentsSystem.DocumentsHierarchy.Dimensions.DocumentNameToModulesRecognition.Guid);
                List<Object> values = new List<Object>();

                values.Add(declarationDocumentName);

                ICondition condition;
                if (result.Check(performer.GetCondition(SSLogic.And, ListedDetailedElementFeatureFilterType.NameEqualTo, values, out condition)).Error)
                    return result;

                Filter filter = new Filter();
                filter.AddCriterion(new FilterCriterion(condition));

                // The module criterion is added only for a non-empty module, so an empty module
                // matches a stored declaration of any module.
                if (!String.IsNullOrEmpty(declarationModuleName))
                {
                    ClassifiableDocumentFeatureCondition performer2 = new ClassifiableDocumentFeatureCondition(DocumentsSystem.DocumentsHierarchy.Classifications.TaxDeclarations.Guid, DocumentsSystem.DocumentsHierarchy.Dimensions.Module.Guid);
                    List<Object> values2 = new List<Object>();

                    values2.Add(declarationModuleName);

                    ICondition condition2;
                    if (result.Check(performer2.GetCondition(SSLogic.And, ListedDetailedElementFeatureFilterType.NameEqualTo, values2, out condition2)).Error)
                        return result;

                    filter.AddCriterion(new FilterCriterion(condition2));
                }

                IDREnumerable<DBDocument> documents;
                if (result.Check(FDocuments.GetDocuments(out documents, filter.Conditions)).Error)
                    return result;

                // Only the first matching document is taken: the loop breaks at once, and the
                // using block disposes the enumeration.
                if (documents != null)
                {
                    using (documents)
                    {
                        foreach (DBDocument document in documents)
                        {
                            declarationIdentifier = document.Id;
                            declarationExists = true;
                            break;
                        }
                    }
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
