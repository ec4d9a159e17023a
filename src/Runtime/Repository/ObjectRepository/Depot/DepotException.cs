/*
 * Exception that can carry the identifier and instance an operation concerned, next to the usual
 * message and inner-exception forms; each constructor taking an identifier and instance stores
 * both.
 */
using System;

namespace OverStore.Runtime.Repository.ObjectRepository.Depot
{
    public class DepotException : Exception
    {
        /// <summary>
        /// Identifier and Instance can be set only by constructors, and stay null when a
        /// constructor without them is used.
        /// </summary>
        public object Identifier { get; private set; }
        public object Instance { get; private set; }

        public DepotException()
        {
        }

        public DepotException(object identifier, object instance) : this()
        {
            Identifier = identifier;
            Instance = instance;
        }

        public DepotException(string message) : base(message)
        {
        }

        public DepotException(object identifier, object instance, string message) : base(message)
        {
            Identifier = identifier;
            Instance = instance;
        }

        public DepotException(string message, Exception inner) : base(message, inner)
        {
        }

        public DepotException(object identifier, object instance, string message, Exception inner) : base(message, inner)
        {
            Identifier = identifier;
            Instance = instance;
        }

    }
}
