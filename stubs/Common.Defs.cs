// Stand-in for the host's result and identifier types: a result collects error and info texts in order.
using System;
using System.Collections.Generic;

namespace Symfonia.Common.Defs
{
    public interface IResult
    {
        Boolean Error { get; }
        Boolean Success { get; }
        IList<String> Messages { get; }
    }

    public class CResult : IResult
    {
        private readonly List<String> _messages = new List<String>();

        public CResult(String name)
        {
            Name = name;
        }

        public String Name { get; private set; }
        public Boolean Error { get; private set; }
        public Boolean Success { get { return !Error; } }
        public IList<String> Messages { get { return _messages; } }

        public CResult Add(Exception exc)
        {
            Error = true;
            _messages.Add(exc.Message);
            return this;
        }

        public CResult Add(IResult result)
        {
            Error |= result.Error;
            _messages.AddRange(result.Messages);
            return this;
        }

        public CResult Check(IResult result)
        {
            return Add(result);
        }

        public CResult AddInfo(String info)
        {
            _messages.Add(info);
            return this;
        }
    }

    public class InfoResult : CResult
    {
        public InfoResult(String name) : base(name) { }

        public String Info { get; set; }
    }

    public class InfoResult<T> : InfoResult
    {
        public InfoResult(String name) : base(name) { }

        public T Value { get; set; }
    }

    public interface IIdentifier
    {
        Guid GuidId { get; }
        Int32 IntId { get; }
    }

    public class CIdentifier : IIdentifier
    {
        public CIdentifier(Guid id) { GuidId = id; }
        public CIdentifier(Int32 id) { IntId = id; }

        public Guid GuidId { get; private set; }
        public Int32 IntId { get; private set; }
    }

    public delegate T ReturnEventHandler<T>(Object sender, EventArgs e);
}
