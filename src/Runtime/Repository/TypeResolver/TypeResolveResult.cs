/*
 * Holds a resolved Type and an optional IRecord, which only the constructors set; Data stays null
 * when the type-only constructor is used.
 */
using OverStore.Runtime.Storage;
using System;
using System.Diagnostics;

namespace OverStore.Runtime.Repository.TypeResolver
{
    public class TypeResolveResult
    {
        private Type _type;
        private IRecord _data;

        public TypeResolveResult(Type type)
        {
            // Debug.Assert checks only in debug builds, so release builds accept a null type.
            Debug.Assert(!((object)type == null), "Type is null.");
            Type = type;
        }

        public TypeResolveResult(Type type, IRecord data)
            : this(type)
        {
            Debug.Assert(!(data == null), "Data is null");
            Data = data;
        }

        public Type Type { get => _type; private set => _type = value; }

        public IRecord Data { get => _data; private set => _data = value; }
    }
}
