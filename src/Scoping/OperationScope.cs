using System;
using System.Globalization;
using System.Threading;
using OverStore.Scoping.Manager;

namespace OverStore.Scoping
{
    /// <summary>
    /// Unit of work opened by an <see cref="OperationScopeManager"/>: <see cref="Complete"/> votes for
    /// commit, and disposing exits the scope. A scope opened inside another one joins the outermost
    /// scope, and disposing it without completing makes the outermost scope fail.
    /// </summary>
    public sealed class OperationScope : IDisposable
    {
        private static int _LastNumber;

        private readonly OperationScopeManager _Manager;
        private readonly OperationScope _Outermost;
        private readonly int _Number;
        private bool _Completed;
        private bool _Failed;
        private bool _Disposed;

        internal OperationScope(OperationScopeManager manager, OperationScope outermost)
        {
            _Manager = manager;
            _Outermost = outermost;
            _Number = Interlocked.Increment(ref _LastNumber);
        }

        /// <summary>
        /// Gets whether the scope may commit: it is completed and no joined scope failed.
        /// </summary>
        internal bool IsSucceeded
        {
            get { return _Completed && !_Failed; }
        }

        /// <summary>
        /// Marks the work of this scope as done, so it commits when the scope exits.
        /// </summary>
        public void Complete()
        {
            if (_Disposed)
                throw new ObjectDisposedException("OperationScope");
            _Completed = true;
        }

        /// <summary>
        /// Exits the scope; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_Disposed)
                return;
            _Disposed = true;

            if (_Outermost == null)
                _Manager.ExitScope(this);
            else if (!_Completed)
                _Outermost._Failed = true;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0}", _Number);
        }
    }
}
