using System;
using System.Collections.Generic;
using System.Linq;
using OverStore.Exceptions;

namespace OverStore.Runtime.ObjectRepository.ErrorTransformer
{
    /// <summary>
    /// Uses a collection of <see cref="MatchCase"/> to transform error.
    /// </summary>
    public sealed class MatchErrorTransformer<TInstance> : IErrorTransformer<TInstance> where TInstance : class
    {
        /// <summary>
        /// Initializes new instance of <see cref="MatchErrorTransformer{TInstance}"/> from match collection
        /// </summary>
        public MatchErrorTransformer(IEnumerable<MatchCase> matchCases)
        {
            if (matchCases == null) throw new ArgumentNullException("matchCases");
            // The cases are copied to an array once, so later changes to the passed sequence have
            // no effect and it is not re-enumerated on each error.
            _MatchCases = matchCases.ToArray();
        }

        private readonly IEnumerable<MatchCase> _MatchCases;

        public void Transform(PersistingRuntimeException ex)
        {
            //rewrite exception chain to go for the root inner exception
            Exception target = ex;
            // Walks down the inner chain past wrappers whose exact type is
            // PersistingRuntimeException; subclasses stop the walk. With no inner exception the
            // passed exception itself is matched.
            while (target.InnerException != null)
            {
                target = target.InnerException;//most probably the exception that started chain
                if (target.GetType() != typeof(PersistingRuntimeException))
                    break;
            }
            // Every case sees the same root exception, in the order given; a case that throws
            // stops the rest.
            foreach (var matchCase in _MatchCases)
            {
                matchCase.Process(target);
            }
        }
    }
}
