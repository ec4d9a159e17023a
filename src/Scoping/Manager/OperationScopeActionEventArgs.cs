/*
 * Event data that pairs a scope object with an operation scope action; handlers can read both, but
 * only code in the same assembly can set them.
 */
using System;

namespace OverStore.Scoping.Manager
{
    public sealed class OperationScopeActionEventArgs : EventArgs
    {
        private object currentScope;
        private OperationScopeAction action;

        /// <summary>
        /// Typed as object, so handlers must cast it to whatever scope type they expect.
        /// </summary>
        public object CurrentScope
        {
            get { return this.currentScope; }
            internal set { this.currentScope = value; }
        }

        public OperationScopeAction Action
        {
            get { return this.action; }
            internal set { this.action = value; }
        }
    }
}
