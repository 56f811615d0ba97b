/*
 * Tests that TaxDeclarationWizardService.CheckDeclarationExists finds a saved declaration by its
 * name and module, and that a save made inside a TransScope that is never completed is not found
 * later. Each test uses a new Guid as the name, so declarations saved by other tests or earlier
 * runs cannot match.
 */
using Sage.PL.Documents.Services;
using Sage.PL.DocumentsSystem;
using Sage.PL.ElectronicTaxDeclarations.Service;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;
using System;
using Xunit;

namespace Tests
{
    public class CheckDeclarationExistsTests
    {
        /// <summary>
        /// Builds a VAT-7 declaration through the registered provider and sets the two features the
        /// lookup matches on. It asserts that the save succeeds, so a later miss cannot come from a
        /// failed save.
        /// </summary>
        private static ITaxDeclaration Save(String name, String module)
        {
            ITaxDeclaration declaration = Declarations.Create(Declarations.Xml("<KodFormularza>VAT-7</KodFormularza>"));
            declaration.DocumentNameToModulesRecognition = name;
            declaration.Module = module;
            Assert.True(FDocuments.SaveDocument(declaration).Success);
            return declaration;
        }

        /// <summary>
        /// Asserts that the call itself succeeds, so a false result here means the declaration was
        /// not found, not that the query failed.
        /// </summary>
        private static Boolean Exists(String name, String module, out IIdentifier identifier)
        {
            Assert.True(TaxDeclarationWizardService.CheckDeclarationExists(name, module, out Boolean exists, out identifier).Success);
            return exists;
        }

        [Fact]
        public void MatchesNameAndModule()
        {
            String name = Guid.NewGuid().ToString();
            ITaxDeclaration declaration = Save(name, "FKF");

            // A match returns the saved declaration's id. The same name under another module gives
            // false and a null identifier. The test expects an empty module to match on the name
            // alone.
            Assert.True(Exists(name, "FKF", out IIdentifier identifier));
            Assert.Equal(declaration.Id.GuidId, identifier.GuidId);
            Assert.False(Exists(name, "KDF", out identifier));
            Assert.Null(identifier);
            Assert.True(Exists(name, "", out identifier));
        }

        [Fact]
        public void SaveInScopeWithoutCompleteIsTakenBack()
        {
            String dropped = Guid.NewGuid().ToString(), kept = Guid.NewGuid().ToString();
            // This scope is disposed without Complete, so its save is expected to be taken back.
            // The second scope calls Complete before it is disposed, so its save is expected to
            // stay.
            using (new TransScope())
                Save(dropped, "FKF");
            using (TransScope scope = new TransScope())
            {
                Save(kept, "FKF");
                scope.Complete();
            }

            Assert.False(Exists(dropped, "FKF", out _));
            Assert.True(Exists(kept, "FKF", out _));
        }
    }
}
