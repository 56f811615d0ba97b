// Stand-in for the host's documents system: the tax declaration document and its provider, the
// host's constants and the document hierarchy (types, classifications, dimensions).
using Sage.PL.Documents;
using Sage.PL.ElectronicTaxDeclarations;
using Sage.PL.ElectronicTaxDeclarations.Service;
using System;
using System.IO;
using System.Xml;

namespace Sage.PL.DocumentsSystem
{
    public interface IElectronicTaxDeclaration
    {
        Stream OriginalDocument { get; }
        byte[] SignedDocument { get; set; }
        Boolean IsSent { get; set; }
        DateTime? SentDate { get; set; }
        GateType GateType { get; set; }
        String ReferenceNumber { get; set; }
        Int32 ErrorCode { get; set; }
        String ErrorDescription { get; set; }
        Boolean IsConfirmed { get; set; }
        String Upo { get; set; }
    }

    public interface ITaxDeclaration : IElectronicTaxDeclaration, IDocument
    {
        String DocumentNameToModulesRecognition { get; set; }
        String Module { get; set; }
        FormSubmittingPurpose SubmittingPurpose { get; set; }
        String TaxOfficeCode { get; set; }
        Boolean IsValid { get; set; }
        Boolean IsSigned { get; set; }
        byte[] SignedContent { get; set; }
        String FormCode { get; }
    }

    public class TaxDeclaration : Document, ITaxDeclaration
    {
        private readonly byte[] _content;

        internal TaxDeclaration(byte[] content) { _content = content; }

        public Stream OriginalDocument { get { return new MemoryStream(_content, false); } }
        public byte[] SignedDocument { get; set; }
        public Boolean IsSent { get; set; }
        public DateTime? SentDate { get; set; }
        public GateType GateType { get; set; }
        public String ReferenceNumber { get; set; }
        public Int32 ErrorCode { get; set; }
        public String ErrorDescription { get; set; }
        public Boolean IsConfirmed { get; set; }
        public String Upo { get; set; }

        public String DocumentNameToModulesRecognition
        {
            get { return Feature(DocumentsHierarchy.Dimensions.DocumentNameToModulesRecognition.Guid); }
            set { Features[DocumentsHierarchy.Dimensions.DocumentNameToModulesRecognition.Guid] = value; }
        }

        public String Module
        {
            get { return Feature(DocumentsHierarchy.Dimensions.Module.Guid); }
            set { Features[DocumentsHierarchy.Dimensions.Module.Guid] = value; }
        }

        public FormSubmittingPurpose SubmittingPurpose { get; set; }
        public String TaxOfficeCode { get; set; }
        public Boolean IsValid { get; set; }
        public Boolean IsSigned { get; set; }
        public byte[] SignedContent { get { return SignedDocument; } set { SignedDocument = value; } }
        public String FormCode { get; internal set; }

        private String Feature(Guid dimension)
        {
            Object value;
            return Features.TryGetValue(dimension, out value) ? (String)value : null;
        }
    }

    /// <summary>Makes tax declaration documents from their XML; registered for the tax declaration type.</summary>
    public class TaxDeclarationProvider : IDocumentProvider, IDocumentsType
    {
        public IDocumentProvider DocumentProvider { get { return this; } }

        public IDocument CreateDocument(XmlReader reader)
        {
            XmlDocument xml = new XmlDocument { PreserveWhitespace = true };
            xml.Load(reader);
            MemoryStream content = new MemoryStream();
            xml.Save(content);

            String formCode, taxOfficeCode;
            FormSubmittingPurpose submittingPurpose;
            EtdXmlParser.GetTaxDeclarationData(xml, out formCode, out _, out submittingPurpose, out taxOfficeCode, out _, out _,
                out _, out _, out _, out _, out _, out _);
            return new TaxDeclaration(content.ToArray()) { FormCode = formCode, SubmittingPurpose = submittingPurpose, TaxOfficeCode = taxOfficeCode };
        }
    }

    public static class KDFConstant
    {
        public static readonly Guid ElementKindUzytkownicyGuid = new Guid("5d0c3a41-7c2e-4b57-9a0e-2f6a1d8b9c11");
        public const String ElementsUzytkkownicyPrzedrostekEDEGuid = "EDE";
    }
}

namespace Sage.PL.DocumentsSystem.DocumentsHierarchy
{
    public static class Classifications
    {
        public static class TaxDeclarations { public static readonly Guid Guid = new Guid("a4f0e3b2-1c55-4d7e-8f3a-6b2d9c0e7a21"); }
    }

    public static class Dimensions
    {
        public static class DocumentNameToModulesRecognition { public static readonly Guid Guid = new Guid("c7b1d2e3-4f50-4a61-9b72-8c3d4e5f6a31"); }
        public static class Module { public static readonly Guid Guid = new Guid("e9d8c7b6-a5f4-4e3d-8c2b-1a0f9e8d7c41"); }
    }
}

namespace Sage.PL.DocumentsSystem.DocumentsHierarchy.Types.Own.Declarations
{
    public static class Tax
    {
        public static readonly Guid Guid = new Guid("f1e2d3c4-b5a6-4978-8a6b-5c4d3e2f1a51");
        public const String Name = "Deklaracja podatkowa";
    }
}

namespace Sage.PL.DocumentsSystem.DocumentsHierarchy.Types.Global
{
    public enum ListedDetailedElementFeatureFilterType { NameEqualTo }
}
