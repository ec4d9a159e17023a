/*
 * Builds a MatchErrorTransformerConfiguration by adding match cases one call at a time. It then
 * hands the finished configuration to a callback, which returns whatever builder step the caller
 * wants next, typed as TNextStep.
 */
using System;
using OverStore.Configuration.ObjectRepository.ErrorTransformer;
using OverStore.Runtime.ObjectRepository.ErrorTransformer;

namespace OverStore.Configuration.Builder.Fluent
{
    public static class ErrorTransformerBuilder<TInstance, TNextStep>
        where TInstance : class
    {
        public class MatchErrorTransformerStep
        {
            readonly MatchErrorTransformerConfiguration<TInstance> _Param;
            readonly Func<MatchErrorTransformerConfiguration<TInstance>, TNextStep> _OnCompleted;

            public MatchErrorTransformerStep(MatchErrorTransformerConfiguration<TInstance> config,
                Func<MatchErrorTransformerConfiguration<TInstance>, TNextStep> onCompleted)
            {
                if (ReferenceEquals(config, null))
                    throw new ArgumentNullException("config");

                if (ReferenceEquals(onCompleted, null))
                    throw new ArgumentNullException("onCompleted");

                this._Param = config;
                this._OnCompleted = onCompleted;
            }

            public MatchErrorTransformerStep Transform<TException>(String pattern, MessageMatchType matchType, String resultingMessage)
                where TException : Exception
            {

                // Cases are appended in call order, and the exception type comes from the generic
                // argument rather than from a parameter; returning this lets Transform calls
                // chain.
                this._Param.MatchCases.Add(new MatchCase(typeof(TException), pattern, matchType, resultingMessage));

                return this;
            }

            public TNextStep EndErrorTransform()
            {
                // The callback receives the same configuration object that the Transform calls
                // filled.
                return this._OnCompleted(this._Param);
            }
        }
    }
}
