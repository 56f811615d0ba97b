/*
 * Builds declaration XML for the tests and turns it into an ITaxDeclaration through the provider
 * registered for the tax declaration type, as the host would. Test parallelization is off for the
 * whole assembly because tests share state, such as the Users dictionary that one test changes and
 * then restores.
 */
using Sage.PL.Documents;
using Sage.PL.Documents.Services;
using Sage.PL.DocumentsSystem;
using Symfonia.Common.Defs;
using System;
using System.IO;
using System.Xml;
using TaxDecl = Sage.PL.DocumentsSystem.DocumentsHierarchy.Types.Own.Declarations.Tax;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Declaration XML for the tests, and declarations made from it by the registered provider.</summary>
    internal static class Declarations
    {
        /// <summary>
        /// Xml("&lt;KodFormularza&gt;VAT-7&lt;/KodFormularza&gt;") gives a Deklaracja root in the
        /// test namespace holding that header inside Naglowek. The body follows Naglowek, and
        /// rootAttributes is pasted straight after the xmlns attribute, so it must begin with a
        /// space.
        /// </summary>
        public static String Xml(String header, String body = "", String rootAttributes = "")
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Deklaracja xmlns=\"http://example.test/d\"" + rootAttributes
                + "><Naglowek>" + header + "</Naglowek>" + body + "</Deklaracja>";
        }

        public static ITaxDeclaration Create(String xml)
        {
            IDocumentsType type = null;
            FDocumentsTypes.GetDocumentsType(new CIdentifier(TaxDecl.Guid), ref type);
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                return (ITaxDeclaration)type.DocumentProvider.CreateDocument(reader);
        }
    }
}
