/*
 * Defines a sealed exception for failed persistence operations, with the usual constructors plus
 * one that wraps a cause.
 */
using System;

namespace OverStore.Exceptions
{
	public sealed class PersistenceOperationFailedException : Exception
	{
		public PersistenceOperationFailedException()
		{
		}


		public PersistenceOperationFailedException(string message)
				: base(message)
		{
		}

		public PersistenceOperationFailedException(string message, Exception innerException)
				: base(message, innerException)
		{
		}

		/// <summary>
		/// Uses a fixed message that points readers to the wrapped inner exception.
		/// </summary>
		public PersistenceOperationFailedException(Exception ex)
				: base("Persisten Operation failed. See inner exception for details.", ex)
		{
		}
	}
}
