// Stand-in for the host's tools: the current user and its rights, and the XML resolvers used when
// declarations are checked against their schemas.
using Symfonia.Common.Defs;
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;

namespace Sage.PL.Tools
{
    public static class SecurityManager
    {
        public static readonly IIdentifier CurrentUserId = new CIdentifier(1);

        /// <summary>The rights of the current user; empty until the host grants them.</summary>
        public static readonly HashSet<String> GrantedRights = new HashSet<String>();

        public static IResult CheckCurrentUserOperationRight(String right)
        {
            CResult result = new CResult("SecurityManager.CheckCurrentUserOperationRight");
            if (!GrantedRights.Contains(right))
                result.Add(new Exception(String.Format("Brak uprawnienia '{0}' dla bieżącego użytkownika.", right)));
            return result;
        }
    }

    public class CrdXmlResolver : XmlResolver
    {
        private readonly XmlResolver _inner;

        public CrdXmlResolver(XmlResolver inner)
        {
            _inner = inner;
        }

        public List<Uri> UnresolvedUris { get; } = new List<Uri>();

        public override ICredentials Credentials { set { _inner.Credentials = value; } }

        public override Uri ResolveUri(Uri baseUri, String relativeUri)
        {
            return _inner.ResolveUri(baseUri, relativeUri);
        }

        public override Object GetEntity(Uri absoluteUri, String role, Type ofObjectToReturn)
        {
            Object entity = _inner.GetEntity(absoluteUri, role, ofObjectToReturn);
            if (entity == null)
                UnresolvedUris.Add(absoluteUri);
            return entity;
        }
    }

    public class NetworkAccessXmlUrlResolver : XmlUrlResolver
    {
        private readonly List<Exception> _errors;

        public NetworkAccessXmlUrlResolver(List<Exception> errors)
        {
            _errors = errors;
        }

        public override Object GetEntity(Uri absoluteUri, String role, Type ofObjectToReturn)
        {
            try
            {
                return base.GetEntity(absoluteUri, role, ofObjectToReturn);
            }
            catch (Exception exc) when (!absoluteUri.IsFile)
            {
                _errors.Add(exc);
                return null;
            }
        }
    }
}
