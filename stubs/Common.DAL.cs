// Stand-in for the host's data access layer: filter conditions over documents and a transaction scope.
using System;
using System.Collections.Generic;

namespace Symfonia.Common.DAL
{
    public enum SSLogic { And }

    public interface ICondition
    {
        Boolean IsMet(Object item);
    }

    public class FilterCriterion
    {
        public FilterCriterion(ICondition condition) { Condition = condition; }

        public ICondition Condition { get; private set; }
    }

    public class Filter
    {
        private readonly List<ICondition> _conditions = new List<ICondition>();

        public void AddCriterion(FilterCriterion criterion) { _conditions.Add(criterion.Condition); }

        public IEnumerable<ICondition> Conditions { get { return _conditions; } }
    }

    public interface IDREnumerable<T> : IEnumerable<T>, IDisposable { }

    /// <summary>
    /// Actions enlisted while a scope is open are undone when it is disposed without Complete.
    /// </summary>
    public class TransScope : IDisposable
    {
        [ThreadStatic] private static TransScope _current;
        private readonly TransScope _outer;
        private readonly List<Action> _undo = new List<Action>();
        private Boolean _completed;

        public TransScope()
        {
            _outer = _current;
            _current = this;
        }

        internal static void Enlist(Action undo)
        {
            if (_current != null)
                _current._undo.Add(undo);
        }

        public void Complete() { _completed = true; }

        public void Dispose()
        {
            _current = _outer;
            if (_completed)
                _outer?._undo.AddRange(_undo);
            else
                _undo.ForEach(undo => undo());
        }
    }
}
