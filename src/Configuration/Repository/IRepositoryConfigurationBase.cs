/*
 * Non-generic repository configuration contract that exposes its Type and creates a repository for
 * a given context.
 */
using System;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository;

namespace OverStore.Configuration.Repository
{
	public interface IRepositoryConfigurationBase
	{
		Type Type { get; }
		IRepositoryBase CreateRepository(IOverStoreContext currentContext);
	}
}
