/*
 * Factory helpers for mapper configurations and their elements. A mapper is either a composite of
 * caller-built elements or is derived from a type's public contract, optionally with an
 * identifier. Elements cover plain values, enum values, references to other persisted objects, and
 * reading or updating an identifier.
 */
namespace OverStore.Configuration.Primitives
{
	using System;

	using System.Linq;

	using OverStore.Configuration.Attributes;
	using OverStore.Configuration.Mapping;
	using OverStore.Configuration.PublicContract;
	using OverStore.Runtime.Accessors;

	public static partial class New
	{
		public static class Mapper
		{
			public static IMapperConfiguration<TInstance> CompositeWithAutoId<TInstance, TIdentifier>(params MapperElement<TInstance>[] elements) where TInstance : class
			{
				if (elements == null || elements.Length == 0) throw new ArgumentNullException("elements");

				// The extra identifier element uses the fixed column name orig__oid.
				var autoid = new ReadIdentifier<TInstance, TIdentifier>
						{
							Name = "orig__oid",
						};

				// ToList copies the caller's array, so adding the identifier element leaves that
				// array unchanged. With two elements passed in, Elements ends up with three, and
				// the identifier element is last.
				var items = elements.ToList();
				items.Add(autoid);
				return new CompositeMapperConfiguration<TInstance>
				       	{
				       		Elements = items
				       	};
			}

			public static IMapperConfiguration<TInstance> CompositeMapper<TInstance>(params MapperElement<TInstance>[] elements) where TInstance : class
			{
				// Unlike CompositeWithAutoId, this accepts an empty array and stores the caller's
				// array directly.
				if (elements == null) throw new ArgumentNullException("elements");

				return new CompositeMapperConfiguration<TInstance>
				       	{
				       		Elements = elements
				       	};
			}

			public static IMapperConfiguration<TInstance> FromPublicContract<TInstance>()
				where TInstance : class
			{
				Contract publicContract = TypeContract.GetPublicContract(typeof (TInstance));

				return publicContract.CreateMapper<TInstance>();
			}

			public static IMapperConfiguration<TInstance> FromPublicContractWithIdentifier<TInstance, TIdentifier>()
				where TInstance : class
			{
				Contract publicContract = TypeContract.GetPublicContract(typeof (TInstance));

				return publicContract.CreateMapperWithIdentifier<TInstance, TIdentifier>();
			}

			public static MapperElement<TInstance> Value<TInstance, TValue>(string name, ITypedAccessor<TInstance, TValue> accessor) where TInstance : class
			{
				if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
				if (accessor == null) throw new ArgumentNullException("accessor");

				// An enum TValue gets an EnumValue element and every other type gets a plain Value
				// element; for example, TValue = DayOfWeek picks EnumValue.
				if (typeof (TValue).IsEnum)
					return new EnumValue<TInstance, TValue>(name, accessor);
				else
					return new Value<TInstance, TValue>(name, accessor);
			}

			public static MapperElement<TInstance> Value<TInstance, TValue>(string name) where TInstance : class
			{
				// name serves both as the column name and as the property name that the accessor
				// reads.
				return Value(name, new PropertyAccessor<TInstance, TValue>(name));
			}

			public static MapperElement<TInstance> Reference<TInstance, TReference, TReferenceIdentifier>(string name, ITypedAccessor<TInstance, TReference> referenceAccessor)
				where TInstance : class
				where TReference : class
			{
				if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
				if (referenceAccessor == null) throw new ArgumentNullException("referenceAccessor");
				// TReferenceIdentifier is the identifier type used to look up the referenced
				// object in its registry during mapping.
				return new Reference<TInstance, TReference, TReferenceIdentifier>(name, referenceAccessor);
			}
			
			public static MapperElement<TInstance> ReadId<TInstance, TIdentifier>(string idFieldName) where TInstance : class
			{
				if (string.IsNullOrEmpty(idFieldName)) throw new ArgumentNullException("idFieldName");
				return new ReadIdentifier<TInstance, TIdentifier>
				       	{
							Name = idFieldName
				       	};
			}

			public static MapperElement<TInstance> UpdateId<TInstance, TIdentifier>(string idFieldName) where TInstance : class
			{
				if (string.IsNullOrEmpty(idFieldName)) throw new ArgumentNullException("idFieldName");
				// Builds an UpdateIdentifier element for idFieldName; ReadId builds a
				// ReadIdentifier with the same name check.
				return new UpdateIdentifier<TInstance, TIdentifier>(idFieldName);
			}
		}
	}
}
