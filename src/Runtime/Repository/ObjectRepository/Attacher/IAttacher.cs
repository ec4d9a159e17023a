using System;
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.Repository.ObjectRepository.Attacher;

/// <summary>
///   Describes how to attach the objects.
/// </summary>
/// <typeparam name = "TIdentifier">Type of identifier.</typeparam>
public interface IAttacher<TInstance, TIdentifier>
	: IRuntimeComponent
	where TInstance : class
{
	/// <summary>
	///   Extracts attach information from the instance.
	/// </summary>
	/// <param name = "instance">Instance to work with.</param>
	/// <returns>Returns instance attach information.</returns>
	InstanceAttachInfo<TIdentifier> ProvideAttachInfo(TInstance instance);
}
