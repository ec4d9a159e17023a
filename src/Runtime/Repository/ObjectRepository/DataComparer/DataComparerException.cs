/*
 * Distinct exception type with no added state; each constructor forwards its message and inner
 * exception, when given, to Exception.
 */
using System;

namespace OverStore.Runtime.Repository.ObjectRepository.DataComparer
{
    public class DataComparerException : Exception
    {
        public DataComparerException() { }
        public DataComparerException(string message) : base(message) { }
        public DataComparerException(string message, Exception inner) : base(message, inner) { }
    }
}
