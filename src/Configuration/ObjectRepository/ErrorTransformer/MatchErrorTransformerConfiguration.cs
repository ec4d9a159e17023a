using System.Collections.Generic;

using OverStore.Exceptions.Configuration;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.ObjectRepository.ErrorTransformer;

namespace OverStore.Configuration.ObjectRepository.ErrorTransformer
{
    /// <summary>
    /// Defines the configuration used to create a <see cref="MatchErrorTransformer{TInstance}"/>.
    /// </summary>
    /// <typeparam name="TInstance">The entity type handled.</typeparam>
    public class MatchErrorTransformerConfiguration<TInstance>
        : IComponentConfiguration<IErrorTransformer<TInstance>>
        where TInstance : class
    {
        /// <summary>
        /// Initializes a new default instance of <see cref="MatchErrorTransformerConfiguration{TInstance}"/> class.
        /// </summary>
        public MatchErrorTransformerConfiguration()
        {
            // Starts with an empty list so cases can be added right away, but CreateComponent
            // rejects the list while it stays empty.
            MatchCases = new List<MatchCase>();
        }

        /// <summary>
        /// Gets or sets the list of match cases to which the error strings will be compared.
        /// </summary>
        /// <value>The match cases.</value>
        public List<MatchCase> MatchCases { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="MatchErrorTransformer{TInstance}" />.
        /// </summary>
        /// <param name="context">The context. </param>
        /// <returns>A new instance of <see cref="MatchErrorTransformer{TInstance}" />.</returns>
        public IErrorTransformer<TInstance> CreateComponent(IOverStoreContext context)
        {
            // A null list and an empty list are both configuration errors, because a transformer
            // with nothing to match against could never transform an error.
            if (MatchCases == null || MatchCases.Count == 0)
                throw ConfigurationExceptionExtension.ConfigurationException<MatchErrorTransformerConfiguration<TInstance>>(this, "Match Cases are missing.");

            // The configuration's own list is passed in, so cases added to it after this call may
            // or may not be seen, depending on whether the transformer copies it.
            return new MatchErrorTransformer<TInstance>(MatchCases);
        }
    }
}
