/*
 * Reader for TInstance taking an untyped parameter, whose expected type ParameterType reports.
 */
namespace OverStore.Runtime.ObjectRepository.Reader
{
    using System;
    using System.Collections.Generic;

    public interface IReader<TInstance, TItemIdentifier> : IRuntimeComponent
        where TInstance : class
    {
        Type ParameterType { get; }

        IEnumerable<TInstance> ExecuteReader(object parameter);
    }
}
