using System;

using OverStore.Runtime.ObjectRepository.Mapping;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;
using OverStore.Configuration.ObjectRepository.Mapping;

namespace OverStore.Configuration.Builder.Fluent
{
    /// <summary>
    /// Provides access to fluent configuration of the DelegateMapperConfiguration.
    /// </summary>
    /// <typeparam name="TInstance">The type of the instance.</typeparam>
    /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
    /// <typeparam name="TPrevStep">The type of the prevent step.</typeparam>
    public class DelegateMapperGetObjectDataStep<TInstance, TIdentifier, TPrevStep> where TInstance : class
    {
        /// <summary>
        /// The same mapper configuration object is passed along each step and filled in place. The
        /// final step hands it to the completion function.
        /// </summary>
        private readonly DelegateMapperConfiguration<TInstance> _Mapper;
        private readonly Func<DelegateMapperConfiguration<TInstance>, TPrevStep> _CompleteFunc;

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateMapperGetObjectDataStep{TInstance,TIdentifier,TPrevStep}" /> class.
        /// </summary>
        /// <param name="mapper">The mapper.</param>
        /// <param name="completeFunc">The complete function.</param>
        public DelegateMapperGetObjectDataStep(DelegateMapperConfiguration<TInstance> mapper, Func<DelegateMapperConfiguration<TInstance>, TPrevStep> completeFunc)
        {
            // Both arguments are required because the chain must end by calling completeFunc with
            // this mapper.
            if (ReferenceEquals(mapper, null))
                throw new ArgumentNullException("mapper");
            if (ReferenceEquals(completeFunc, null))
                throw new ArgumentNullException("completeFunc");

            _Mapper = mapper;
            _CompleteFunc = completeFunc;
        }

        /// <summary>
        /// Validates if a proper method that extracts the data from the object is given and returns the step to configure the
        /// assignment of the data into the object. The method that receives the the instance to be mapped the name of the 
        /// object (using the DelegateMapperConfiguration<TInstance>.ObjectName) and the registry to assist in creating the
        /// identifier.
        /// </summary>
        /// <param name="getObjectDataFunc">The get object data function.</param>
        /// <returns>The step that wil configure the apply of the data into the target object.</returns>
        public DelegateMapperApplyObjectDataStep<TInstance, TIdentifier, TPrevStep> GetObjectDataUsing(Func<TInstance, string, IRegistry, object> getObjectDataFunc)
        {
            // Only the extraction delegate is set in this step. The returned step must still be
            // completed with ApplyDataUsing, or the previous step is never returned.
            if (ReferenceEquals(getObjectDataFunc, null))
                throw new ArgumentNullException("getObjectDataFunc");

            _Mapper.GetObjectDataFunction = getObjectDataFunc;
            // The next step receives the same mapper and completion function, so the two halves of
            // the configuration land on one object.
            return new DelegateMapperApplyObjectDataStep<TInstance, TIdentifier, TPrevStep>(_Mapper, _CompleteFunc);
        }
    }

    /// <summary>
    /// Provided the fluent configuration of the apply data into an entity.
    /// </summary>
    /// <typeparam name="TInstance">The type of the instance.</typeparam>
    /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
    /// <typeparam name="TPrevStep">The type of the prevent step.</typeparam>
    public class DelegateMapperApplyObjectDataStep<TInstance, TIdentifier, TPrevStep>
        where TInstance : class
    {
        /// <summary>
        /// Holds the shared mapper and the completion function carried over from the get-data step.
        /// </summary>
        private readonly DelegateMapperConfiguration<TInstance> _Mapper;
        private readonly Func<DelegateMapperConfiguration<TInstance>, TPrevStep> _CompleteFunc;

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateMapperApplyObjectDataStep{TInstance,TIdentifier,TPrevStep}" /> class.
        /// </summary>
        /// <param name="mapper">The mapper.</param>
        /// <param name="completedFunct">The completed funct.</param>
        public DelegateMapperApplyObjectDataStep(DelegateMapperConfiguration<TInstance> mapper, Func<DelegateMapperConfiguration<TInstance>, TPrevStep> completedFunct)
        {
            if (ReferenceEquals(mapper, null))
                throw new ArgumentNullException("mapper");
            if (ReferenceEquals(completedFunct, null))
                throw new ArgumentNullException("completedFunct");

            _Mapper = mapper;
            _CompleteFunc = completedFunct;
        }

        /// <summary>
        /// Validates if the method to assign the data back to the object is provided and returns the previous step.
        /// </summary>
        /// <param name="applyObjectData">The apply object data.</param>
        /// <returns>The previous step</returns>
        public TPrevStep ApplyDataUsing(Action<TypedRecord, TInstance, IRegistry> applyObjectData)
        {
            if (ReferenceEquals(applyObjectData, null))
                throw new ArgumentNullException("applyObjectData");

            // The apply delegate is the last piece. The completion function is called only after
            // it is set, so the previous step always receives a mapper with both delegates
            // assigned.
            _Mapper.ApplyObjectDataFunction = applyObjectData;
            // Returning to TPrevStep is what lets the fluent chain continue at the level that
            // opened this mapper.
            return _CompleteFunc(_Mapper);
        }
    }
}
