/*
 * Builds an IMapper for a reference type from the current context; the New.Mapper factories return
 * this type.
 */
using OverStore.Runtime.Mapping;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.Mapping
{
	public interface IMapperConfiguration<TInstance> where TInstance : class
	{
		IMapper<TInstance> CreateMapper(IOverStoreContext context);
	}
}
