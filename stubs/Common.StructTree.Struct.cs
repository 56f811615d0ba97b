// Stand-in for the host's dictionaries (structure tree): the users dictionary with the elements of
// the e-declarations for everyone ("0") and for the current user.
using Sage.PL.DocumentsSystem;
using Sage.PL.Tools;
using Symfonia.Common.Defs;
using System;
using System.Collections.Generic;

namespace Symfonia.Common.StructTree.Struct
{
    public interface IElementKind
    {
        IIdentifier Id { get; }
        String Name { get; }
    }

    public interface IElement
    {
        IIdentifier Id { get; }
    }

    internal class StructItem : IElementKind, IElement
    {
        public IIdentifier Id { get; set; }
        public String Name { get; set; }
        public Dictionary<String, IElement> Elements { get; } = new Dictionary<String, IElement>();
    }

    public static class FElementKind
    {
        internal static readonly Dictionary<Guid, StructItem> Kinds = new Dictionary<Guid, StructItem>();

        static FElementKind()
        {
            StructItem users = new StructItem { Id = new CIdentifier(Guid.NewGuid()), Name = "Użytkownicy" };
            foreach (String suffix in new[] { "0", SecurityManager.CurrentUserId.IntId.ToString() })
                users.Elements.Add(KDFConstant.ElementsUzytkkownicyPrzedrostekEDEGuid + suffix, new StructItem { Id = new CIdentifier(Guid.NewGuid()), Name = suffix });
            Kinds.Add(KDFConstant.ElementKindUzytkownicyGuid, users);
        }

        public static IResult GetElementKindByGuid(Guid guid, out IElementKind kind)
        {
            CResult result = new CResult("FElementKind.GetElementKindByGuid");
            StructItem item;
            kind = Kinds.TryGetValue(guid, out item) ? item : null;
            if (kind == null)
                result.Add(new Exception(String.Format("Nie znaleziono rodzaju elementów '{0}'.", guid)));
            return result;
        }
    }

    public static class FElements
    {
        public static IResult GetElementByShortcut(String shortcut, IIdentifier kindId, Boolean withInactive, out IElement element)
        {
            element = null;
            foreach (StructItem kind in FElementKind.Kinds.Values)
            {
                if (kind.Id.GuidId == kindId.GuidId)
                    kind.Elements.TryGetValue(shortcut, out element);
            }
            return new CResult("FElements.GetElementByShortcut");
        }
    }
}
