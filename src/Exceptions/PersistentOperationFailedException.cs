using System;

namespace OverStore.Exceptions
{
	public sealed class PersistentOperationFailedException : Exception
	{
		/// <summary>
		/// The message falls back to the base Exception default.
		/// </summary>
		public PersistentOperationFailedException()
		{
		}


		public PersistentOperationFailedException(string message)
				: base(message)
		{
		}

		public PersistentOperationFailedException(string message, Exception innerException)
				: base(message, innerException)
		{
		}

		/// <summary>
		/// Wraps a cause under a fixed message, so the details live only in the inner exception.
		/// </summary>
		public PersistentOperationFailedException(Exception ex)
				: base("Persisten Operation failed. See inner exception for details.", ex)
		{
		}
	}
}
