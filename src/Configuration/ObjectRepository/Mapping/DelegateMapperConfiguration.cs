/*
 * Builds a delegate-based mapper for TInstance from two caller-supplied delegates. One takes an
 * instance, a string and a registry and returns an object; the other applies a typed record onto
 * an instance. CreateComponent checks the context first, then each delegate in turn, so only the
 * first missing piece is reported.
 */
using System;
using OverStore.Runtime.ObjectRepository.Mapping;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration.ObjectRepository.Mapping
{
	public sealed class DelegateMapperConfiguration<TInstance> : IComponentConfiguration<IMapper<TInstance>>
		where TInstance : class
	{
		#region HAS - Get Object Data Function
		/// <summary>
		/// Called with an instance, a string and a registry to produce one value. It must be set
		/// before CreateComponent, or a configuration exception is thrown.
		/// </summary>
		private Func<TInstance, String, IRegistry, Object> fGetObjectDataFunction;
		public Func<TInstance, String, IRegistry, Object> GetObjectDataFunction
		{
			get { return fGetObjectDataFunction; }
			set { fGetObjectDataFunction = value; }
		}
		#endregion
		
		#region HAS - Apply Object Data Function
		/// <summary>
		/// Writes a typed record back into an instance using the registry. A null value here makes
		/// CreateComponent throw after the get-function check passes.
		/// </summary>
		private Action<TypedRecord, TInstance, IRegistry> fApplyObjectDataFunction;
		public Action<TypedRecord, TInstance, IRegistry> ApplyObjectDataFunction
		{
			get { return fApplyObjectDataFunction; }
			set { fApplyObjectDataFunction = value; }
		}
		#endregion

		#region IMPL - IMapperConfiguration<TInstance> - CreateMapper
		public IMapper<TInstance> CreateComponent ( IOverStoreContext context )
		{
			if ( Object.ReferenceEquals ( context, null ) )
				throw new ArgumentNullException ( "context" );

			if ( Object.ReferenceEquals ( GetObjectDataFunction, null ) )
				throw ConfigurationExceptionExtension.ConfigurationException<DelegateMapperConfiguration<TInstance>> ( this, "GetObjectDataFunction is missing." );
			
			if ( Object.ReferenceEquals ( ApplyObjectDataFunction, null ) )
				throw ConfigurationExceptionExtension.ConfigurationException<DelegateMapperConfiguration<TInstance>> ( this, "ApplyObjectDataFunction is missing." );
			
			return new DelegateMapper<TInstance> ( GetObjectDataFunction, ApplyObjectDataFunction );
		}
		#endregion
	}
}
