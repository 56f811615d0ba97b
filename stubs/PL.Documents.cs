// Stand-in for the host's document repository, kept in memory: documents, their types and
// providers, searching by conditions and document security.
using Sage.PL.Tools;
using Symfonia.Common.DAL;
using Symfonia.Common.Defs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TaxDecl = Sage.PL.DocumentsSystem.DocumentsHierarchy.Types.Own.Declarations.Tax;

namespace Sage.PL.Documents
{
    public interface IDocument
    {
        IIdentifier Id { get; }
    }

    public class Document : IDocument
    {
        public IIdentifier Id { get; internal set; }
        public IIdentifier IssuedById { get; internal set; }

        /// <summary>The document's values in the dimensions of its classification, by dimension.</summary>
        internal Dictionary<Guid, Object> Features { get; } = new Dictionary<Guid, Object>();
    }

    public class DBDocument
    {
        public DBDocument(IIdentifier id) { Id = id; }

        public IIdentifier Id { get; private set; }
    }

    public interface IDocumentProvider
    {
        IDocument CreateDocument(XmlReader reader);
    }

    public interface IDocumentsType
    {
        IDocumentProvider DocumentProvider { get; }
    }
}

namespace Sage.PL.Documents.Services
{
    public enum SecurityChangeKind { Add }

    public static class FDocumentsTypes
    {
        private static readonly Dictionary<Guid, IDocumentsType> _types = new Dictionary<Guid, IDocumentsType>
        {
            { TaxDecl.Guid, new DocumentsSystem.TaxDeclarationProvider() }
        };

        public static IResult GetDocumentsType(IIdentifier typeId, ref IDocumentsType documentsType)
        {
            _types.TryGetValue(typeId.GuidId, out documentsType);
            return new CResult("FDocumentsTypes.GetDocumentsType");
        }
    }

    public static class FDocuments
    {
        private static readonly List<Document> _documents = new List<Document>();
        private static readonly Dictionary<Guid, HashSet<Guid>> _security = new Dictionary<Guid, HashSet<Guid>>();

        /// <summary>Stores a new document with a new Id and the current user as its issuer.</summary>
        public static IResult SaveDocument(IDocument document)
        {
            CResult result = new CResult("FDocuments.SaveDocument");
            try
            {
                Document doc = (Document)document;
                if (doc.Id == null)
                {
                    doc.Id = new CIdentifier(Guid.NewGuid());
                    doc.IssuedById = SecurityManager.CurrentUserId;
                    _documents.Add(doc);
                    TransScope.Enlist(() => { _documents.Remove(doc); doc.Id = null; });
                }
            }
            catch (Exception exc)
            {
                result.Add(exc);
            }
            return result;
        }

        /// <summary>Gives the documents that meet every condition.</summary>
        public static IResult GetDocuments(out IDREnumerable<DBDocument> documents, IEnumerable<ICondition> conditions)
        {
            documents = new DREnumerable(_documents.Where(d => conditions.All(c => c.IsMet(d))).Select(d => new DBDocument(d.Id)).ToList());
            return new CResult("FDocuments.GetDocuments");
        }

        public static IResult ChangeDocumentsSecurity(List<IIdentifier> documents, List<IIdentifier> elements, SecurityChangeKind kind)
        {
            CResult result = new CResult("FDocuments.ChangeDocumentsSecurity");
            foreach (IIdentifier id in documents)
            {
                if (!_documents.Any(d => d.Id.GuidId == id.GuidId))
                    result.Add(new Exception(String.Format("Nie znaleziono dokumentu '{0}'.", id.GuidId)));
                else if (!_security.ContainsKey(id.GuidId))
                    _security.Add(id.GuidId, new HashSet<Guid>(elements.Select(e => e.GuidId)));
                else
                    _security[id.GuidId].UnionWith(elements.Select(e => e.GuidId));
            }
            return result;
        }

        private class DREnumerable : IDREnumerable<DBDocument>
        {
            private readonly List<DBDocument> _items;

            public DREnumerable(List<DBDocument> items) { _items = items; }

            public IEnumerator<DBDocument> GetEnumerator() { return _items.GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
            public void Dispose() { }
        }
    }
}

namespace Sage.PL.DocumentsRepository.Services
{
    using Sage.PL.Documents;
    using Sage.PL.DocumentsSystem.DocumentsHierarchy.Types.Global;

    public class ClassifiableDocumentFeatureCondition
    {
        private readonly Guid _dimension;

        public ClassifiableDocumentFeatureCondition(Guid classification, Guid dimension)
        {
            _dimension = dimension;
        }

        /// <summary>A condition met by documents whose value in the dimension equals one of the values.</summary>
        public IResult GetCondition(SSLogic logic, ListedDetailedElementFeatureFilterType filterType, List<Object> values, out ICondition condition)
        {
            condition = new FeatureCondition { Dimension = _dimension, Values = values };
            return new CResult("ClassifiableDocumentFeatureCondition.GetCondition");
        }

        private class FeatureCondition : ICondition
        {
            public Guid Dimension;
            public List<Object> Values;

            public Boolean IsMet(Object item)
            {
                Object value;
                Document document = item as Document;
                return document != null && document.Features.TryGetValue(Dimension, out value) && Values.Contains(value);
            }
        }
    }
}
