using System;

using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Repository;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration
{
	/// <summary>
	/// <c>MapperElement</c> that saves data in <c>TIdentifier</c> properties.
	/// </summary>
	/// <typeparam name="TInstance">The type of the instance</typeparam>
	/// <typeparam name="TIdentifier">The type of the identifier</typeparam>
	/// <remarks>
	/// It uses registry service so it supports sequentail access 
	/// and for PK updating if defined at the end of mapper configuration.
	/// </remarks>
	public class UpdateIdentifier<TInstance, TIdentifier> : MapperElement<TInstance>
		where TInstance : class
	{
		#region ctor

		public UpdateIdentifier(string name)
			: base(name)
		{ }

		#endregion



		#region MapperElement Members

		/// <summary>
		/// Marked as apply-only, because reading a value from the instance is not supported.
		/// </summary>
		public override MapperElementUsage ElementUsage
		{
			get { return MapperElementUsage.ApplyData; }
		}


		public override object GetValue(TInstance instance, IPersistenceServiceProvider provider)
		{
			throw new NotSupportedException();
		}


		/// <summary>
		/// An identifier missing from the record leaves the registry unchanged; a value of a
		/// different type makes the cast throw InvalidCastException.
		/// </summary>
		public override void ApplyValue(TInstance instance, IRecord data, IPersistenceServiceProvider provider)
		{
			// The registry is fetched before the record is checked, so a failing lookup throws
			// even when the record holds no identifier.
			IRegistry<TInstance, TIdentifier> identifierRegistry = provider.GetRegistry<TInstance, TIdentifier>();

			object d;
			if (!data.TryGetValue(Name, out d))
			{
				return;
			}

			var identifier = (TIdentifier)d;
			identifierRegistry.UpdateIdentifier(instance, identifier);
		}

		#endregion
	}
}
