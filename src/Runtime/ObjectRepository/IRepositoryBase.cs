/*
 * Untyped base of all repositories, exposing the handled type and a SaveAll operation.
 */
namespace OverStore.Runtime.ObjectRepository
{
    using System;

    public interface IRepositoryBase : IRuntimeComponent
    {
        Type Type { get; }

        void SaveAll();
    }
}
