using System;

namespace OverStore.Scoping.Manager
{
    /// <summary>
    /// Opens operation scopes and reports their exits. Nested scopes join the outermost one, which
    /// alone raises <see cref="ScopeExited"/>: first with Completing or Failing, then with
    /// PostCompleting or PostFailing.
    /// </summary>
    public sealed class OperationScopeManager
    {
        private OperationScope _Outermost;

        /// <summary>
        /// Gets the outermost open scope, or null outside any scope.
        /// </summary>
        public object Current
        {
            get { return _Outermost; }
        }

        /// <summary>
        /// Raised twice for every outermost scope that exits.
        /// </summary>
        public event EventHandler<OperationScopeActionEventArgs> ScopeExited;

        /// <summary>
        /// Opens a scope; inside an open scope the new one joins it.
        /// </summary>
        public OperationScope OpenScope()
        {
            var scope = new OperationScope(this, _Outermost);
            if (_Outermost == null)
                _Outermost = scope;
            return scope;
        }

        /// <summary>
        /// If a Completing handler fails, PostFailing is raised instead of PostCompleting and the
        /// error is rethrown, so nobody accepts changes that were not committed.
        /// </summary>
        internal void ExitScope(OperationScope scope)
        {
            _Outermost = null;

            var action = scope.IsSucceeded ? OperationScopeAction.Completing : OperationScopeAction.Failing;
            try
            {
                OnScopeExited(scope, action);
            }
            catch
            {
                OnScopeExited(scope, OperationScopeAction.PostFailing);
                throw;
            }
            OnScopeExited(scope, action == OperationScopeAction.Completing ? OperationScopeAction.PostCompleting : OperationScopeAction.PostFailing);
        }

        private void OnScopeExited(OperationScope scope, OperationScopeAction action)
        {
            var handler = ScopeExited;
            if (handler != null)
                handler(this, new OperationScopeActionEventArgs { CurrentScope = scope, Action = action });
        }
    }
}
