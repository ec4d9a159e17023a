/*
 * Derives a public contract for a type by reflection. Each readable and writable property that is
 * not a collection becomes a Reference when its type has an identifier property, or a Value when
 * it is a value type or a string. Any other property is dropped. Identifier properties are found
 * by comparing names after NormalizeName, so "Id", "ID" and "I_d" all match. Reference is tried
 * before Value, so a struct with an Id property becomes a Reference.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using System.Reflection;
using OverStore.Exceptions;
using OverStore.Exceptions.Configuration;

namespace OverStore.Configuration.PublicContract
{
    public static class TypeContract
    {
        /// <summary>
        /// Null becomes an empty string. Underscores are removed and the rest is uppercased, so
        /// "Order_Id" gives "ORDERID".
        /// </summary>
        public static string NormalizeName(string value)
        {
            return (value ?? String.Empty).Replace("_", String.Empty).ToUpper();
        }

        private static PropertyInfo GetIdProperty(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            List<PropertyInfo> properties = type.GetProperties().ToList();

            // Candidates are tried in the order Id, type name plus Id, oid, type name plus oid,
            // and the first that matches wins. For a type Order with both OrderId and Oid, OrderId
            // is chosen. If none matches, the result is null.
            PropertyInfo idProperty =
                properties.FirstOrDefault(p => NormalizeName(p.Name) == NormalizeName("Id")) ??
                properties.FirstOrDefault(p => NormalizeName(p.Name) == NormalizeName(type.Name + "Id")) ??
                properties.FirstOrDefault(p => NormalizeName(p.Name) == NormalizeName("oid")) ??
                properties.FirstOrDefault(p => NormalizeName(p.Name) == NormalizeName(type.Name + "oid"));

            return idProperty;
        }

        public static Type GetIdentifierType(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            PropertyInfo idProperty = GetIdProperty(type);
            // A type without an identifier property gives null, which callers read as not a
            // reference type.
            if (idProperty == null)
                return null;

            return idProperty.PropertyType;
        }

        public static bool IsCollection(Type type)
        {
            // String implements IEnumerable but is excluded, so string properties go on to the
            // value check.
            return typeof(System.Collections.IEnumerable).IsAssignableFrom(type) && type != typeof(string);
        }

        public static bool IsTypeReference(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // Any type with a matching property counts, whether it is a class or a struct.
            return GetIdentifierType(type) != null;
        }

        public static bool IsValue(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            return type.IsValueType || type == typeof(string) || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>));
        }

        public static Reference CreateReference(PropertyInfo property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            Type idType = GetIdentifierType(property.PropertyType);

            // Callers must pass a property whose type has an identifier property; this check
            // enforces that.
            if (idType == null)
                throw new ArgumentException(String.Format("Property Type {0} is not store-by-reference type.", property.PropertyType));

            return new Reference()
            {
                ValueType = property.PropertyType,
                Name = property.Name,
                IdentifierType = idType
            };
        }

        public static Value CreateValue(PropertyInfo property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            // Values are limited to value types and string. A class with no identifier property is
            // rejected here.
            if (!IsValue(property.PropertyType))
                throw new ArgumentException(String.Format("Property Type {0} is not store-by-value type.", property.PropertyType));

            return new Value()
            {
                Name = property.Name,
                ValueType = property.PropertyType
            };
        }


        #region Factory

        public static Contract GetPublicContract(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // Properties that lack either a getter or a setter are skipped before classification.
            var elements = type.GetProperties().Where(p => p.CanWrite && p.CanRead)
                .Where(p => !IsCollection(p.PropertyType))
                .Select(p =>
                    {
                        // Reference is checked first. A property that fits neither check yields
                        // null and is filtered out below.
                        if (IsTypeReference(p.PropertyType))
                            return (ContractElement)CreateReference(p);
                        else if (IsValue(p.PropertyType))
                            return (ContractElement)CreateValue(p);
                        else
                            return null;
                    })
                .Where(p => p != null)
                .ToList();

            return new Contract()
            {
                Type = type,
                Elements = elements
            };
        }

        #endregion
    }
}
